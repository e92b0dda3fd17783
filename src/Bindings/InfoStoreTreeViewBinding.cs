/*
 * Binds a paged, lazily populated web TreeView to query results from an InfoStore. The constructor
 * that takes a TreeView subscribes to its populate, repopulate and reset events. Populate fills a
 * node's children from a saved per-page view-state snapshot, or else by running a paged query that
 * is cached on the node. Repopulate either switches pages or refreshes a whole subtree by marking
 * it stale. Each node's StateHolder carries an InternalNodeInfo with its query, current page,
 * saved pages and stale pages, and subclasses supply the query parts, image and capability maps
 * and the top-level nodes.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using CrystalDecisions.Enterprise;
using CrystalDecisions.Enterprise.Utils;
using CrystalDecisions.Enterprise.WebControls;

namespace CrystalDecisions.Enterprise.WebControls.Bindings
{
    public abstract class InfoStoreTreeViewBinding
    {
        #region Fields

        [NonSerialized]
        private static readonly TraceSwitch _traceSwitch = new TraceSwitch(typeof(InfoStoreTreeViewBinding).FullName, "traces Veltrano InfoStoreTreeViewBinding web component");
        [NonSerialized]
        [CLSCompliant(false)]
        protected string _traceCategory = string.Format("({0})", _traceSwitch.DisplayName);
        /// <summary>
        /// A configured image URL that starts with this marker is used without m_imageUrlPrefix,
        /// after its first two characters are cut off; ABSOLUTE_IMAGE_URL_MARKER_LENGTH must stay
        /// equal to the marker's length.
        /// </summary>
        public const string ABSOLUTE_IMAGE_URL_MARKER = "//";
        protected const int ABSOLUTE_IMAGE_URL_MARKER_LENGTH = 2;

        private Identity m_ident = null;
        protected string m_imageUrlPrefix = "";
        /// <summary>
        /// Copied into each node's InternalNodeInfo when the node is created; 0 turns paging off
        /// for that node's query and makes getPageNum report page 0.
        /// </summary>
        protected int m_pageSize = 20;
        /// <summary>
        /// 0 means titles are never shortened; any other value is the number of characters kept
        /// before m_titleShortener is appended.
        /// </summary>
        protected int m_maxTextLength = 0;
        protected bool m_bShowCheckboxes = false;
        /// <summary>
        /// Object to expand to on the next reset, or -1 for no request; set by expandToInfoObject
        /// and put back to -1 by the reset hook after every reset.
        /// </summary>
        protected int m_initObjId = -1;
        protected bool m_bSelectInitObj = false;
        protected bool m_bRefreshOnDemandWhenSelecting = false;
        private string m_titleShortener = null;
        private string m_prev = null;
        private string m_next = null;
        /// <summary>
        /// Passed to EnterpriseQuery.PagesPerRange whenever populateFromInfoStore enables paging.
        /// </summary>
        protected const int PAGES_PER_INDEX = 2;

        private bool m_bShowImages = true;

        /// <summary>
        /// Non-null only while populateNodeChildren is filling the root, so createTopLevelTreeNode
        /// must be called from populateTopLevelNodes.
        /// </summary>
        private IList m_topLevelNodes = null;

        #endregion

        #region Properties
        public int PageSize
        {
            get
            {
                return m_pageSize;
            }
            set
            {
                m_pageSize = value;
            }
        }

        public int MaxTextLength
        {
            get
            {
                return m_maxTextLength;
            }
            set
            {
                m_maxTextLength = value;
            }
        }

        public bool ShowCheckboxes
        {
            get
            {
                return m_bShowCheckboxes;
            }
            set
            {
                m_bShowCheckboxes = value;
            }
        }

        public bool ShowImages
        {
            get
            {
                return m_bShowImages;
            }
            set
            {
                m_bShowImages = value;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves the tree's events unsubscribed; the texts for shortened titles and for the
        /// previous and next page nodes are read once here for the given culture.
        /// </summary>
        public InfoStoreTreeViewBinding(Identity ident, CultureInfo culture, string imageUrlPrefix)
        {
            m_ident = ident;
            m_imageUrlPrefix = imageUrlPrefix;

            // for UI resources
            m_titleShortener = ResourceManager.GetString("IDS_TEXT_SHORTENER", culture);
            m_prev = ResourceManager.GetString("IDS_PREVIOUS", culture);
            m_next = ResourceManager.GetString("IDS_NEXT", culture);
        }

        public InfoStoreTreeViewBinding(TreeView treeView, Identity ident, CultureInfo culture, string imageUrlPrefix)
            : this(ident, culture, imageUrlPrefix)
        {
            // Routes the tree's populate, repopulate and reset events to populate, repopulate and
            // handleExpandToInfoObject.
            treeView.TreeNodePopulate += new TreeNodeEventHandler(treeView_TreeNodePopulate);
            treeView.TreeNodeRepopulate += new TreeNodeRepopulateEventHandler(treeView_TreeNodeRepopulate);
            treeView.TreeViewResetHook += new TreeViewResetHookHandler(treeView_TreeViewResetHook);
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// All four are keyed by progID: the two image maps give URL strings, while the expandable
        /// and selectable tables are only checked with Contains.
        /// </summary>
        protected abstract IDictionary getImageMap();
        protected abstract IDictionary getSelectedImageMap();
        protected abstract IDictionary getExpandableSet();
        protected abstract IDictionary getSelectableSet();

        /// <summary>
        /// Populate the top-level nodes into the supplied TreeNode
        /// </summary>
        /// <param name="rootNode">the root node</param>
        protected abstract void populateTopLevelNodes(TreeNode rootNode);

        /// <summary>
        /// Returns the node where the walk in handleExpandToInfoObject starts, given the id path
        /// that ends with the requested object; returning null ends the walk.
        /// </summary>
        protected abstract TreeNode getPreExpandedRootNode(TreeView treeView, IList pathIdsToInitObj);

        /// <summary>
        /// Table name placed after from in both query builders.
        /// </summary>
        protected abstract string getQueryFrom();

        /// <summary>
        /// Must not return null, because both query builders read its Length; an empty string means
        /// no where clause.
        /// </summary>
        protected abstract string getQueryWhere(TreeNode parentNode);
        #endregion

        #region Virtual methods
        /// <summary>
        /// An empty result means no order by clause in either query builder.
        /// </summary>
        protected virtual string getQueryOrderBy()
        {
            return "";
        }

        protected virtual string getUnknownImageUrl()
        {
            return TreeViewBindingImages.IMG_UNKNOWN;
        }

        /// <summary>
        /// Called for each node made from a query result, after it has been added to its parent.
        /// </summary>
        protected virtual void populateNode(TreeNode curNode, InfoObject infoObj) { }

        /// <summary>
        /// Called once per top-level node, after populateTopLevelNodes has created all of them.
        /// </summary>
        protected virtual void populateTopLevelNode(TreeNode curNode) { }

        protected virtual string getQueryFields()
        {
            return "SI_NAME, SI_ID, SI_PROGID, SI_PARENTID, SI_LOC_NAMES, SI_LOC_ORIGINAL_LOCALE";
        }

        /// <summary>
        /// Compares the node id with the decimal text of the object id, so "42" matches 42 but
        /// "042" does not.
        /// </summary>
        protected virtual bool areNodeIdAndObjectIdEqual(string nodeId, int objId)
        {
            return nodeId == objId.ToString();
        }

        #endregion

        #region Non-Abstract, Non-Virtual methods
        protected Identity Identity
        {
            get
            {
                return m_ident;
            }
        }
        /// <summary>
        /// Null when there is no identity; getParentNodeInfo copies this value into node info on
        /// every call.
        /// </summary>
        protected InfoStore InfoStore
        {
            get
            {
                if (m_ident == null)
                    return null;
                else
                    return m_ident.InfoStore;
            }
        }

        /// <summary>
        /// Adds the node to the list that populateNodeChildren later hands, one node at a time, to
        /// populateTopLevelNode; adding it to the tree is left to the caller.
        /// </summary>
        protected TreeNode createTopLevelTreeNode(string id, string title, string progID, string kind)
        {
            TreeNode newNode = createTreeNode(id, title, progID, kind);
            m_topLevelNodes.Add(newNode);
            return newNode;
        }

        /// <summary>
        /// The title is localized for the current thread's UI culture, not for the culture passed
        /// to the constructor.
        /// </summary>
        protected TreeNode createTreeNode(InfoObject obj)
        {
            return createTreeNode(
                                obj.ID.ToString(),
                                LanguageUtils.GetLocalizedTitle(obj, System.Threading.Thread.CurrentThread.CurrentUICulture),
                                obj.ProgID,
                                obj.Kind);
        }

        /// <summary>
        /// The id also becomes the node's value. With a null progID the node gets none of the
        /// expand, select or image settings, which is how the paging nodes are built.
        /// </summary>
        protected TreeNode createTreeNode(string id, string title, string progID, string kind)
        {
            TreeNode newNode = new TreeNode(id, title, id);
            // Every node gets its own InternalNodeInfo with the page size in force at creation
            // time; getParentNodeInfo depends on this cast.
            newNode.StateHolder = new InternalNodeInfo(progID, kind, PageSize);

            if (progID != null)
            {
                // Nodes whose progID is in the expandable set are filled only when first expanded,
                // through the populate event.
                if (getExpandableSet().Contains(progID))
                {
                    newNode.PopulateOnDemand = true;
                }
                if (!getSelectableSet().Contains(progID))
                {
                    newNode.SelectAction = NodeActionType.None;
                }

                if (ShowImages)
                {
                    IDictionary imageMap = getImageMap();
                    // A progID missing from the map falls back to getUnknownImageUrl.
                    string sImageUrl = (string)imageMap[progID];
                    if (sImageUrl == null)
                        sImageUrl = getUnknownImageUrl();

                    // For example "//img/a.gif" becomes "img/a.gif", while "a.gif" with prefix
                    // "/images/" becomes "/images/a.gif".
                    if (sImageUrl.StartsWith(ABSOLUTE_IMAGE_URL_MARKER))
                    {
                        // remove absolute image marker
                        newNode.ImageUrl = sImageUrl.Substring(ABSOLUTE_IMAGE_URL_MARKER_LENGTH);
                    }
                    else
                    {
                        newNode.ImageUrl = m_imageUrlPrefix + sImageUrl;
                    }

                    IDictionary selectedImageMap = getSelectedImageMap();
                    string sSelectedImage = (string)selectedImageMap[progID];
                    // Without a selected-image entry, SelectedImageUrl is left unset.
                    if (sSelectedImage != null)
                    {
                        if (sSelectedImage.StartsWith(ABSOLUTE_IMAGE_URL_MARKER))
                        {
                            // remove absolute image marker
                            newNode.SelectedImageUrl = sSelectedImage.Substring(ABSOLUTE_IMAGE_URL_MARKER_LENGTH);
                        }
                        else
                        {
                            newNode.SelectedImageUrl = m_imageUrlPrefix + sSelectedImage;
                        }
                    }
                }
                else
                {
                    newNode.ImageUrl = "";
                    newNode.SelectedImageUrl = "";
                }
            }

            // Example: with m_maxTextLength 10, a 15-character title shows its first 10 characters
            // plus the shortener and keeps all 15 as the tooltip; a 10-character title is shown
            // unchanged.
            if (m_maxTextLength != 0 && title.Length > m_maxTextLength)
            {
                // save the original title for a tooltip
                newNode.Tooltip = title;

                // shorten the name
                newNode.Text = title.Substring(0, m_maxTextLength) + m_titleShortener;
            }
            else
            {
                newNode.Tooltip = "";
                newNode.Text = title;
            }

            newNode.Checkable = m_bShowCheckboxes;

            return newNode;
        }

        protected TreeNode createPrevPageTreeNode()
        {
            // Selecting this node repopulates its parent, and repopulate recognizes it by the
            // Value "prev", which replaces the null id.
            TreeNode prevNode = createTreeNode(null, m_prev, null, null);
            prevNode.Value = "prev";
            prevNode.PopulateOnDemand = false;
            prevNode.SelectAction = NodeActionType.RepopulateParent;
            prevNode.ImageUrl = "";
            return prevNode;
        }

        protected TreeNode createNextPageTreeNode()
        {
            // Built the same way as the previous-page node, with the Value "next".
            TreeNode nextNode = createTreeNode(null, m_next, null, null);
            nextNode.Value = "next";
            nextNode.PopulateOnDemand = false;
            nextNode.SelectAction = NodeActionType.RepopulateParent;
            nextNode.ImageUrl = "";
            return nextNode;
        }

        /// <summary>
        /// The query is built once per node and kept in its InternalNodeInfo, so later calls reuse
        /// its paging position; markSubTreeStale resets that position.
        /// </summary>
        protected void populateFromInfoStore(TreeNode parentNode)
        {
            InternalNodeInfo info = getParentNodeInfo(parentNode);

            EnterpriseQuery query = info.Query;
            if (query == null)
            {
                query = getFinalQuery(getQueryFields(), parentNode);
                // A page size of 0 leaves paging off, and the query returns all children at once.
                if (info.PageSize != 0)
                {
                    query.EnablePaging = true;
                    query.ItemsPerPage = info.PageSize;
                    query.PagesPerRange = PAGES_PER_INDEX;
                }
                info.Query = query;
            }

            // A null result leaves the children untouched, with no paging nodes added.
            InfoObjects objs = query.Execute(InfoStore, _traceCategory);
            if (objs == null)
                return;

            // go through each node returned
            TreeNodeCollection childNodes = parentNode.ChildNodes;

            // The optional previous-page node goes first and the next-page node last, around the
            // objects of the current page.
            if (info.HasPrevPage)
                childNodes.Add(createPrevPageTreeNode());

            int count = objs.Count;
            for (int i = 0; i < count; i++)
            {
                // The collection is read from index 1 upward, the same base that getPreExpandedIds
                // uses with objs[1].
                InfoObject info_object = objs[1 + i];

                // create the node
                TreeNode newNode = createTreeNode(info_object);

                // append the node
                childNodes.Add(newNode);

                // allow custom processing of the new node
                populateNode(newNode, info_object);
            }

            if (info.HasNextPage)
                childNodes.Add(createNextPageTreeNode());
        }

        /// <summary>
        /// The node's StateHolder must already be an InternalNodeInfo (populate creates one for the
        /// root); its InfoStore is refreshed so later queries use the current identity's store.
        /// </summary>
        internal InternalNodeInfo getParentNodeInfo(TreeNode node)
        {
            InternalNodeInfo info = (InternalNodeInfo)node.StateHolder;
            info.InfoStore = InfoStore;
            return info;
        }

        public void expandToInfoObject(int id)
        {
            expandToInfoObject(id, false, false);
        }

        /// <summary>
        /// Only records the request. The walk happens in handleExpandToInfoObject on the next tree
        /// reset, and m_initObjId is cleared afterward, so each request is used once.
        /// </summary>
        public void expandToInfoObject(int id, bool bSelectObject, bool bRefreshOnDemandWhenSelecting)
        {
            m_initObjId = id;
            m_bSelectInitObj = bSelectObject;
            m_bRefreshOnDemandWhenSelecting = bRefreshOnDemandWhenSelecting;
        }

        /// <summary>
        /// repopulate event handler
        /// </summary>
        /// <param name="e"> event arguments</param>
        public void repopulate(TreeNodeRepopulateEventArgs e)
        {
            // A page switch first saves the visible page into NodesStore, so going back reloads it
            // from saved view state instead of querying; any other trigger refreshes the whole
            // subtree.
            InternalNodeInfo info = getParentNodeInfo(e.Node);

            if (e.TriggerNode != null && "prev".Equals(e.TriggerNode.Value))
            {
                if (!info.HasPrevPage)
                    return; // optimization

                // save the current index
                saveCurrentChildren(e.Node);
                // switch index
                info.goPrevPage();
            }
            else if (e.TriggerNode != null && "next".Equals(e.TriggerNode.Value))
            {
                // save the current index
                saveCurrentChildren(e.Node);
                // switch index
                info.goNextPage();
            }
            else
            {
                // A refresh marks every stored page in the subtree stale. The populate call below
                // then rebuilds the current page and carries over the earlier expanded, checked
                // and node state.
                markSubTreeStale(e.Node);
            }
            // repopulate
            e.Node.ChildNodes.Clear();
            // The collection is cleared first because populate loads or queries into the existing
            // collection.
            populate(e);
        }

        /// <summary>
        /// populate event handler
        /// </summary>
        /// <param name="e">event arguments</param>
        public void populate(TreeNodeEventArgs e)
        {
            TreeNode parentNode = e.Node;
            TreeView treeView = parentNode.TreeView;

            // The root is not built by createTreeNode, so its InternalNodeInfo is made here on
            // first use; without it, getParentNodeInfo would fail on the root.
            if (treeView.RootNode.StateHolder == null)
                treeView.RootNode.StateHolder = new InternalNodeInfo(null, null, PageSize);

            // initialize parent node info of the node to be populated
            getParentNodeInfo(parentNode);

            // Attempt to load current page reocrd (regardless of whether is
            // marked satle or not
            if (!loadCurrentChildren(parentNode, true))
            {
                // No saved page exists, so the children are queried and then stored, letting the
                // next visit to this page load them.
                populateNodeChildren(parentNode);
                saveCurrentChildren(parentNode);
            }
        }

        /// <summary>
        /// Overwrites any earlier snapshot stored under the same page number.
        /// </summary>
        private void saveChildren(TreeNode parentNode, int pageNum)
        {
            // if dynamically populated...
            if (parentNode.PopulateOnDemand)
            {
                // no need to save anything since node will automatically expand 
                // when selected, the next time around.
                return;
            }
            InternalNodeInfo info = getParentNodeInfo(parentNode);
            info.NodesStore[pageNum] = parentNode.ChildNodes.SaveViewState();
        }

        /// <summary>
        /// Returns false when the page was never saved, and the children stay as they are.
        /// </summary>
        private bool loadChildren(TreeNode parentNode, int pageNum)
        {
            InternalNodeInfo info = getParentNodeInfo(parentNode);
            object loadedViewState = info.NodesStore[pageNum];
            if (loadedViewState == null)
                return false;
            parentNode.ChildNodes.LoadViewState(loadedViewState);
            return true;
        }

        private void saveCurrentChildren(TreeNode parentNode)
        {
            if (parentNode.PopulateOnDemand)
                return;
            InternalNodeInfo info = getParentNodeInfo(parentNode);
            saveChildren(parentNode, info.CurrentPage);
        }

        /// <summary>
        /// When updateStalePages is true and a page was loaded, a stale current page is rebuilt
        /// through populateStaleCurrentDescendents before returning true.
        /// </summary>
        private bool loadCurrentChildren(TreeNode parentNode, bool updateStalePages)
        {
            InternalNodeInfo info = getParentNodeInfo(parentNode);
            bool bCurrentLoaded = loadChildren(parentNode, info.CurrentPage);
            if (!updateStalePages || !bCurrentLoaded)
                return bCurrentLoaded;
            populateStaleCurrentDescendents(parentNode, null);
            return true;
        }

        /// <summary>
        /// Recursive: marks each saved page of this node, and of every node inside those pages, as
        /// stale, without running any query.
        /// </summary>
        private void markSubTreeStale(TreeNode node)
        {
            // save whatever current page for this node
            saveCurrentChildren(node);

            // determine all the pages which may need refresh
            InternalNodeInfo info = getParentNodeInfo(node);
            int currentPage = info.CurrentPage;
            // The current page is moved to the end of the list, so the loop finishes with that
            // page's children loaded. For example, stored pages 1, 2, 3 with current page 2 are
            // visited as 1, 3, 2.
            ArrayList storedPages = new ArrayList(info.NodesStore.Keys);
            storedPages.Remove(currentPage);
            storedPages.Add(currentPage);

            // reset query
            EnterpriseQuery query = info.Query;
            if (query != null)
            {
                // The paging state is reset so the next query starts over, and the current page
                // number is written back so the node keeps the same page.
                query.ResetLoadedPagingState();
                info.CurrentPage = currentPage;
            }

            // go through each descendent
            foreach (int page in storedPages)
            {
                // Each stored page is loaded in turn so its children can be marked recursively,
                // then saved back with their stale flags.
                info.StalePages[page] = true;
                loadChildren(node, page);
                TreeNodeCollection children = node.ChildNodes;
                int count = children.Count;
                for (int i = 0; i < count; i++)
                    markSubTreeStale(children[i]);
                saveChildren(node, page);
            }
        }

        /// <summary>
        /// Matches freshly queried nodes by UniqueID against the snapshot taken before the refresh;
        /// nodes without a match keep their new state.
        /// </summary>
        private void updateStaleNodes(TreeNodeCollection nodes, IDictionary staleInfos)
        {
            int count = nodes.Count;
            for (int i = 0; i < count; i++)
            {
                TreeNode node = nodes[i];
                StaleInfo info = (StaleInfo)staleInfos[node.UniqueID];
                if (info == null)
                    continue;
                bool bPopulateOnDemand = node.PopulateOnDemand;
                node.Expanded = info.Expanded;
                node.Checked = info.Checked;
                InternalNodeInfo internalInfo = getParentNodeInfo(node);
                string sProgID = internalInfo.ProgID;
                string sKind = internalInfo.Kind;
                // The old StateHolder brings back the node's saved pages, current page and query,
                // while ProgID and Kind are kept from the fresh result.
                node.StateHolder = info.StateHolder;
                internalInfo = getParentNodeInfo(node);
                internalInfo.ProgID = sProgID;
                internalInfo.Kind = sKind;
                // Such a node's children are rebuilt from the old snapshot only when it is
                // expanded; a collapsed one stays on demand and is filled when next expanded.
                if (bPopulateOnDemand && !info.PopulateOnDemand)
                {
                    // it is now a populate on demand node, but WAS NOT one
                    if (node.Expanded)
                    {
                        node.PopulateOnDemand = info.PopulateOnDemand;
                        populateStaleCurrentDescendents(node, info.Children);
                    }
                    else
                    {
                        node.PopulateOnDemand = true;
                    }
                }
                else
                {
                    // Otherwise the matching continues one level down with the snapshot's
                    // children.
                    updateStaleNodes(node.ChildNodes, info.Children);
                }
                // Saving after each node keeps every node's NodesStore in step with the restored
                // state.
                saveCurrentChildren(node);
            }
        }

        /// <summary>
        /// Acts only when the current page is stale. The old children are snapshotted before
        /// clearing so their state can be put back on the new nodes; afterward the page is saved
        /// and unmarked.
        /// </summary>
        private void populateStaleCurrentDescendents(TreeNode parentNode, IDictionary staleInfos)
        {
            InternalNodeInfo info = getParentNodeInfo(parentNode);
            if (!info.StalePages.Contains(info.CurrentPage))
                return;
            // only if we are refreshing above a PodDynamic node, i.e. staleInfos == null
            if (staleInfos == null)
                staleInfos = createStaleNodesMap(parentNode.ChildNodes);
            parentNode.ChildNodes.Clear();
            populateNodeChildren(parentNode);
            updateStaleNodes(parentNode.ChildNodes, staleInfos);
            saveCurrentChildren(parentNode);
            info.StalePages.Remove(info.CurrentPage);
        }

        /// <summary>
        /// Builds a recursive snapshot keyed by UniqueID; Hashtable.Add throws if two nodes on one
        /// level share a UniqueID.
        /// </summary>
        private Hashtable createStaleNodesMap(TreeNodeCollection nodes)
        {
            int count = nodes.Count;
            Hashtable staleNodesMap = new Hashtable(count);
            for (int i = 0; i < count; i++)
            {
                TreeNode node = nodes[i];
                StaleInfo info = new StaleInfo(node);
                info.Children = createStaleNodesMap(node.ChildNodes);
                staleNodesMap.Add(node.UniqueID, info);
            }
            return staleNodesMap;
        }

        /// <summary>
        /// The root gets its children from the subclass through populateTopLevelNodes, and every
        /// other node gets them from the InfoStore query.
        /// </summary>
        private void populateNodeChildren(TreeNode parentNode)
        {
            if (parentNode == parentNode.TreeView.RootNode)
            {
                // expect the top-level objects to add themselves a bunch of times...
                // we want each of these objects to only appear once
                m_topLevelNodes = new ArrayList();
                populateTopLevelNodes(parentNode);
                // now setup the top-level objects themselves 
                foreach (TreeNode curNode in m_topLevelNodes)
                    populateTopLevelNode(curNode);
                // Cleared so that createTopLevelTreeNode cannot be used outside this window.
                m_topLevelNodes = null;
            }
            else
                populateFromInfoStore(parentNode);
        }

        /// <summary>
        /// Expands the tree along the path to m_initObjId, switching each level to the page that
        /// holds the next id, and optionally selects the target.
        /// </summary>
        private void handleExpandToInfoObject(TreeView treeView)
        {
            if (m_initObjId < 0)
                return;

            IList objIds = getPreExpandedIds(m_initObjId);

            TreeNode curNode = getPreExpandedRootNode(treeView, objIds);

            if (curNode == null)
            {
                return;
            }

            TreeNode node;
            // Expands every ancestor of the start node, stopping at the node whose depth is
            // negative.
            for (node = curNode.Parent; node.Depth >= 0; node = node.Parent)
            {
                node.Expanded = true;
            }

            // Handle init obj being root tree node differently
            if (m_bSelectInitObj && areNodeIdAndObjectIdEqual(curNode.ID, m_initObjId))
            {
                curNode.TreeView.SelectedNodeUniqueID = curNode.UniqueID;
                return;
            }

            while (objIds.Count > 0)
            {
                InternalNodeInfo nodeinfo = getParentNodeInfo(curNode);

                int id = (int)objIds[0];
                // getPageNum is zero-based while CurrentPage is one-based. With page size 20, an
                // object at position 45 gives pageNum 2 and page 3, and an id that is not found
                // gives -1, so page 1 is shown.
                int pageNum = getPageNum(curNode, id);
                int nPageIndex;
                if (pageNum >= 0)
                {
                    nPageIndex = pageNum + 1;
                }
                else
                {
                    nPageIndex = 1;
                }

                // store radio button values
                saveCurrentChildren(curNode);

                // either populate the children if is is the
                // first time on demand dynamic node or the page
                // actually changes
                bool bPopulated = false;
                if (curNode.PopulateOnDemand || nodeinfo.CurrentPage != nPageIndex)
                {
                    nodeinfo.CurrentPage = nPageIndex;

                    // A saved copy of the page is reused when present; otherwise the page is
                    // queried and then saved.
                    if (!loadCurrentChildren(curNode, true))
                    {
                        bPopulated = true;
                        curNode.ChildNodes.Clear();
                        populateFromInfoStore(curNode);
                        // initial save for on-demand children figured out in populateFromInfoStore
                        saveCurrentChildren(curNode);
                    }
                }

                curNode.Expanded = true;

                // the object node is not visible when it's not
                // in this page, bailing out (checking for -1 can
                // only happen on the initial infoobj it seems)

                if (pageNum < 0)
                {
                    return;
                }
                else
                {
                    objIds.RemoveAt(0);
                    // Children are looked up by the object id as text, matching the ids that
                    // createTreeNode gives to query results.
                    TreeNode childNode = curNode.ChildNodes[id.ToString()];
                    if (m_bSelectInitObj && id == m_initObjId)
                    {
                        // The subtree is marked stale and the page rebuilt before looking again
                        // only if the target is missing, the page came from saved state rather
                        // than a query, and a refresh was requested.
                        if (childNode == null && m_bRefreshOnDemandWhenSelecting && !bPopulated)
                        {
                            // mark subtree stale
                            bPopulated = true;
                            markSubTreeStale(curNode);

                            // try to load current page
                            if (!loadCurrentChildren(curNode, true))
                            {
                                populateNodeChildren(curNode);
                                saveCurrentChildren(curNode);
                            }

                            childNode = curNode.ChildNodes[id.ToString()];
                        }
                        if (childNode == null)
                        {
                            // If the target still cannot be found, the selection is cleared.
                            curNode.TreeView.SelectedNodeUniqueID = null;
                        }
                        else
                        {
                            childNode.TreeView.SelectedNodeUniqueID = childNode.UniqueID;
                        }
                    }
                    curNode = childNode;
                }
            }
        }

        /// <summary>
        /// Returns the ids from the top of the path down to initObjId itself. It walks up through
        /// parents with one query each, until an object has SI_PATH, a query does not return
        /// exactly one object, or the parent id is negative.
        /// </summary>
        private IList getPreExpandedIds(int initObjId)
        {
            if (initObjId < 0)
            {
                return null;
            }

            int objId = initObjId;
            ArrayList list = new ArrayList(4);
            Property prop = null;

            while (objId >= 0)
            {
                InfoObjects objs = InfoStore.Query("select SI_ID, SI_PARENTID, SI_PATH from CI_INFOOBJECTS where SI_ID=" + objId);
                if (objs.Count != 1)
                {
                    break;
                }
                list.Add(objId); // reverse order
                InfoObject obj = objs[1];

                // A missing SI_PATH property surfaces as a COMException and is treated as no path.
                try
                {
                    prop = obj.Properties["SI_PATH"];
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    prop = null;
                }

                // The object that carries SI_PATH is already in the list, so the walk stops here.
                if (prop != null)
                {
                    break;
                }
                objId = obj.ParentID;
            }

            ArrayList objIds;
            if (prop != null)
            {
                int numFolders = (int)prop.Properties["SI_NUM_FOLDERS"].Value;
                objIds = new ArrayList(numFolders + list.Count);
                string SI_FOLDER_ID_X = "SI_FOLDER_ID";
                // Folder ids are added from SI_FOLDER_ID with the highest number down to 1,
                // followed by the walked ids in reverse. Example: start 50 with parent 40 holding
                // two folders gives list [50, 40] and result [folder 2, folder 1, 40, 50].
                for (int i = numFolders; i > 0; i--)
                {
                    objIds.Add((int)prop.Properties[SI_FOLDER_ID_X + i].Value);
                }
            }
            else
            {
                objIds = new ArrayList(list.Count);
            }

            for (int i = list.Count - 1; i >= 0; i--)
            {
                objIds.Add(list[i]);
            }

            return objIds;
        }

        /// <summary>
        /// Runs the node's child query unpaged and selecting only SI_ID, then counts positions in
        /// its order. It returns the zero-based page that holds objId, 0 when paging is off, or -1
        /// when the id is not a child.
        /// </summary>
        private int getPageNum(TreeNode parentNode, int objId)
        {
            InternalNodeInfo info = getParentNodeInfo(parentNode);
            int pageSize = info.PageSize;
            if (pageSize == 0)
                return 0;

            InfoObjects objs = InfoStore.Query(getFinalQueryString("SI_ID", parentNode));

            int index = 0;

            foreach (InfoObject infoObject in objs)
            {
                if (infoObject.ID == objId)
                {
                    return index / pageSize;
                }
                index++;
            }
            return -1;
        }


        /// <summary>
        /// Example: fields "SI_ID", from "CI_INFOOBJECTS", where "SI_PARENTID=5" and order
        /// "SI_NAME" give "select SI_ID from CI_INFOOBJECTS where SI_PARENTID=5 order by SI_NAME";
        /// null fields become "*".
        /// </summary>
        private string getFinalQueryString(string selectedFields, TreeNode parentNode)
        {
            string where = getQueryWhere(parentNode);
            string orderBy = getQueryOrderBy();

            string queryString = "select ";
            if (selectedFields == null)
                queryString += "* ";
            else
                queryString += selectedFields + " ";
            queryString += "from " + getQueryFrom() + " ";
            if (where.Length > 0)
                queryString += "where " + where + " ";
            if (orderBy.Length > 0)
                queryString += "order by " + orderBy;

            return queryString;
        }

        /// <summary>
        /// Uses the same parts as getFinalQueryString but passes them to EnterpriseQuery
        /// separately, turning empty where and order strings into null.
        /// </summary>
        private EnterpriseQuery getFinalQuery(string selectedFields, TreeNode parentNode)
        {
            // selectedFields could be null i.e. select *
            string fields;
            if (selectedFields == null)
                fields = "*";
            else
                fields = selectedFields;

            string where = getQueryWhere(parentNode);
            if (where.Length == 0)
                where = null;

            string orderBy = getQueryOrderBy();
            if (orderBy.Length == 0)
                orderBy = null;

            return new EnterpriseQuery(getQueryFrom(),
                                       fields,
                                       -1,
                                       false,
                                       where,
                                       orderBy);

        }
        #endregion

        #region Event handlers
        private void treeView_TreeNodePopulate(object sender, TreeNodeEventArgs e)
        {
            populate(e);
        }

        private void treeView_TreeNodeRepopulate(object sender, TreeNodeRepopulateEventArgs e)
        {
            repopulate(e);
        }

        private void treeView_TreeViewResetHook(object sender, TreeViewResetHookArgs e)
        {
            // The expansion runs only when the tree allows a reset, but the request is dropped
            // either way.
            if (e.CanReset)
            {
                handleExpandToInfoObject(e.TreeView);
            }
            m_initObjId = -1; // reset
        }
        #endregion
    }
}
