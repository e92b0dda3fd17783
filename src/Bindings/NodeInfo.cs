using System;
using System.Collections;

namespace CrystalDecisions.Enterprise.WebControls.Bindings
{
	/// <summary>
	/// <para>
	/// Associated with a <c>TreeNode</c>, holds the node's progID and kind and allows
	/// serializable custom data to be associated with the node.
	/// </para>
	/// </summary>
	[Serializable]
	public class NodeInfo
	{
		/// <summary>
		/// Instance member storage.
		/// </summary>
		private String m_progID = null;

		/// <summary>
		/// Instance member storage.
		/// </summary>
		private String m_kind = null;

		/// <summary>
		/// Instance member storage.
		/// </summary>
		private object m_userData = null;

		/// <summary>
		/// The node's progId. Currently programmer should not modify this property.
		/// </summary>
		public String ProgID
		{
			get{return m_progID;}
			set{m_progID = value;}
		} // property
		
		/// <summary>
		/// The node's kind. Currently programmer should not modify this property.
		/// </summary>
		public String Kind
		{
			get{return m_kind;}
			set{m_kind = value;}
		} // property
		
		/// <summary>
		/// The custom data the programmer set for the node.
		/// </summary>
		public Object UserData
		{
			get{return m_userData;}
			set
			{
				// Only serializable values are accepted, so that node state can be serialized with
				// the node; null clears the data.
				if ( value == null || value.GetType().IsSerializable )
					m_userData = value;
				else
					throw new ArgumentException("Value assigned to UserData must be serializable.");
			} // value
		} // property

		public NodeInfo(String progID, String kind)
		{
			m_progID = progID;
			m_kind = kind;
		} // method
	} // class

	[Serializable]
	internal class InternalNodeInfo: NodeInfo
	{
		private int m_pageNum = 1;
		private int m_pageSize;
		private Hashtable m_nodesMap = null;
		private Hashtable m_staleSet = null;
		private EnterpriseQuery m_query = null;

		public int CurrentPage
		{
			get
			{
				if ( null == m_query )
					return m_pageNum;
				else
				{
					// The query is the source of truth once attached. A page number of -1 from the
					// query is read as page 1.
					m_pageNum = m_query.CurrPageNumber;

					if ( -1 == m_pageNum )
						m_pageNum = 1;
					
					return m_pageNum;
				}
			} // get method

			set
			{
				m_pageNum = value;
				
				// Without a query the page number is only stored; it is pushed to the query when
				// one is attached via Query.
				if ( null != m_query )
					m_query.CurrPageNumber = m_pageNum;
			}
		} // property

		public int PageSize{ get{return m_pageSize;}}

		public InfoStore InfoStore
		{
			get
			{
				if ( null == m_query )
					return null;
				else
					return m_query.InfoStore;
			} // get method

			set
			{
				if ( null != m_query )
					m_query.InfoStore = value;
			}
		} // property

		public EnterpriseQuery Query
		{
			set
			{
				m_query = value;

				// Attaching a query moves it to the page remembered before, so paging survives
				// replacing the query.
				if ( null != m_query )
					m_query.CurrPageNumber = m_pageNum;
			} // set method

			get{return m_query;}
		} // property

		public IDictionary NodesStore
		{
			get
			{
				// Created on first access so nodes that never page carry no tables.
				if ( null == m_nodesMap )
					m_nodesMap = new Hashtable();
				
				return m_nodesMap;
			} // get method
		} // property

		public IDictionary StalePages
		{
			get
			{
				if ( null == m_staleSet )
					m_staleSet = new Hashtable();

				return m_staleSet;
			} // get method
		} // property

		public bool HasPrevPage
		{
			// Throws if no query has been attached; the same holds for HasNextPage and the page
			// moves.
			get{return m_query.HasPrevPage;}
		} // property

		public bool HasNextPage
		{
			get{return m_query.HasNextPage;}
		} // property
		
		public InternalNodeInfo(String progID, String kind
			, int pageSize
			)
			: base(progID,kind)
		{
			m_pageSize = pageSize;
		} // method

		public void goPrevPage()
		{
			m_query.MovePreviousPage();
		} // method

		public void goNextPage()
		{
			m_query.MoveNextPage();
		} // method
	} // class InternalNodeInfo

	/**
	 * Thin placeholder class for holding enough info about a child node
	 * to recreate it in the future.
	 */
	internal class StaleInfo
	{
		public bool PopulateOnDemand
		{get{return m_bPopulateOnDemand;}}
		bool m_bPopulateOnDemand;

		public bool Expanded{get{return m_bExpanded;}}
		bool m_bExpanded;

		public bool Checked{get{return m_bChecked;}}
		bool m_bChecked;

		public object StateHolder{get{return m_stateHolder;}}
		object m_stateHolder;

		public IDictionary Children{get{return m_children;} set{m_children = value;}}
		IDictionary m_children;

		/// <summary>
		/// Captures a snapshot of the node's flags and state holder so the node can be rebuilt
		/// later; Children starts null and is filled in by the caller.
		/// </summary>
		public StaleInfo(TreeNode node)
		{
			m_bPopulateOnDemand = node.PopulateOnDemand;
			m_bExpanded = node.Expanded;
			m_bChecked = node.Checked;
			m_stateHolder = node.StateHolder;
			m_children = null;
		} // method
	} // class
} // namespace
