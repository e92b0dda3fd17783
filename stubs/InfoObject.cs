// Stand-in for the repository server, its client library and sign-in, which can't be had here:
// the objects that the stand-in's InfoStore holds and that its queries give back.
using System.Collections;
using System.Collections.Generic;

namespace CrystalDecisions.Enterprise
{
	/// <summary>
	/// A stored object. Its id, parent id, ProgID, kind and name are properties like any other
	/// (SI_ID, SI_PARENTID, SI_PROGID, SI_KIND, SI_NAME), so queries can test and order by them.
	/// The kind is the ProgID's last part: "CrystalEnterprise.Folder" is a "Folder".
	/// </summary>
	public class InfoObject
	{
		private Properties m_properties = new Properties();

		public InfoObject(int id, int parentID, string progID, string name)
		{
			m_properties.Add("SI_ID", id);
			m_properties.Add("SI_PARENTID", parentID);
			m_properties.Add("SI_PROGID", progID);
			m_properties.Add("SI_KIND", progID.Substring(progID.LastIndexOf('.') + 1));
			m_properties.Add("SI_NAME", name);
		}

		public int ID { get { return (int)m_properties["SI_ID"].Value; } }
		public int ParentID { get { return (int)m_properties["SI_PARENTID"].Value; } }
		public string ProgID { get { return (string)m_properties["SI_PROGID"].Value; } }
		public string Kind { get { return (string)m_properties["SI_KIND"].Value; } }
		public Properties Properties { get { return m_properties; } }
	}

	/// <summary>
	/// An object that can be filed in categories: SI_CORPORATE_CATEGORIES and
	/// SI_PERSONAL_CATEGORIES hold the ids of its categories as int[].
	/// </summary>
	public class CategoryContent : InfoObject
	{
		public CategoryContent(int id, int parentID, string progID, string name) : base(id, parentID, progID, name) { }

		public Categories CorporateCategories { get { return new Categories(Properties["SI_CORPORATE_CATEGORIES"]); } }
		public Categories PersonalCategories { get { return new Categories(Properties["SI_PERSONAL_CATEGORIES"]); } }
	}

	/// <summary>
	/// The category ids of an object, indexed from 1.
	/// </summary>
	public class Categories
	{
		private int[] m_ids;

		internal Categories(Property ids)
		{
			m_ids = ids == null ? new int[0] : (int[])ids.Value;
		}

		public int Count { get { return m_ids.Length; } }
		public object this[int index] { get { return m_ids[index - 1]; } }
	}

	/// <summary>
	/// Named properties. A property whose value is a Properties is a bag (such as SI_PATH, with
	/// SI_NUM_FOLDERS and SI_FOLDER_ID1..n, or SI_LOC_NAMES, by culture name).
	/// </summary>
	public class Properties
	{
		private Hashtable m_properties = new Hashtable();

		/// <summary>
		/// A name the object lacks gives null.
		/// </summary>
		public Property this[string name] { get { return (Property)m_properties[name]; } }

		public Property Add(string name, object value)
		{
			Property property = new Property(value);
			m_properties[name] = property;
			return property;
		}
	}

	public class Property
	{
		private object m_value;

		internal Property(object value)
		{
			m_value = value;
		}

		public object Value { get { return m_value; } }
		public Properties Properties { get { return m_value as Properties; } }
	}

	/// <summary>
	/// A query's result, indexed from 1 to Count.
	/// </summary>
	public class InfoObjects : IEnumerable
	{
		private List<InfoObject> m_objects;

		internal InfoObjects(List<InfoObject> objects)
		{
			m_objects = objects;
		}

		public int Count { get { return m_objects.Count; } }
		public InfoObject this[int index] { get { return m_objects[index - 1]; } }

		public IEnumerator GetEnumerator()
		{
			return m_objects.GetEnumerator();
		}
	}
}
