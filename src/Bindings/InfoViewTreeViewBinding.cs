/*
 * Specializes the InfoStore tree binding to CI_INFOOBJECTS. The image, selected-image, expandable
 * and selectable tables come from a single cached getMaps call, and a subclass builds the where
 * clause using the ShowLeafNodes flag. Checkboxes are pre-checked and disabled by node ID:
 * recursively over the top-level nodes once the subclass has filled them, and for each queried
 * node through populateNode. A Home top-level node can be created that runs JavaScript and holds
 * other top-level nodes.
 */
using System;
using System.Collections;
using System.Globalization;

using CrystalDecisions.Enterprise.WebControls;

namespace CrystalDecisions.Enterprise.WebControls.Bindings
{
	public abstract class InfoViewTreeViewBinding: InfoStoreTreeViewBinding
	{
		private bool m_bShowLeafNodes = false;

        private IDictionary m_preCheckedNodes = null;
        private IDictionary m_disabledCheckboxNodes = null;
        private bool m_disableAllNodeCheckboxes = false;

		/// <summary>
		/// Filled on the first access to Maps using ShowLeafNodes at that moment; indexes 0 to 3
		/// are read by getImageMap, getSelectedImageMap, getExpandableSet and getSelectableSet.
		/// </summary>
		private object[] m_maps = null;

		private bool m_selectableNodes = true;
		private string m_orderBy = "SI_NAME";
		private bool m_bShowHome = false;
		private string m_homeJS = "";

		private CultureInfo m_culture;
		/// <summary>
		/// Shared table that is never filled, returned when nodes are not selectable.
		/// </summary>
		private static Hashtable s_emptySet;

		#region Properties
		public bool ShowLeafNodes
		{
			get{return m_bShowLeafNodes;}
			set{m_bShowLeafNodes = value;}
		}

        public IDictionary PreCheckedNodes
        {
            get { return m_preCheckedNodes; }
            set { m_preCheckedNodes = value; }
        }

        public IDictionary DisabledCheckboxNodes
        {
            get { return m_disabledCheckboxNodes; }
            set { m_disabledCheckboxNodes = value; }
        }

        public bool DisableAllNodeCheckboxes
        {
            get { return m_disableAllNodeCheckboxes; }
            set { m_disableAllNodeCheckboxes = value; }
        }

		public bool SelectableNodes
		{
			get{return m_selectableNodes;}
			set{m_selectableNodes = value;}
		}

		public string OrderBy
		{
			get{return m_orderBy;}
			set{m_orderBy = value;}
		}

		public bool ShowHome
		{
			get{return m_bShowHome;}
			set{m_bShowHome = value;}
		}

		public string HomeJavaScript
		{
			get{return m_homeJS;}
			set{m_homeJS = value;}
		}

		/// <summary>
		/// Later changes to ShowLeafNodes do not rebuild this cache, though getQueryWhere still
		/// sees them.
		/// </summary>
		protected object[] Maps
		{
			get{
				if (m_maps == null)
				{
					m_maps = getMaps(m_bShowLeafNodes);
				}
				return m_maps;
			}
		}

		protected CultureInfo Culture
		{
			get{return m_culture;}
		}

		protected virtual bool ContainsHome
		{
			get{return ShowHome;}
		}

		protected const string ID_HOME = "Home";
		#endregion


		#region Constructor
		public InfoViewTreeViewBinding(WebControls.TreeView treeView, Identity ident, CultureInfo culture, string imageUrlPrefix):base(treeView, ident, culture, imageUrlPrefix)
		{
			m_culture = culture;
		}

		static InfoViewTreeViewBinding()
		{
			s_emptySet = new Hashtable();
		}
		#endregion

		#region Abstract methods
		/// <summary>
		/// Subclasses add their top-level nodes to the root's child collection; the override below
		/// calls this and then applies the checkbox settings.
		/// </summary>
		protected abstract void populateTopLevelNodes(TreeNodeCollection result);
		protected abstract object[] getMaps(bool bShowLeafNodes);
		protected abstract string getQueryWhere(TreeNode parentNode, bool bShowLeafNodes);
		#endregion

		#region Non-abstract overridden methods
		protected override void populateTopLevelNodes(TreeNode rootNode)
		{
			populateTopLevelNodes(rootNode.ChildNodes);

            // Runs after all top-level nodes exist and walks their whole subtrees.
            OnPreCheckChildNodes(rootNode);
            OnDisableChildNodeCheckboxes(rootNode);
		}

		protected override string getQueryFrom()
		{
			return "CI_INFOOBJECTS";
		}

		protected override IDictionary getImageMap()
		{
			return (IDictionary)Maps[0];
		}

		protected override IDictionary getSelectedImageMap()
		{
			return (IDictionary) Maps[1];
		}

		protected override IDictionary getExpandableSet()
		{
			return (IDictionary)Maps[2];
		}

		protected override IDictionary getSelectableSet()
		{
			// With SelectableNodes off, createTreeNode makes every node that has a progID
			// unselectable.
			if (!SelectableNodes)
			{
				return s_emptySet;
			}
			return (IDictionary)Maps[3];
		}

		protected override string getQueryWhere(TreeNode parentNode)
		{
			return getQueryWhere(parentNode, m_bShowLeafNodes);
		}
		#endregion

        protected void OnPreCheckNode(TreeNode node)
        {
            // Does nothing unless checkboxes are shown and a pre-checked table is set.
            if (!ShowCheckboxes || m_preCheckedNodes == null)
                return;
            preCheckNode(node);
        }

        protected void OnDisableNodeCheckbox(TreeNode node)
        {
            if (!ShowCheckboxes)
                return;
            // Continues only when all checkboxes are disabled or a table of nodes to disable is
            // set.
            if (!DisableAllNodeCheckboxes && m_disabledCheckboxNodes == null)
                return;
            disableNodeCheckbox(node);
        }

        protected void OnPreCheckChildNodes(TreeNode node)
        {
            if (!ShowCheckboxes || m_preCheckedNodes == null)
                return;
            TreeNodeCollection children = node.ChildNodes;
            // Children are visited from last to first, each followed by its own subtree.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                TreeNode child = children[i];
                preCheckNode(child);
                OnPreCheckChildNodes(child);
            }
        }

        protected void OnDisableChildNodeCheckboxes(TreeNode node)
        {
            if (!ShowCheckboxes)
                return;
            if (!DisableAllNodeCheckboxes && m_disabledCheckboxNodes == null)
                return;
            TreeNodeCollection children = node.ChildNodes;
            for (int i = children.Count - 1; i >= 0; i--)
            {
                TreeNode child = children[i];
                disableNodeCheckbox(child);
                OnDisableChildNodeCheckboxes(child);
            }
        }

		protected override void populateNode(TreeNode curNode, CrystalDecisions.Enterprise.InfoObject infoObj)
		{
            base.populateNode(curNode, infoObj);
			OnPreCheckNode(curNode);
			OnDisableNodeCheckbox(curNode);
		}

		protected override string getQueryOrderBy()
		{
			return m_orderBy;
		}

        protected virtual void preCheckNode(TreeNode node)
        {
            // Keys of PreCheckedNodes are compared with node IDs; a node that is not listed keeps
            // its Checked value.
            if (m_preCheckedNodes.Contains(node.ID))
                node.Checked = true;
        }

        protected virtual void disableNodeCheckbox(TreeNode node)
        {
            // DisableAllNodeCheckboxes takes precedence over the table.
            if (DisableAllNodeCheckboxes)
            {
                node.CheckboxDisabled = true;
                return;
            }
            if (m_disabledCheckboxNodes != null && m_disabledCheckboxNodes.Contains(node.ID))
                node.CheckboxDisabled = true;
        }

		protected TreeNode createHome()
		{
			// Must run while populateTopLevelNodes is active, because createTopLevelTreeNode adds
			// the node to the top-level list.
			TreeNode homeNode = createTopLevelTreeNode(ID_HOME, ResourceManager.GetString("IDS_DEFAULT_ROOT_FOLDER_TEXT", Culture), null, null);

			// The icon always gets m_imageUrlPrefix with no marker check, and selecting the node
			// runs HomeJavaScript, which is stored as its Value.
			homeNode.ImageUrl = m_imageUrlPrefix + TreeViewBindingImages.IMG_HOME;
			homeNode.Expanded = true;

			homeNode.SelectAction = NodeActionType.JavaScript;
			homeNode.Value = HomeJavaScript;

			return homeNode;
		}

		protected void addUnderHome(TreeNodeCollection destNodes, TreeNode homeNode, TreeNode node)
		{
			// With no home node, the node goes straight into destNodes.
			if (homeNode == null)
			{
				destNodes.Add(node);
			}
			else
			{
				homeNode.ChildNodes.Add(node);
			}
		}

		protected override TreeNode getPreExpandedRootNode(TreeView treeView, IList pathIdsToInitObj)
		{
			// Reached whenever a non-negative id was passed to expandToInfoObject, so with this
			// implementation such a request ends in InvalidOperationException at the next reset.
			throw new System.InvalidOperationException();
		}
	}
}
