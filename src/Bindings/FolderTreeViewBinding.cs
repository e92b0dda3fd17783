using System;
using System.Collections;
using System.Globalization;
using System.Configuration;
using System.Collections.Specialized;
using System.Web;

// Third Party SDK Includes
using CrystalDecisions.Enterprise;

namespace CrystalDecisions.Enterprise.WebControls.Bindings
{
	/// <summary>
	/// Provides a convenient means for binding a folder tree, with customized nodes, to a TreeView.
	/// </summary>
	public class FolderTreeViewBinding: InfoViewTreeViewBinding
	{
		#region Session Ids
		protected const String SESS_ID_MY_GROUPS_AVAILABILITY = "TreeView_MyGroups_Available";
		#endregion

		#region Ids
		protected const String ID_MY_FOLDERS = "MyFolders";
		protected const String ID_MY_GROUPS = "MyGroups";
		protected const String ID_PUBLIC_FOLDERS = "0";
		#endregion

		#region ProgIds and Kinds
		// ProgIds & Kinds
		protected const String PROGID_INBOX = "CrystalEnterprise.Inbox";
		protected const String PROGID_FOLDER = "CrystalEnterprise.Folder";
		protected const String PROGID_FAVORITES_FOLDER = "CrystalEnterprise.FavoritesFolder";
		protected const String PROGID_USER = "CrystalEnterprise.User";
		protected const String KIND_FAVORITES_FOLDER = "FavoritesFolder";
		protected const String KIND_INBOX = "Inbox";
		#endregion

		#region Internal Map Members
		protected static IDictionary s_ImageMap;
		protected static IDictionary s_SelectedImageMap;
		protected static IDictionary s_ExpandableSet;
		protected static IDictionary s_SelectableSet;
		#endregion

		#region Instance Init
		/// <summary>
		/// Initializes the static members.
		/// </summary>
		static FolderTreeViewBinding()
		{
			// Build internal map members
			//
			s_ImageMap = (IDictionary)TreeViewBindingImages.ImageMap.Clone();
			// The shared image maps are cloned so that the overrides below do not alter other
			// bindings that use them.
			s_SelectedImageMap = (IDictionary)TreeViewBindingImages.SelectedImageMap.Clone();
			s_ExpandableSet = (IDictionary)TreeViewBindingImages.ExpandableSet.Clone();
			s_SelectableSet = (IDictionary)TreeViewBindingImages.SelectableSet.Clone();

			// exceptions
			s_ExpandableSet[PROGID_INBOX] = true;
			s_SelectableSet[PROGID_INBOX] = true;

			s_ExpandableSet[PROGID_FAVORITES_FOLDER] = true;
			s_SelectableSet[PROGID_FAVORITES_FOLDER] = true;
		} // static init method


		/// <summary>
		/// ctor of FolderTreeViewBinding.
		/// </summary>
		public FolderTreeViewBinding(TreeView treeView,Identity ident,CultureInfo culture
			,String imageUrlPrefix)
			: base(treeView,ident,culture,imageUrlPrefix)
		{
			_traceCategory = String.Format("({0})",
				typeof(FolderTreeViewBinding).FullName);
		} // method

		/// <summary>
		/// Instance member
		/// </summary>
		private TreeType m_treeType = TreeType.Full;

		/// <summary>
		/// Gets or sets the type of folder tree to display.
		/// </summary>
		/// <value>See <see cref="TreeType"/></value>
		/// <remarks>Default value is <c>TreeType.Full</c></remarks>
		public TreeType TreeType
		{
			set
			{
				if ( ! Enum.IsDefined(this.TreeType.GetType(),value) )
					throw new ArgumentException();
				else
					m_treeType = value;
			} // set
			get{ return m_treeType;}
		} // property

		/// <summary>
		/// Subclasses may override this method to provide a non-standard
		/// progID.
		/// </summary>
		/// <param name="n"></param>
		/// <returns></returns>
		public virtual string getProgID(TreeNode n)
		{
			return ((NodeInfo)n.StateHolder).ProgID;
		} // method

		/// <summary>
		/// Subclasses may override this method to provide a non-standard
		/// kind
		/// </summary>
		/// <param name="n"></param>
		/// <returns></returns>
		public virtual string getKind(TreeNode n)
		{
			return ((NodeInfo)n.StateHolder).Kind;
		} // method

		/// <summary>
		/// Instance Member
		/// </summary>
		private bool m_selectablePublicFolder = false;

		public bool SelectablePublicFolder
		{
			get{return m_selectablePublicFolder;}
			set{m_selectablePublicFolder = value;}
		} // property
		#endregion

		#region InfoViewTreeView Implementation

		/// <summary>
		/// Implement method.
		/// </summary>
		/// <param name="bShowLeafNodes"></param>
		/// <returns></returns>
		protected override object[] getMaps(bool bShowLeafNodes)
		{
			// expected index order: progID->icon Url, progID->selected icon Url
			// progID->expandable bool, progID->selectable bool
			//
			return new object[]{s_ImageMap,s_SelectedImageMap
				,s_ExpandableSet,s_SelectableSet};
		} // method

		/// <summary>
		/// Implement method.
		/// </summary>
		/// <returns></returns>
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
			TreeNode myFolders = null;
			if ( ContainsMyFolders )
			{
				myFolders = createMyFolders();
				addUnderHome(result,homeTreeNode,myFolders);
			}
			
			if ( ContainsFavorites )
			{
				// Favorites and inbox are nested under My Folders when that node exists; otherwise
				// they sit at the top level. A null id gives a null node.
				if ( myFolders == null )
					addUnderHome(result,homeTreeNode,createFavorites());
				else
					myFolders.ChildNodes.Add(createFavorites());
			}

			if ( ContainsInbox )
			{
				if ( myFolders == null )
					addUnderHome(result,homeTreeNode,createInbox());
				else
					myFolders.ChildNodes.Add(createInbox());
			}

			if ( ContainsPublicFolders )
				addUnderHome(result,homeTreeNode,createPublicFolders());

			if ( ContainsMyGroups )
			{
				// The node is created only when the user has at least one group folder; null means
				// groups are unavailable or disabled in configuration.
				InfoObjects theFolders = getMyGroupsFolders();
				
				// check if the user is a member of at least one group
				// otherwise we don't need to create the node
				if ( theFolders != null  && theFolders.Count > 0 )
				{
					TreeNode myGroupNode = createMyGroups();
					addUnderHome(result,homeTreeNode,myGroupNode);

					// populate the children of this node with the myGroupFolders
					addMyGroupFolders(myGroupNode,theFolders);
				}
			} // if
		} // method

		/// <summary>
		/// Implement method.
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="bShowLeafNodes"></param>
		/// <returns></returns>
		protected override string getQueryWhere(TreeNode parentNode, bool bShowLeafNodes)
		{
			String query = "SI_PARENTID="+parentNode.ID;

			if ( ! bShowLeafNodes )
				query += " and SI_PROGID in ('CrystalEnterprise.Folder', 'CrystalEnterprise.FavoritesFolder')";

			// Object 18 is always left out of the public folder listing.
			if (parentNode.ID == ID_PUBLIC_FOLDERS)
				query += " and NOT (SI_ID=18)";
			return query;
		} // method

		/// <summary>
		/// Implement.
		/// </summary>
		/// <param name="treeView"></param>
		/// <param name="pathIdsToInitObj"></param>
		/// <returns></returns>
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

			if ( ContainsFavorites )
			{
				String favoritesFolderId = FavoritesFolderId;

				if ( favoritesFolderId != null )
				{
					int rootId = Int32.Parse(favoritesFolderId);

					int idx = pathIdsToInitObj.IndexOf(rootId);

					if ( -1 != idx )
					{
						// Removes the path through the favorites root, so the remaining ids are
						// relative to the node returned. Example: [0, 9, 40] with root 9 leaves
						// [40].
						for ( int i = 0; i <= idx; i += 1 )
							pathIdsToInitObj.RemoveAt(0);

						// The node lookup follows the placement used in populateTopLevelNodes:
						// nested under My Folders when present.
						if ( ContainsMyFolders )
							return parentNode.ChildNodes[ID_MY_FOLDERS]
								.ChildNodes[favoritesFolderId];
						else
							return parentNode.ChildNodes[favoritesFolderId];
					}
				}
			}

			if ( ContainsInbox )
			{
				String inboxId = InboxId;

				if ( inboxId != null )
				{
					int inboxIdNum = Int32.Parse(inboxId);

					int idx = pathIdsToInitObj.IndexOf(inboxIdNum);

					if ( -1 != idx )
					{
						for ( int i = 0; i <= idx; i += 1 )
							pathIdsToInitObj.RemoveAt(0);

						if ( ContainsMyFolders )
							return parentNode.ChildNodes[ID_MY_FOLDERS]
								.ChildNodes[inboxId];
						else
							return parentNode.ChildNodes[inboxId];
					}
				}
			}

			// The public root is the fallback when the object lies under neither personal root.
			if ( ContainsPublicFolders )
				return parentNode.ChildNodes[ID_PUBLIC_FOLDERS];

			return null;
		} // method

		/// <summary>
		/// Subclass may override this method to be more lenient about what nodes match.
		/// This implementation allows for the public foldera root (nodeId="0") to match
		/// the public folders object id ("0") and the DMS instance object (23).
		/// </summary>
		/// <param name="nodeId"></param>
		/// <param name="objId"></param>
		/// <returns></returns>
		protected override bool areNodeIdAndObjectIdEqual(string nodeId
			, int objId)
		{
			if ( base.areNodeIdAndObjectIdEqual(nodeId,objId) )
				return true;

			if ( ID_PUBLIC_FOLDERS == nodeId )
			{
				// The public root node also stands for object 0 and object 23 when a path to an
				// object is matched.
				if ( objId == 0 || 23 == objId )
					return true;
			} // if
			return false;
		} // method
		#endregion
	
		#region What this tree contains
		protected virtual bool ContainsMyFolders
		{
			get
			{
				switch ( TreeType )
				{
					case TreeType.Full:
					case TreeType.FullNoFavorites:
					case TreeType.FullNoInbox:
						return true;
					default:
						return false;
				} // switch
			} // get method
		} // property

		protected virtual bool ContainsPublicFolders
		{
			get
			{
				switch ( TreeType )
				{
					case TreeType.Full:
					case TreeType.FullNoFavorites:
					case TreeType.FullNoInbox:
					case TreeType.Public:
						return true;
					default:
						return false;
				} // switch
			} // get method
		} // property

		protected virtual bool ContainsMyGroups
		{
			get
			{
				switch ( TreeType )
				{
					case TreeType.Full:
					case TreeType.FullNoFavorites:
					case TreeType.FullNoInbox:
						return true;
					default:
						return false;
				} // switch
			} // get method
		} // property

		protected virtual bool ContainsFavorites
		{
			get
			{
				switch ( TreeType )
				{
					case TreeType.Full:
					case TreeType.FullNoInbox:
					case TreeType.Favorites:
						return true;
					default:
						return false;
				} // switch
			} // get method
		} // property

		protected virtual bool ContainsInbox
		{
			get
			{
				switch ( TreeType )
				{
					case TreeType.Full:
					case TreeType.FullNoFavorites:
						return true;
					default:
						return false;
				} // switch
			} // get method
		} // property
		#endregion

		#region Factory Methods for top-level nodes
		/// <summary>
		/// Subclass may supply:
		/// ImageUrl, Value, SelectAction, and Checked
		/// </summary>
		/// <returns></returns>
		protected virtual TreeNode createMyFolders()
		{
			TreeNode retVal = createTopLevelTreeNode(
				ID_MY_FOLDERS
				, CrystalDecisions.Enterprise.ResourceManager.GetString(
					"IDS_DEFAULT_MY_FOLDERS_TEXT", Culture)
				, null, null );
			retVal.ImageUrl = m_imageUrlPrefix + TreeViewBindingImages.IMG_TOP_LEVEL_NODE;
			retVal.PopulateOnDemand = true;
			retVal.SelectAction = NodeActionType.None;

			return retVal;
		} // method

		/// <summary>
		/// Subclass may supply:
		/// ImageUrl, Value, SelectAction, and Checked
		/// </summary>
		/// <returns></returns>
		protected virtual TreeNode createMyGroups()
		{
			TreeNode retVal = createTopLevelTreeNode(
				ID_MY_GROUPS
				, CrystalDecisions.Enterprise.ResourceManager.GetString(
					"IDS_DEFAULT_MY_GROUPS_TEXT", Culture)
				, null, null);
			retVal.ImageUrl = m_imageUrlPrefix + TreeViewBindingImages.IMG_TOP_LEVEL_NODE;
			retVal.PopulateOnDemand = true;
			retVal.SelectAction = NodeActionType.None;

			return retVal;
		} // method

		protected virtual void addMyGroupFolders(TreeNode myGroupNode
			, InfoObjects myGroupFolders)
		{
			if ( myGroupFolders.Count > 0 )
			{
				// Add the new children nodes
				InfoObject info = null;
				// InfoObjects is indexed from 1 to Count inclusive.
				for ( int i = 1; i <= myGroupFolders.Count; i += 1 )
				{
					info = myGroupFolders[i];
					myGroupNode.ChildNodes.Add(createTopLevelTreeNode(info.ID.ToString(),
							CrystalDecisions.Enterprise.Utils.LanguageUtils.
							GetLocalizedTitle(info, Culture), info.ProgID, info.Kind));
				} // for
			} // if
		} // method

		/// <summary>
		/// Implemented via:
		///
		/// SELECT * FROM CI_SYSTEMOBJECTS,CI_INFOOBJECTS WHERE CHILDREN(
		/// "SI_NAME='UserGroup-Folder'", "selectUsingProperty('4', 'SI_ID',
		/// 'SI_USERGROUPS', 'SI_ID')"
		/// )
		/// </summary>
		/// <returns></returns>
		protected virtual InfoObjects getMyGroupsFolders()
		{
			MyGroupsAvailabilityType availability = MyGroupsAvailability;

			// A cached NOT_AVAILABLE skips the query for the rest of the session. Availability is
			// cached only when the check runs with a session, so without an HttpContext the query
			// runs every time.
			if ( MyGroupsAvailabilityType.NOT_AVAILABLE == availability )
				return null;
			else if
			(
				MyGroupsAvailabilityType.NOT_CACHED == availability
				&& ! isMyGroupsSupportedFromWebConfig()
			)
			{
				// Config-disabled groups are cached as unavailable, so configuration is read only
				// once per session.
				MyGroupsAvailability = MyGroupsAvailabilityType.NOT_AVAILABLE;
				return null;
			} // if

			InfoObjects myGroupsFolders = null;

			int userId = InfoStore.EnterpriseSession.UserInfo.UserId;

			// The user id is numeric, so building the query by concatenation cannot break its
			// quoting.
			String userGroupQuery = "selectUsingProperty('" + userId
				+ "', 'SI_ID', 'SI_USERGROUPS', 'SI_ID')";
			
			// The child folders and corporate folders in one sweep
			String myGroupFoldersRel = "CHILDREN(\"SI_NAME='UserGroup-Folder'\", \"" + userGroupQuery + "\")";
			
			String myGroupFoldersQuery = "SELECT SI_ID, SI_PROGID, SI_LOC_NAMES, SI_LOC_ORIGINAL_LOCALE" +
				" FROM CI_SYSTEMOBJECTS,CI_INFOOBJECTS WHERE " + myGroupFoldersRel;
			
			myGroupsFolders = InfoStore.Query(myGroupFoldersQuery);
			
			// Only the first lookup in a session sets the cache. Once AVAILABLE is cached, later
			// empty results are not written back.
			if ( MyGroupsAvailabilityType.NOT_CACHED == availability )
			{
				// we need to find if the user belongs to any groups
				if ( myGroupsFolders == null || myGroupsFolders.Count <= 0 )
					MyGroupsAvailability = MyGroupsAvailabilityType.NOT_AVAILABLE;
				else
					MyGroupsAvailability = MyGroupsAvailabilityType.AVAILABLE;
			} // if NOT_CACHED

			return myGroupsFolders;
		} // method

		protected virtual MyGroupsAvailabilityType MyGroupsAvailability
		{
			get
			{
				// Outside a request there is no session, so reads report NOT_CACHED and writes are
				// dropped.
				HttpContext ctx = HttpContext.Current;
				if ( ctx == null )
					return MyGroupsAvailabilityType.NOT_CACHED;

				object o = ctx.Session[SESS_ID_MY_GROUPS_AVAILABILITY];
				if ( o == null )
					return MyGroupsAvailabilityType.NOT_CACHED;
				else
					return (MyGroupsAvailabilityType)o;
			} // get method

			set
			{
				HttpContext ctx = HttpContext.Current;
				if ( ctx == null )
					return;

				ctx.Session[SESS_ID_MY_GROUPS_AVAILABILITY] = value;

			} // set method
		} // property

		protected enum MyGroupsAvailabilityType{ AVAILABLE, NOT_AVAILABLE, NOT_CACHED };

		protected virtual bool isMyGroupsSupportedFromWebConfig()
		{
			NameValueCollection settings = ( NameValueCollection ) ConfigurationSettings.GetConfig(
				"TreeViewSettings");

			if ( settings != null )
			{
				String strVal = settings["supportMyGroups"];
				// Only a case-insensitive "false" disables groups; a missing section, key or any
				// other value leaves them enabled.
				if ( strVal != null && "false".Equals(strVal.ToLower()) )
					return false;
			} // if

			return true;
		} // method

		/// <summary>
		/// Subclass may supply:
		/// ImageUrl, Value, SelectAction, and Checked
		/// </summary>
		/// <returns></returns>
		protected virtual TreeNode createPublicFolders()
		{
			// The public root's ID "0" doubles as the parent id in its child query.
			TreeNode retVal = createTopLevelTreeNode(
				ID_PUBLIC_FOLDERS
				,CrystalDecisions.Enterprise.ResourceManager.GetString(
					"IDS_DEFAULT_PUBLIC_FOLDERS_TEXT",
					Culture), null, "Folder"
				);

			if ( SelectablePublicFolder )
				retVal.SelectAction = NodeActionType.Select;
			else
				retVal.SelectAction = NodeActionType.None;

			retVal.PopulateOnDemand = true;
			retVal.ImageUrl = m_imageUrlPrefix + TreeViewBindingImages.IMG_TOP_LEVEL_NODE;

			return retVal;
		} // method

		/// <summary>
		/// Subclass may supply:
		/// ImageUrl, Value, SelectAction, and Checked
		/// </summary>
		/// <returns></returns>
		protected virtual TreeNode createFavorites()
		{
			String favServerId = FavoritesFolderId;
			if ( favServerId == null )
				return null;

			return createTopLevelTreeNode(favServerId
				,CrystalDecisions.Enterprise.ResourceManager.GetString(
					"IDS_DEFAULT_FAVORITES_FOLDER_TEXT", Culture)
					,PROGID_FAVORITES_FOLDER, KIND_FAVORITES_FOLDER);
		} // method

		/// <summary>
		/// Subclass may supply:
		/// ImageUrl, Value, SelectAction, and Checked
		/// </summary>
		/// <returns></returns>
		protected virtual TreeNode createInbox()
		{
			String inboxServerId = InboxId;
			if ( inboxServerId == null )
				return null;

			return createTopLevelTreeNode(inboxServerId
				,CrystalDecisions.Enterprise.ResourceManager.GetString(
					"IDS_DEFAULT_INBOX_TEXT", Culture),
				PROGID_INBOX, KIND_INBOX);
		} // method

		#region Protected Properties
		protected virtual String FavoritesFolderId
		{
			get
			{
				return Identity.UserRootFolderID;
			} // get
		} // property

		protected virtual String InboxId
		{
			get
			{
				return Identity.UserInboxFolderID;
			} // get
		} // property
		#endregion
		#endregion
	} // class
}
