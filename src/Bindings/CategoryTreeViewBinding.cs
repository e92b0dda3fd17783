using System;
using System.Collections;
using System.Globalization;

// Third Party SDK Includes
using CrystalDecisions.Enterprise;

namespace CrystalDecisions.Enterprise.WebControls.Bindings
{
	/// <summary>
	/// Provides a convenient means for binding a category tree, with customized nodes, to a TreeView.
	/// </summary>
	public class CategoryTreeViewBinding: InfoViewTreeViewBinding
	{
		#region Files
		/// <summary>
		/// One icon serves both corporate and personal categories; no selected-image entries are
		/// registered, so s_selectedImageMap stays empty.
		/// </summary>
		private const string IMG_CATEGORIES = "categories.gif";
		#endregion

		#region ProgIds and Kinds
		// ProgIds & Kinds
		protected const string PROGID_CORPORATE_CATEGORY = "CrystalEnterprise.Category";
		protected const string PROGID_PERSONAL_CATEGORY = "CrystalEnterprise.PersonalCategory";
		protected const string KIND_CORPORATE_CATEGORY = "Category";
		protected const string KIND_PERSONAL_CATEGORY = "PersonalCategory";
		#endregion

		#region Prefixes
		public const string CATEGORY_PREFIX = "cat";
		public const string PERSONALCATEGORY_PREFIX = "pers";
		public const string PREFIX_SEP = ".";
		#endregion

		#region Maps of ProgIDs and Kinds
		/// <summary>
		/// These maps are keyed by ProgID. Only the key matters in the expandable and selectable
		/// sets, whose values are null. They are shared by all instances and filled once in the
		/// static constructor.
		/// </summary>
		protected static Hashtable s_expandableSet = new Hashtable();
		protected static Hashtable s_selectableSet = new Hashtable();
		protected static Hashtable s_imageMap = new Hashtable();
		protected static Hashtable s_selectedImageMap = new Hashtable();
		#endregion

		#region Nodes IDing
		/// <summary>
		/// Unique ID for detecting a corporate category root node.
		/// </summary>
		public static System.String CorporateCategoryRootNodeName
		{ get{return "CorporateCategoryRoot";} }
		#endregion

		#region Initialization Methods
		/// <summary>
		/// Initializes the static members.
		/// </summary>
		static CategoryTreeViewBinding()
		{
			// Build Icon Map static member
			s_imageMap.Add( PROGID_CORPORATE_CATEGORY, IMG_CATEGORIES );
			s_imageMap.Add( PROGID_PERSONAL_CATEGORY, IMG_CATEGORIES );

			// Build Expandable Set static member
			s_expandableSet.Add( PROGID_CORPORATE_CATEGORY, null );
			s_expandableSet.Add( PROGID_PERSONAL_CATEGORY, null );

			// Build Selectable Set static member
			s_selectableSet.Add( PROGID_CORPORATE_CATEGORY, null );
			s_selectableSet.Add( PROGID_PERSONAL_CATEGORY, null );

		} // static init method
		#endregion

		#region Instance Variables
		/// <summary>
		/// Indicates whether or not to display the top-level nodes as selectable.
		/// </summary>
		private bool m_selectableRootNodes = false;
		/// <summary>
		/// See PrefixNodesWithType property.
		/// </summary>
		private bool m_prefixNodesWithType = false;
		private CategoryTreeType m_treeType = CategoryTreeType.Full;
		#endregion

		#region Properties
		/// <summary>
		/// When true, makes the top level nodes of the category trees selectable.
		/// </summary>
		/// <remarks>Default value is <c>false</c>.</remarks>
		public bool SelectableRootNodes
		{
			get{return m_selectableRootNodes;}
			set{m_selectableRootNodes = value;}
		}

		/// <summary>
		/// When true, causes all nodes to be populated with their info object type. The format of the type name
		/// is the type name + a period + the node id. So for a category with an Id of 12345 would get a value of:
		/// <code>cat.12345</code>
		/// </summary>
		/// <remarks>Default value is <c>false</c>.</remarks>
		public bool PrefixNodesWithType
		{
			get{return m_prefixNodesWithType;}
			set{m_prefixNodesWithType = value;}
		}

		/// <summary>
		/// Gets or sets the type of category tree to display.
		/// </summary>
		/// <value>See <see cref="CategoryTreeType"/></value>
		/// <remarks>Default value is <c>CategoyTreeType.Full</c></remarks>
		public CategoryTreeType CategoryTreeType
		{
			set
			{
				// Rejects integer values cast to the enum that name no member. GetType is called
				// on the current value only to get the enum type.
				if ( ! Enum.IsDefined(this.CategoryTreeType.GetType(),value) )
					throw new ArgumentException();
				else
					m_treeType = value;
			}
			get{ return m_treeType;}
		}
		#endregion

		#region Category Checking Methods
		/// <summary>
		/// Sets which categories and personal categories are initially checked.
		/// </summary>
		/// <param name="objId">The SI_ID of the object whose categories
		/// should be pre-checked.</param>
		public void SetInitiallyCheckedCategories ( int objId )
		{
			// Read the categories from the info object
			String query =  "select SI_CORPORATE_CATEGORIES, " +
							"SI_PERSONAL_CATEGORIES from CI_INFOOBJECTS where SI_ID="
							+ objId;
			// The query selects exactly one object by SI_ID; zero results (no such object or no
			// rights) or an ambiguous result leaves PreCheckedNodes unchanged.
			InfoObjects infoObjs = this.InfoStore.Query(query);

			if ( 1 != infoObjs.Count )
				return;

			// Store the categories in a map
			IDictionary idMap = new Hashtable();

			CategoryContent contentObj = null;
			try
			{
				// Indexing of InfoObjects is 1-based here. An object that is not category content
				// makes the cast fail, and the catch turns that into "no categories" so
				// PreCheckedNodes becomes an empty map.
				contentObj = (CategoryContent) infoObjs[1];
			}
			catch
			{
				contentObj = null;
			}

			if ( null != contentObj )
			{
				int count;
				String id;

				// Walks the 1-based collection from Count down to 1; order does not matter because
				// the ids only become keys of a set.
				for
				(
					count=contentObj.CorporateCategories.Count;
					count >= 1;
					count--
				)
				{
					id = contentObj.CorporateCategories[count].ToString();

					// The map is used as a set: only the key matters, so duplicate ids collapse
					// into one entry.
					idMap[id] = null;
				}

				for
				(
					count=contentObj.PersonalCategories.Count;
					count >= 1;
					count--
				)
				{
					id = contentObj.PersonalCategories[count].ToString();

					idMap[id] = null;
				}

			} // if

			// Save the map as the nodes that should be initially checked
			PreCheckedNodes = idMap;

		} // method

		/// <summary>
		/// Sets which categories and personal categories are initially checked.
		/// </summary>
		/// <param name="idList">Comma-separated list of category node ids to check. If nodes
		/// are created with the node value prefix, the prefix should be included in the
		/// ids in this list</param>
		public void SetInitiallyCheckedCategories ( string idList )
		{
			// Store the categories in a map
			IDictionary idMap = new Hashtable();

			// Ids are taken verbatim, so spaces after commas stay part of the id and will not
			// match node values. An empty string yields a single empty key, and a null idList
			// throws.
			foreach ( string curId in idList.Split(new char[]{','}) )
			{
				idMap[curId] = null;
			}

			// Save the map as the nodes that should be initially checked
			PreCheckedNodes = idMap;
		} // method
		#endregion

		#region Instance Init
		/// <summary>
		/// ctor.
		/// </summary>
		/// <param name="treeView">The tree to bind data to</param>
		/// <param name="ident">The user who's categories we'll be displaying.</param>
		/// <param name="culture">Controls the language of the localized default text.</param>
		public CategoryTreeViewBinding(TreeView treeView,Identity ident,CultureInfo culture
			,String imageUrlPrefix)
			: base(treeView,ident,culture,imageUrlPrefix)
		{
			_traceCategory = String.Format("({0})",
				typeof(CategoryTreeViewBinding).FullName);

		} // method
		#endregion

		#region Operations
		/// <summary>
		/// Specializes the method.
		/// </summary>
		/// <param name="curNode"></param>
		/// <param name="infoObj"></param>
		protected override void populateNode(TreeNode curNode,InfoObject infoObj)
		{
			base.populateNode(curNode,infoObj);

			if ( PrefixNodesWithType )
				this.OnPrefixNode(curNode);
		} // method
		#endregion

		#region InfoViewTreeView Implementation
		/// <summary>
		/// Contains implementation.
		/// </summary>
		/// <param name="bShowLeafNodes"></param>
		/// <returns></returns>
		protected override object[] getMaps(bool bShowLeafNodes)
		{
			// expected index order: progID->icon Url, progID->selected icon Url
			// progID->expandable bool, progID->selectable bool
			//
			return new object[]{s_imageMap,s_selectedImageMap
				,s_expandableSet,s_selectableSet};
		} // method

		/// <summary>
		/// Contains implementation.
		/// </summary>
		/// <param name="result"></param>
		protected override void populateTopLevelNodes(TreeNodeCollection result)
		{
			// Create "Home" node if desired.
			TreeNode homeTreeNode = null;
			if ( ContainsHome )
			{
				homeTreeNode = createHome();
				result.Add(homeTreeNode);
			}

			// Create the top level nodes below home.
			if ( ContainsPersonalCategories )
				addUnderHome(result,homeTreeNode,createPersonalNode());

			if ( ContainsCorporateCategories )
				addUnderHome(result,homeTreeNode,createCorporateNode());
		} // method

		protected override string getQueryWhere(TreeNode parentNode, bool bShowLeafNodes)
		{
			// corporate categories are under (currently) 45, the corporate category root
			//
			String query;
			// The corporate root node carries a symbolic ID rather than a numeric one, so its
			// children are queried under the fixed parent 45. The node's Value is set to the same
			// number in createCorporateNode.
			if ( parentNode.ID == CorporateCategoryRootNodeName )
				query = "SI_PARENTID=45";
			else
				query = "SI_PARENTID="+parentNode.ID;
			
			// With leaf nodes hidden, only category-type children are fetched, so the tree shows
			// containers only. A parent that is neither kind gets no SI_PROGID filter.
			if ( ! bShowLeafNodes )
			{
				String progID = getProgID(parentNode);
			
				// corporate category root or corporate category
				if ( parentNode.ID == CorporateCategoryRootNodeName
					|| progID == PROGID_CORPORATE_CATEGORY )
				{
					query += " and SI_PROGID in ('CrystalEnterprise.Category')";
				}
				// personal category
				else if ( progID == PROGID_PERSONAL_CATEGORY )
				{
					// Personal categories may contain both corporate and personal categories, so
					// both ProgIDs are allowed.
					query += " and SI_PROGID in ('CrystalEnterprise.Category'" +
						", 'CrystalEnterprise.PersonalCategory')";
				}
				
			} // if

			return query;
		} // method

		protected override TreeNode getPreExpandedRootNode(
			TreeView treeView, IList pathIdsToInitObj
			)
		{
			// pre-select a node for expansion
			TreeNode parentNode;
			if ( ContainsHome )
				parentNode = treeView.Nodes[ID_HOME];
			else
				parentNode = treeView.RootNode;

			if ( ContainsPersonalCategories )
			{
				String personalCategoryId = PersonalCategoryId;

				if ( personalCategoryId != null )
				{
					// Throws if the identity's personal category id is not numeric.
					int personalCatId = Int32.Parse(personalCategoryId);

					int idx = pathIdsToInitObj.IndexOf(personalCatId);

					if ( -1 != idx )
					{
						// Removes the path up to and including the personal root, so the path left
						// over is relative to the node returned. Example: path [4, 17, 30] with
						// root 17 leaves [30].
						for ( int i = 0; i <= idx; i += 1 )
							pathIdsToInitObj.RemoveAt(0);

						return parentNode.ChildNodes[personalCategoryId];
					}
				}
			}

			// If the object is not under the personal root, expansion starts at the corporate
			// root, even when the object lies elsewhere.
			if ( ContainsCorporateCategories )
				return parentNode.ChildNodes[CorporateCategoryRootNodeName];

			return null;
		} // method
		#endregion
	
		#region What this tree contains
		protected virtual bool ContainsCorporateCategories
		{
			get
			{
				switch ( CategoryTreeType )
				{
					case CategoryTreeType.Full:
					case CategoryTreeType.CorporateOnly:
						return true;
					default:
						return false;
				} // switch
			} // get method
		} // property

		protected virtual bool ContainsPersonalCategories
		{
			get
			{
				switch ( CategoryTreeType )
				{
					case CategoryTreeType.Full:
					case CategoryTreeType.PersonalOnly:
						return true;
					default:
						return false;
				} // switch
			} // get method
		} // property
		#endregion

		#region Abstract Template Methods
		/// <summary>
		/// Template method that allows node post processing prior to display.
		/// </summary>
		/// <param name="n">Node to be customized.</param>
		protected virtual void OnPrefixNode(TreeNode n)
		{
			// Prefixing repeats on every call, so a node must pass through here only once, or its
			// value gains a second prefix.
			if ( getProgID(n) == PROGID_CORPORATE_CATEGORY )
				n.Value = CATEGORY_PREFIX + PREFIX_SEP + n.Value;
			else if ( getProgID(n) == PROGID_PERSONAL_CATEGORY )
				n.Value = PERSONALCATEGORY_PREFIX + PREFIX_SEP
					+ n.Value;
		} // method
		#endregion

		#region Factory Methods for Special Nodes
		protected virtual string getProgID(TreeNode n)
		{
			// The corporate root is created with null ProgID and kind, and the check must come
			// before the cast so its state holder is never read.
			if ( n.ID == CorporateCategoryRootNodeName )
				return null;
			
			return ((NodeInfo)n.StateHolder).ProgID;
		} // method

		/// <summary>
		/// Subclass may supply:
		/// ImageUrl, Value, SelectAction, and Checked
		/// </summary>
		/// <returns></returns>
		protected virtual TreeNode createPersonalNode()
		{
			String personalCatId = PersonalCategoryId;
			// With no personal category id, this returns null. That null is what goes to
			// addUnderHome.
			if ( personalCatId == null )
				return null;

			TreeNode personalCatNode = createTopLevelTreeNode(personalCatId
				,CrystalDecisions.Enterprise.ResourceManager.GetString(
					"IDS_DEFAULT_MY_CATEGORIES_TEXT", Culture),
				PROGID_PERSONAL_CATEGORY,KIND_PERSONAL_CATEGORY);

			if (ShowImages)
				personalCatNode.ImageUrl = m_imageUrlPrefix + IMG_CATEGORIES;

			personalCatNode.PopulateOnDemand = true;
			personalCatNode.Checkable = ShowCheckboxes;
			// Built directly rather than through OnPrefixNode, so the top-level value gets exactly
			// one prefix.
			personalCatNode.Value = ((PrefixNodesWithType) ? PERSONALCATEGORY_PREFIX + PREFIX_SEP : "") + personalCatId;

			if ( SelectableRootNodes )
				personalCatNode.SelectAction = NodeActionType.Select;
			else
				personalCatNode.SelectAction = NodeActionType.None;

            // PreCheckedNodes is looked up by the bare id. With PrefixNodesWithType on, ids given
            // through the string overload carry the prefix and will not match here.
            if (personalCatNode.Checkable && PreCheckedNodes != null && PreCheckedNodes.Contains(personalCatId))
                personalCatNode.Checked = true;

			return personalCatNode;
		} // method

		/// <summary>
		/// Subclass may supply:
		/// ImageUrl, Value, SelectAction, and Checked
		/// </summary>
		/// <returns></returns>
		protected virtual TreeNode createCorporateNode()
		{
			TreeNode corporateCatNode = createTopLevelTreeNode(
				CorporateCategoryRootNodeName
				, CrystalDecisions.Enterprise.ResourceManager.GetString(
					"IDS_DEFAULT_CORPORATE_CATEGORIES_TEXT", Culture)
				, null, null);

			if (ShowImages)
				corporateCatNode.ImageUrl = m_imageUrlPrefix + IMG_CATEGORIES;

			corporateCatNode.PopulateOnDemand = true;
			// The corporate root is a grouping node and is never checkable.
			corporateCatNode.Checkable = false;
			// This matches the parent id used for the corporate root in getQueryWhere.
			corporateCatNode.Value = "45";

			if ( SelectableRootNodes )
				corporateCatNode.SelectAction = NodeActionType.Select;
			else
				corporateCatNode.SelectAction = NodeActionType.None;

			return corporateCatNode;
		} // method
		#endregion

		protected virtual String PersonalCategoryId
		{
			get
			{
				return Identity.UserRootCategoryID;
			} // get
		} // property
	} // class
}
