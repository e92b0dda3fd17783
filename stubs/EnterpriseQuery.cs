// Stand-in for the repository server, its client library and sign-in, which can't be had here:
// a query that gives its objects page by page.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CrystalDecisions.Enterprise
{
	/// <summary>
	/// Paging loads the ids of a range of PagesPerRange pages at once and gives each page of that
	/// range from them, until a page outside the range is asked for or ResetLoadedPagingState
	/// forgets them: objects added since then show only after that. It lives in view state, so
	/// its InfoStore is not kept.
	/// </summary>
	[Serializable]
	public class EnterpriseQuery
	{
		private string m_query;
		[NonSerialized]
		private InfoStore m_infoStore;
		private bool m_enablePaging = false;
		private int m_itemsPerPage = 0;
		private int m_pagesPerRange = 1;
		private int m_currPageNumber = -1;
		private int[] m_loadedIds = null;
		private int m_loadedFirstPage;
		private int m_loadedTotal;

		/// <summary>
		/// The bindings ask for no row limit (-1) and no distinct rows; the store gives whole
		/// objects of unique ids without a limit, so neither is applied.
		/// </summary>
		public EnterpriseQuery(string from, string fields, int maxRows, bool distinct, string where, string orderBy)
		{
			m_query = "select " + fields + " from " + from
				+ (where == null ? "" : " where " + where)
				+ (orderBy == null ? "" : " order by " + orderBy);
		}

		public bool EnablePaging { get { return m_enablePaging; } set { m_enablePaging = value; } }
		public int ItemsPerPage { get { return m_itemsPerPage; } set { m_itemsPerPage = value; } }
		public int PagesPerRange { get { return m_pagesPerRange; } set { m_pagesPerRange = value; } }
		public InfoStore InfoStore { get { return m_infoStore; } set { m_infoStore = value; } }

		/// <summary>
		/// 1-based; -1 before any page is set.
		/// </summary>
		public int CurrPageNumber { get { return m_currPageNumber; } set { m_currPageNumber = value; } }

		public bool HasPrevPage { get { return m_enablePaging && m_currPageNumber > 1; } }
		public bool HasNextPage { get { return m_enablePaging && m_currPageNumber * m_itemsPerPage < m_loadedTotal; } }

		public void MovePreviousPage()
		{
			m_currPageNumber--;
		}

		public void MoveNextPage()
		{
			m_currPageNumber++;
		}

		public void ResetLoadedPagingState()
		{
			m_loadedIds = null;
			m_currPageNumber = -1;
		}

		/// <summary>
		/// The objects of the current page, or all of them when paging is off.
		/// </summary>
		public InfoObjects Execute(InfoStore infoStore, string traceCategory)
		{
			Trace.WriteLine(m_query, traceCategory);
			if (!m_enablePaging)
				return infoStore.Query(m_query);
			if (m_currPageNumber < 1)
				m_currPageNumber = 1;
			int firstPage = (m_currPageNumber - 1) / m_pagesPerRange * m_pagesPerRange + 1;
			if (m_loadedIds == null || firstPage != m_loadedFirstPage)
			{
				InfoObjects all = infoStore.Query(m_query);
				int start = (firstPage - 1) * m_itemsPerPage;
				m_loadedIds = new int[Math.Max(0, Math.Min(m_pagesPerRange * m_itemsPerPage, all.Count - start))];
				for (int i = 0; i < m_loadedIds.Length; i++)
					m_loadedIds[i] = all[start + i + 1].ID;
				m_loadedFirstPage = firstPage;
				m_loadedTotal = all.Count;
			}
			List<InfoObject> page = new List<InfoObject>();
			int first = (m_currPageNumber - m_loadedFirstPage) * m_itemsPerPage;
			for (int i = first; i < Math.Min(first + m_itemsPerPage, m_loadedIds.Length); i++)
			{
				InfoObject obj = infoStore.Find(m_loadedIds[i]);
				if (obj != null)
					page.Add(obj);
			}
			return new InfoObjects(page);
		}
	}
}
