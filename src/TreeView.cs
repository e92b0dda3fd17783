namespace CrystalDecisions.Enterprise.WebControls
{
	using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Collections;



	/// <summary>
	/// The event which is tiggered when a tree node is expanded, collapsed, selected or populated on demand
	/// </summary>
	public delegate void TreeNodeEventHandler(object sender, TreeNodeEventArgs e) ;

	/// <summary>
	/// The event which is tiggered when a tree node's children are to be repopulated
	/// </summary>
	public delegate void TreeNodeRepopulateEventHandler(object sender, TreeNodeRepopulateEventArgs e) ;


	/// <summary>
	/// The event which is triggered just before the trees resets its nodes.
	/// </summary> 
	public delegate void TreeViewResetHookHandler(object sender, TreeViewResetHookArgs e);



	[
		DefaultProperty("LineImagesFolderUrl"),
		Designer( typeof(TreeViewDesigner) ),
		DefaultEvent("SelectedNodeChanged")
	]

	/// <summary>
	/// A tree control.
	/// </summary>
	public class TreeView : PostAndCallBackWebControl
	{
		private TreeNode selectedNode = null;
		private string selectedNodeUniqueID = null;
		private string lineImagesFolderUrl = "";
		
		// default css for each node
		private string defaultCss = "";

		// css for the selected node
		private string selectedCss = "";

		// width in pixels of the node indenting
		private int nodeIndent = 20;

		private TreeRootNode rootNode = null;

		TreeNode callBackNode = null;
		ArrayList populatedNodes = new ArrayList();
		ArrayList stateChangedNodes = new ArrayList();

		/// <summary>
		/// Default constructor
		/// </summary>
		public TreeView() : base()
		{
			rootNode = new TreeRootNode(this);
		}


		/// <summary>
		/// Raised when a node has been selected
		/// </summary>
		[
			Category("Behavior"),
			Description("Raised when a node has been selected")
		]
		public event EventHandler SelectedNodeChanged;

		/// <summary>
		/// Raises the SelectedNodeChanged event
		/// </summary>
		public void OnSelectedNodeChanged(EventArgs e)
		{
			if (null != SelectedNodeChanged)
				SelectedNodeChanged(this, e);
		}

		/// <summary>
		/// Raised when a node has been collapsed
		/// </summary>
		[
			Category("Behavior"),
			Description("Raised when a node has been collapsed")
		]
		public event TreeNodeEventHandler TreeNodeCollapsed;

		/// <summary>
		/// Raises the TreeNodeCollapsed event
		/// </summary>
		public void OnTreeNodeCollapsed(TreeNodeEventArgs e)
		{
			if (null != TreeNodeCollapsed)
				TreeNodeCollapsed(this, e);
		}

		/// <summary>
		/// Raised when a node has been expanded
		/// </summary>
		[
			Category("Behavior"),
			Description("Raised when a node has been expanded")
		]
		public event TreeNodeEventHandler TreeNodeExpanded;

		/// <summary>
		/// Raises the TreeNodeExpanded event
		/// </summary>
		public void OnTreeNodeExpanded(TreeNodeEventArgs e)
		{
			if (null != TreeNodeExpanded)
				TreeNodeExpanded(this, e);
		}

		/// <summary>
		/// Raised when a node has been asked to populate its children
		/// </summary>
		[
			Category("Behavior"),
			Description("Raised when a node has been asked to populate its children.\n" +
			"This event should only add nodes to the given node.")
		]
		public event TreeNodeEventHandler TreeNodePopulate;

		/// <summary>
		/// Raises the TreeNodePopulate event
		/// </summary>
		public void OnTreeNodePopulate(TreeNodeEventArgs e)
		{
			if (null != TreeNodePopulate)
				TreeNodePopulate(this, e);
		}

		/// <summary>
		/// Raised when a node has been asked to repopulate its children
		/// </summary>
		[
			Category("Behavior"),
			Description("Raised when a node has been asked to repopulate its children.\n" +
			"This event should only add or remove nodes from the given node, or modify the trigger node.")
		]
		public event TreeNodeRepopulateEventHandler TreeNodeRepopulate;

		/// <summary>
		/// Raises the TreeNodeRepopulate event
		/// </summary>
		public void OnTreeNodeRepopulate(TreeNodeRepopulateEventArgs e)
		{
			if (null != TreeNodeRepopulate)
				TreeNodeRepopulate(this, e);
		}

		/// <summary>
		/// Raised just before the tree resets its nodes
		/// </summary>
		[
			EditorBrowsable(EditorBrowsableState.Never)
		]
		public event TreeViewResetHookHandler TreeViewResetHook;

		/// <summary>
		/// Raises the TreeViewResetHook event
		/// </summary>
		public void InvokeTreeViewResetHook(TreeViewResetHookArgs e)
		{
			if (null != TreeViewResetHook)
				TreeViewResetHook(this, e);
		}


		/// <summary>
		/// The currently selected node
		/// </summary>
		[
			Browsable( false )
		]
		public TreeNode SelectedNode
		{
			get{ return selectedNode; }
		}
        /// <summary>
        /// Selected node unique id.
        /// </summary>
		[
			Browsable( false )
		]
		public string SelectedNodeUniqueID
		{
			get{ return selectedNodeUniqueID; }
			set
			{
				selectedNodeUniqueID = value;
				// A uid that does not resolve is kept as given, while SelectedNode becomes null.
				selectedNode = getNodeFromUniqueID( selectedNodeUniqueID );
			}
		}
        /// <summary>
        /// Root node
        /// </summary>
		[
			Browsable( false )
		]
		public TreeRootNode RootNode
		{
			get{ return rootNode; }
		}
        /// <summary>
        /// Tree-node collection of root node.
        /// </summary>
		[
			Browsable( false )
		]
		public TreeNodeCollection Nodes
		{
			get{ return rootNode.ChildNodes; }
		}


		/// <summary>
		/// Folder that contains all the tree control line images
		/// </summary>
		[
			Bindable(true),
			Category("Appearance"),
			Description("The folder in which all tree line images (e.g. \"tplus.gif\") are stored ")
		]
		public string LineImagesFolderUrl
		{
			get{ return lineImagesFolderUrl; }
			set{ lineImagesFolderUrl = value; }
		}


		/// <summary>
		/// cell width for nodes without line images
		/// </summary>
		[
			Bindable(true),
			Category("Appearance"),
			Description(
					  "The width of the cells without line images to the left of a node " + 
					  "(e.g.  The children of a node with no siblings below it would require an empty cell)\n" + 
					  "This should be set to the same width as the images in the line images folder."
					   )
		]
		public int NodeIndent
		{
			get{ return nodeIndent; }
			set{ nodeIndent = value; }
		}


		/// <summary>
		/// Default Css Class to use for tree node text
		/// </summary>
		[
		    Bindable(true),
			LocalizedCategory("IDS_CATEGORY_STYLES"),
			Description("The default CSS class for the anchor tag surrounding a node image and node text as well as the image node itself.")

		]
		public string DefaultCssClass
		{
			get{ return defaultCss; }
			set{ defaultCss = value; }
		}

		
		/// <summary>
		/// CssClass to use when a tree node is selected
		/// </summary>
		[
			Bindable(true),
			LocalizedCategory("IDS_CATEGORY_STYLES"),
			Description("The CSS class for the anchor tag surrounding a node image and node text" + 
			" as well as the image node itself when the node is in the selected state.")
		]
		public string SelectedCssClass
		{
			get{ return selectedCss; }
			set{ selectedCss = value; }
		}


		/// <summary>
		/// This is overriden in order to hide the enable property in the property browser.
		/// This property is not used by this control.
		/// </summary>
		[
			Bindable(false),
			Browsable(false),
			DefaultValue(true),
			DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
			EditorBrowsable(EditorBrowsableState.Never)
		]
		public override bool Enabled
		{
			// Setting Enabled throws NotSupportedException, so markup or code that assigns it
			// fails.
			get
			{
				return true;
			}
			set
			{
				throw new System.NotSupportedException("Cannot set Enabled");
			}
		}

		// UniqueID is overriden because xml does not like ':' being used.
		public override string UniqueID
		{
			get
			{
				// UniqueID also prefixes client variable names such as "<uid>_Data", where ':'
				// would not form a valid JavaScript identifier.
				string uid = base.UniqueID;
				return uid.Replace(":","_");
			}
		}


		// determine which behaviours can be handled on the client side.
		internal bool ClientToggle
		{
			// Expand, collapse and select are handled in the browser only while no server handler
			// is attached, since a server event needs a postback. Client populate also needs
			// callback support, and its script calls toggleNode.
			get{ return ( null == TreeNodeCollapsed && null == TreeNodeExpanded ); }
		}
		internal bool ClientSelect
		{
			get{ return ( null == SelectedNodeChanged ); }
		}
		internal bool ClientPopulate
		{
			get{ return ( ClientToggle && SupportsCallBack); }
		}
		internal bool ClientRepopulate
		{
			get{ return ( SupportsCallBack); }
		}


		/*
		* gets the client side utility script functions required for the tree.
		*/
		string UtilityScript
		{
			get
			{
				return 
					"<script language=\"javascript\">" +
					"function hasAttribute(element, attribute)" +
					"{" +
					"  if (element.hasAttribute)" +
					"    return element.hasAttribute(attribute);" +
					"  else" +
					"    return (null != element.getAttribute(attribute));" +
					"}" +

					"function indexOf(arr, obj)" +
					"{" +
					"  for (var i = 0; i < arr.length; i++)" +
					"  {" +
					"    if (arr[i] == obj)" +
					"      return i;" +
					"  }" +
					"  return -1;" +
					"}" +

					"function endsWith(str, substr)" +
					"{" +
					"  var iOffset = str.lastIndexOf(substr);" +
					"  return (-1 != iOffset) && (iOffset == str.length - substr.length);" +
					"}" +

					"function rewritePageContent(content)" +
					"{" +
					"  document.open();" +
					"  document.write(content);" +
					"  document.close();" +
					"}" +
					"</script>";
			}
		}



		/*
		* gets the client side node utility script functions required for the tree.
		*/
		string NodeUtilityScript
		{
			get
			{
				// data.images holds 'i.gif' at index 0, then groups of three: dash (1-3), r (4-6),
				// l (7-9) and t (10-12). Within each group, offset 0 is the plain image, 1 the
				// minus and 2 the plus. State 'c' (now expanded) picks minus with the collapse
				// text; 'e' picks plus with the expand text. Example: 'tplus.gif' (12) with 'c'
				// becomes 'tminus.gif' (11). 'i.gif' is never matched, so it is left unchanged.
				// getParentUid cuts 9 characters, the length of '_children'.
				return 
					"<script language=\"javascript\">" +
					"function getLineImage(name)" +
					"{" +
					"  return document.getElementById(name + '_lineImg');" +
					"}" +

					"function isExpanded(name)" +
					"{" +
					"  return document.getElementById(name + '_children').style.display != 'none';" +
					"}" +

					"function updateLineImage(data, img, state)" +
					"{" +
					"  var imgSrc = img.src;" +
					"  var imgType = null;" +
					
					//each state has three images
					"  for (var i = 1; i <= 12; i++)" +
					"  {" +
					"    if (endsWith(imgSrc, data.images[i]))" +
					"    {" +

					"      if (i >= 10)" +
					"        imgType = 't';" +
					"      else if (i >= 7)" +
					"        imgType = 'l';" +
					"      else if (i >= 4)" +
					"        imgType = 'r';" +
					"      else" +
					"        imgType = 'dash';" +

					"      break;" +
					"    }" +
					"  }" +

					"  if (null == imgType)" +     // image is not a known tree image.
					"    return;" +        // do nothing.

					"  var imgArrOffset;" +
					"  if (state == 'n')" +     // node has no children.
					"    imgArrOffset = 0;" +
					"  else if (state == 'c')" + // node has expanded children.
					"    imgArrOffset = 1;" +
					"  else if (state == 'e')" + // node has collapsed children.
					"    imgArrOffset = 2;" +

					"  var imgInd = 1;" +
					"  if (imgType == 'l') " +   // "left node" type images
					"    imgInd = 7;" +
					"  else if (imgType == 't')" + // "top node" type images
					"    imgInd = 10;" +
					"  else if (imgType == 'r')" + // "right node" type images
					"    imgInd = 4;" +

					"  img.src = data.imagePrefix + data.images[imgInd + imgArrOffset];" +
					"  img.alt = data.imageAlts[imgInd + imgArrOffset];" +
					"}" +

					
					"function getRootNodeUid(treeUid)" +
					"{" +
					"  return treeUid + 'RootNode';" +
					"}" +


					"function getParentUid(treeUid, uid)" +
					"{" +
					"  if (!treeUid || !uid) return null;" +

					"  var rootChildrenSpan = document.getElementById(getRootNodeUid(treeUid) + '_children');" +
					"  var curChildrenSpan = document.getElementById(uid + '_children');" +

					//keep searching for a _children that is not 'rootChildren' but is a parent to
					// this node.
					"  var parentElement = curChildrenSpan.parentNode;" +
					"  while (parentElement && (parentElement != rootChildrenSpan))" +
					"  {" +
					"    var curTagName = String(parentElement.tagName).toLowerCase();" +
					"    if ('span' == curTagName)" +
					"    {" +
					"      if ((parentElement.id != uid) && endsWith(parentElement.id, '_children'))" +
					"      {" +
					"        var result = parentElement.id.substring(0, parentElement.id.length - 9);" +
					"        if (document.getElementById(result + '_Node'))" +
					"          return result;" +
					"      }" +
					"    }" +
                    "    parentElement = parentElement.parentNode;" +
					"  }" +
					"  return null;" +
					"}" +


					"function refreshNode(data, uid)" +
					"{" +
					"  if (null == uid)" +
					"    return;" +

					((ClientRepopulate)?
					  "  repopulateNode(" + 
					  "    document.getElementById(uid + '_children')," + 
					  "    data," + 
					  "    document.getElementById(uid)," + 
					  "    uid," + 
					  "    null" + 
					  "  );":
					  GetPostBackClientCall("data.name", "'r_' + uid + ',null'")
					) +
					"}" +
					"</script>";

			}
		}


		/*
		* gets the client side event triggering script functions required for the tree.
		*/
		string ClientEventScript
		{
			get
			{

				return 
					"<script language=\"javascript\">" +
					"function fireOnDeselect(node)" +
					"{" +
					"  if (!self.TreeViewOnDeselect)" +
					"    return;" +

					"  var userValue = null;" +
					"  if (hasAttribute(node, 'treeNodeValue'))" +
					"    userValue = node.getAttribute('treeNodeValue');" +

					"  TreeViewOnDeselect(userValue)" +
					"}" +

					"function fireOnSelect(node)" +
					"{" +
					"  if (!self.TreeViewOnSelect)" +
					"    return;" +

					"  var userValue = null;" +
					"  if (hasAttribute(node, 'treeNodeValue'))" +
					"    userValue = node.getAttribute('treeNodeValue');" +

					"  TreeViewOnSelect(userValue)" +
					"}" +



					"function fireOnUncheck(node)" +
					"{" +
					"  if (!self.TreeViewOnUncheck)" +
					"    return;" +

					"  var userValue = null;" +
					"  if (hasAttribute(node, 'treeNodeValue'))" +
					"    userValue = node.getAttribute('treeNodeValue');" +

					"  TreeViewOnUncheck(userValue)" +
					"}" +

					"function fireOnCheck(node)" +
					"{" +
					"  if (!self.TreeViewOnCheck)" +
					"    return;" +

					"  var userValue = null;" +
					"  if (hasAttribute(node, 'treeNodeValue'))" +
					"    userValue = node.getAttribute('treeNodeValue');" +

					"  TreeViewOnCheck(userValue)" +
					"}" +


					"function fireOnCollapse(node)" +
					"{" +
					"  if (!self.TreeViewOnCollapse)" +
					"    return;" +

					"  var userValue = null;" +
					"  if (hasAttribute(node, 'treeNodeValue'))" +
					"    userValue = node.getAttribute('treeNodeValue');" +

					"  TreeViewOnCollapse(userValue)" +
					"}" +

					"function fireOnExpand(node)" +
					"{" +
					"  if (!self.TreeViewOnExpand)" +
					"    return;" +

					"  var userValue = null;" +
					"  if (hasAttribute(node, 'treeNodeValue'))" +
					"    userValue = node.getAttribute('treeNodeValue');" +

					"  TreeViewOnExpand(userValue)" +
					"}" +

					"</script>";
			}
		}



		/*
		* gets the client side functions required for tree's updateable from script.
		*/
		string ClientUsableScript
		{
			get
			{

				// Without client select, choosing the parent posts back 's_' + uid, and
				// refreshNode posts 'r_' + uid + ',null'; both are parsed by RaisePostBackEvent.
				return 
					"<script language=\"javascript\">" +
					"function refreshSelectedTreeNode(treeUid)" +
					"{" +
					"  var data = eval(treeUid + '_Data');" +

					"  if (null == data.selectedNode)" +
					"    return;" +

					"  var selectedNodeId = data.selectedNodeInput.value;" +

					"  refreshNode(data, selectedNodeId);" +
					"}" +

					"function selectSelectedTreeNodeParent(treeUid)" +
					"{" +
					"  var data = eval(treeUid + '_Data');" +

					"  if (null == data.selectedNode)" +
					"    return;" +

					"  var parentUid = getParentUid(treeUid, data.selectedNodeInput.value);" +

					"  if (parentUid)" +
					"  {" +
					"    var parentNode = document.getElementById(parentUid + '_Node');" +
					"    if (!hasAttribute(parentNode, 'selectable'))" +
					"      parentUid = null;" +
					"  }" +

					"  if (parentUid)" +
					"  {" +
					 ((ClientSelect)?
					   "  selectNode(data, parentUid);":
					   GetPostBackClientCall("data.name", "'s_' + parentUid")
					 )+
					"  }" +
					"  else" +
					"  {" +
					"    selectNode(data, null);" +
					"  }" +
					"}" +


					"function refreshTree(treeUid)" +
					"{" +
					"  var data = eval(treeUid + '_Data');" +
					"  var rootNodeId = getRootNodeUid(treeUid);" +

					"  refreshNode(data, rootNodeId);" +
					"}" +

					"function refreshSelectedTreeNodeParent(treeUid)" +
					"{" +
					"  var data = eval(treeUid + '_Data');" +

					"  if (null == data.selectedNode)" +
					"    return;" +

					"  var parentUid = getParentUid(treeUid, data.selectedNodeInput.value);" +

					"  if (null == parentUid)" +
					"    return;" +

					"  refreshNode(data, parentUid);" +
					"}" +

					"function expandSelectedNode(treeUid)" +
					"{" +
					"  var data = eval(treeUid + '_Data');" +

					"  if (null == data.selectedNode)" +
					"    return;" +

					"  var selId = data.selectedNodeInput.value;" +

					"  var node = document.getElementById(selId);" +
					"  if (0 == node.href.indexOf('javascript:populateNode'))" +
					"    populateNode(" +
					"      document.getElementById(selId + '_children')," +
					"      data," +
					"      document.getElementById(selId)," +
					"      selId" +
					"    );" +
					"  else {" +
					"    if (!isExpanded(selId)) toggleNode(" +
					"      document.getElementById(selId + '_children')," +
					"      data," +
					"      document.getElementById(selId)," +
					"      selId" +
					"    );" +
					"    refreshNode(data, selId);" +
					"  }" +
					"}" +

					"</script>";
			}
		}




		/*
		* gets the client side node expand state functions required for the tree.
		*/
		string UpdateExpandStateScript
		{
			get
			{

				// Each logged name adds exactly one character to expandState, so a name's index in
				// the log is also the index of its character. A repeated change overwrites that
				// character instead of appending. The server reads both fields in
				// ApplyRequestParameters.
				return 
					"<script language=\"javascript\">" +
					"function updateExpandState(data, name, expandChar)" +
					"{" +

					"  var populateList = data.populateLog.value.split(',');" +  // an array of node names
					"  var iNode = indexOf(populateList, name);" +                   // find the index of name.
					"  if (-1 == iNode)" +     // name is not in log.
					"  {" +
					"    data.expandState.value += expandChar;" +  // add expandchar to expand state string.
					"    data.populateLog.value += name + ',';" +  // add name to log.
					"  }" +
					"  else" +       // name is in log.
					"  {" +
					"    data.expandState.value = " +
					"data.expandState.value.substring(0, iNode) + " +
					"expandChar + " +
					"data.expandState.value.substring(iNode + 1);" +
					"  }" +

					"}" +

					"function enableNodeExpand(name)" +
					"{" +
					"  var targetLink = document.getElementById(name);" +
					"  if (null == targetLink)" +
					"    return;" +
					"  var targetSpareSpan = document.getElementById(name + '_spare');" +
					"  var targetHiddenSpan = document.getElementById(name + '_hidden');" +

					"  while (targetSpareSpan.hasChildNodes())" +
					"    targetLink.appendChild(targetSpareSpan.firstChild);"+

					"  var parentNode = targetHiddenSpan.parentNode;" +
					"  parentNode.insertBefore(targetLink, targetHiddenSpan);" +
					"  parentNode.insertBefore(targetHiddenSpan, targetLink);" +
					"}" +

					"function disableNodeExpand(name)" +
					"{" +
					"  var targetLink = document.getElementById(name);" +
					"  var targetSpareSpan = document.getElementById(name + '_spare');" +
					"  var targetHiddenSpan = document.getElementById(name + '_hidden');" +

					"  if (null != targetLink)" +
					"  {" +
					"    while (targetLink.hasChildNodes())" +
					"      targetSpareSpan.appendChild(targetLink.firstChild);" +

					"    targetHiddenSpan.appendChild(targetLink);" +
					"  }" +
					"}" +
					"</script>";
			}
		}




		/*
		* gets the client side node check state functions required for the tree.
		*/
		string CheckNodeScript
		{
			get
			{

				return 
					"<script language=\"javascript\">" +
					"function onCheckboxClick(node, data, name, ctrl)" +
					"{" +
					"  if (ctrl.checked)" +
					"  {" +
					"    updateCheckState(data, name, 'c');" +
					"    fireOnCheck(node);" +
					"  }" +
					"  else" +
					"  {" +
					"    updateCheckState(data, name, 'u');" +
					"    fireOnUncheck(node);" +
					"  }" +
					"}" +

					"function updateCheckState(data, name, checkChar)" +
					"{" +
					"  var checkList = data.checkLog.value.split(',');" +  // an array of node names
					"  var iNode = indexOf(checkList, name);" +                   // find the index of name.
					"  if (-1 == iNode)" +     // name is not in log.
					"  {" +
					"    data.checkState.value += checkChar;" +  // add checkchar to check state string.
					"    data.checkLog.value += name + ',';" +  // add name to log.
					"  }" +
					"  else" +       // name is in log.
					"  {" +
					"    data.checkState.value = " +
					"data.checkState.value.substring(0, iNode) + " +
					"checkChar + " +
					"data.checkState.value.substring(iNode + 1);" +
					"  }" +

					"}" +
					"</script>";

			}
		}



		/*
		* gets the client side node toggle functions required for the tree.
		*/
		string ToggleScript
		{
			get
			{
				// 'c' is recorded when the node becomes expanded and 'e' when it collapses. The
				// same character drives the line image and the expand log.
				return "<script language=\"javascript\">" +
					"function toggleNode(children, data, link, name)" +
					"{" +
					"  var node = document.getElementById(name + '_Node');" +
					"  var expandChar;" +
					"  if (isExpanded(name)){" +
					"    expandChar = 'e';" +
					"    children.style.display = 'none';" +
					"    if (node)" +
					"      fireOnCollapse(node);" +
					"  }else{" +
					"    expandChar = 'c';" +
					"    children.style.display = 'block';" +
					"    if (node)" +
					"      fireOnExpand(node);" +
					"  }" +
					"  updateLineImage(data, getLineImage(name), expandChar);" +
					"  updateExpandState(data, name, expandChar);" +
					"}</script>";
			}
		}




		/*
		* gets the client side select node functions required for the tree.
		*/
		string SelectNodeScript
		{
			get
			{
				// A null or unknown name only clears the selection. A node element's first child
				// is either its image, with the text element second, or the text element itself.
				return 
					"<script language=\"javascript\">" +
					"function selectNode(data, name)" +
					"{" +
					"  if (data.selectedNode != null)" +
					"  {" +
					"    var firstChild = data.selectedNode.childNodes[0];" +
					"    if ('img' == firstChild.nodeName.toLowerCase())" +
					"    {" +
					"      if (hasAttribute(firstChild, 'orgImageUrl'))" +
					"        firstChild.src = firstChild.getAttribute('orgImageUrl');" +
					"      data.selectedNode.childNodes[1].className = data.defaultClass;" +
					"    }" +
					"    else" +
					"    {" +
					"      firstChild.className = data.defaultClass;" +
					"    }" +

					"    fireOnDeselect(data.selectedNode);" +
					"  }" +

					"  data.selectedNode = null;" +
					"  data.selectedNodeInput.value = '';" +

					"  if (!name)" +
					"    return;" +

					"  var node = document.getElementById(name + '_Node');" +
					"  if (!node)" +
					"    return;" +

					"  data.selectedNode = node;" +
					"  var firstChild = data.selectedNode.childNodes[0];" +
					"  if ('img' == firstChild.nodeName.toLowerCase())" +
					"  {" +
					"    if (hasAttribute(firstChild, 'selectedImageUrl'))" +
					"      firstChild.src = firstChild.getAttribute('selectedImageUrl');" +
					"    data.selectedNode.childNodes[1].className = data.selectedClass;" +
					"  }" +
					"  else" +
					"  {" +
					"    firstChild.className = data.selectedClass;" +
					"  }" +
					"  data.selectedNodeInput.value = name;" +
					"  fireOnSelect(data.selectedNode);" +
					"}</script>";
			}
		}


		/*
		 * changes for the localization
		 * This can be removed once windows supports taking into account
		 * of embedded escape sequences. 
		 */
		static String encodeJS(String str)
		{
			//this will add escape char '\' for \' and \" sequences
			if (str == null)
			{
				return null;
			}
			int i, j;
			char temp;
			String modString = new String(str.ToCharArray());
			j = modString.Length - 1;
			for(i=0; i<=j; i++)
			{
				temp = modString[i];
				// Quotes are always escaped, and so is a backslash at the end or one not followed
				// by 'n' or 'r'. So "\n" and "\r" sequences in the text survive as JavaScript
				// escapes, while "a\b" becomes "a\\b". Real newline and carriage-return characters
				// become a space, since a raw line break would end the JavaScript string literal.
				if( ('\'' == temp) || 
					('\"' == temp) || 
					('\\' == temp && i == j) ||
					('\\' == temp && i< j && 'n' != modString[i+1] && 'r' != modString[i+1])
				  ) 
				{
					// Insert a backslash before the character. j grows by one for the longer
					// string, and i skips the escaped character so it is not examined again.
					// Example: "it's" becomes "it\'s".
					modString = modString.Substring(0, i) + "\\" + temp + modString.Substring(i+1, j-i);
					j=j+1;
					i=i+1;
				}
				else if ( '\n' == temp || '\r' == temp)
				{
					//replace newline with a space
					modString = modString.Substring(0, i) + " " + modString.Substring(i+1, j-i);
				}
			}

			return modString.ToString();

		}

		/*
		* gets the startup script which initializes anything the tree needs to know up front.
		*/
		string StartupScript
		{
			get
			{

				// The order of images must match the index ranges in updateLineImage, and
				// imageAlts must keep the same positions. '<' in the selected uid becomes \x3C so
				// the uid cannot close the script element. The hidden field names must match those
				// registered in OnPreRender.
				return 
					"<script language=\"javascript\">" +
					"var " + UniqueID + "_Data = new Object();" +

					UniqueID + "_Data.images = new Array(" +
					"'i.gif', 'dash.gif', 'dashminus.gif', 'dashplus.gif'," +
					"'r.gif', 'rminus.gif', 'rplus.gif', " +
					"'l.gif', 'lminus.gif', 'lplus.gif'," +
					"'t.gif', 'tminus.gif', 'tplus.gif');" +
					"var resStrExpand = '" +encodeJS(CrystalDecisions.Enterprise.ResourceManager.GetString("IDS_EXPAND")) + "';" +
					"var resStrCollapse = '" +encodeJS(CrystalDecisions.Enterprise.ResourceManager.GetString("IDS_COLLAPSE")) + "';" +
					UniqueID + "_Data.imageAlts =" +
					" new Array('', '', resStrCollapse, resStrExpand," +
					"'', resStrCollapse, resStrExpand, " +
					"'', resStrCollapse, resStrExpand," +
					"'', resStrCollapse, resStrExpand);" +

					UniqueID + "_Data.selectedNode = " + ((null == SelectedNode) ? ("null;") :
					                                         ("document.getElementById('" + encodeJS(SelectedNodeUniqueID).Replace("<", "\\x3C") + "_Node');") )+
					UniqueID + "_Data.selectedNodeInput = CrystalWebControl_theForm.elements['" + UniqueID + "_SelectedNode'];" +
					UniqueID + "_Data.selectedClass = '" + SelectedCssClass + "';" +
					UniqueID + "_Data.defaultClass = '" + DefaultCssClass + "';" +
					UniqueID + "_Data.imagePrefix = '" + LineImagesFolderUrl + "/';" +

					UniqueID + "_Data.name = '" + UniqueID + "';" +
					
					UniqueID + "_Data.expandState = CrystalWebControl_theForm.elements['" + UniqueID + "_ExpandState'];" +
					UniqueID + "_Data.populateLog = CrystalWebControl_theForm.elements['" + UniqueID + "_PopulateLog'];" +

					UniqueID + "_Data.checkState = CrystalWebControl_theForm.elements['" + UniqueID + "_CheckState'];" +
					UniqueID + "_Data.checkLog = CrystalWebControl_theForm.elements['" + UniqueID + "_CheckLog'];" +

					"</script>";
			}
		}


		/*
		* gets the client side node populate functions required for the tree.
		*/
		string PopulateNodeScript
		{
			get
			{

				// After an 's' or 'n' response, the link's href switches from populateNode to
				// toggleNode with the same argument list, so later clicks toggle in the browser
				// without another callback.
				return 
					"<script language=\"javascript\">" +
					"function populateNode(children, data, node, name)" +
					"{" +
					"  var response = " + GetCallBackClientCall("data.name", "'p,' + name") + ";" +
					"  callBackCleanUp(data);" + // No longer need the logs.

					"  if (response.charAt(0) == 's'){" +     // 's' == success response
					"    response = response.substring(response.indexOf(',') + 1);" +
					"    children.innerHTML = response;" +
					"    toggleNode(children, data, node, name);" +
					"    node.href = 'javascript:toggleNode' + node.href.substring(node.href.indexOf('('));" +
					"  }else if (response.charAt(0) == 'n'){" +   // 'n' == none response
					"    toggleNode(children, data, node, name);" +
					"    children.style.display = 'inline';" + // This line is needed to force a refresh
					"    updateLineImage(data, getLineImage(name), 'n');" +
					"    node.href = 'javascript:toggleNode' + node.href.substring(node.href.indexOf('('));" +
					"    disableNodeExpand(name);" +
					"  }else{" +                            // 'e' == error response.
					"    rewritePageContent(response);" +
					"  }" +
					"}" +
					"</script>";
			}
		}

		/*
		* gets the client side node repopulate functions required for the tree.
		*/
		string RepopulateNodeScript
		{
			get
			{

				// The selected element is looked up again by uid at the end, because replacing
				// innerHTML may have replaced the selected node's element.
				return 
					"<script language=\"javascript\">" +
					"function repopulateNode(children, data, node, name, srcName)" +
					"{" +
					"  var response = " + GetCallBackClientCall("data.name", "'r,' + name + ',' + srcName") + ";" +
					"  callBackCleanUp(data);" +   // No longer need the logs.

					"  var img = getLineImage(name);" +
					"  if (response.charAt(0) == 's'){" +     // 's' = success.
					"    response = response.substring(response.indexOf(',') + 1);" +
					"    children.innerHTML = response;" +
					"    if (node)" +
					"    {" +
					"      if (isExpanded(name))" +    // children being displayed already
					"        updateLineImage(data, img, 'c');" +
					"      else" +                     // children hidden
					"        updateLineImage(data, img, 'e');" +
					"      enableNodeExpand(name);" +
					"      if (0 == node.href.indexOf('javascript:populateNode'))" +
					"        node.href = 'javascript:toggleNode' + node.href.substring(node.href.indexOf('('));" +
					"    }" +
					"  }else if (response.charAt(0) == 'n'){" + // 'n' = none.
					"    children.innerHTML = '';" +
					"    if (isExpanded(name))" +
					"      children.style.display = 'inline';" + // This line is needed to force a refresh
					"    if (node)" +
					"    {" +
					"      updateLineImage(data, img, 'n');" +
					"      if (0 == node.href.indexOf('javascript:populateNode'))" +
					"        node.href = 'javascript:toggleNode' + node.href.substring(node.href.indexOf('('));" +
					"      disableNodeExpand(name);" +
					"    }" +
                    "  }else{" +     // 'e' = error
					"    rewritePageContent(response);" +
					"  }" +
					"  data.selectedNode = document.getElementById(data.selectedNodeInput.value + '_Node');" +
					"}" +
					"</script>";
			}
		}


		/*
		* gets the client side callback clean up functions required for the tree.
		*/
		string CallbackScript
		{
			get
			{
				return 
					"<script language=\"javascript\">" +
					
					"function callBackCleanUp(data)" +
					"{" +
					"  data.expandState.value = '';" +
					"  data.populateLog.value = '';" +
					"  data.checkState.value = '';" +
					"  data.checkLog.value = '';" +
					"}" +
					"</script>";
			}
		}



		protected override object SaveViewState()
		{
			// LoadViewState reads these back by position, in this order.
			object[] personalState = { LineImagesFolderUrl, NodeIndent, DefaultCssClass, SelectedCssClass};

			return new Triplet(
								  base.SaveViewState(),
								  personalState,
								  RootNode.SaveViewState(false)
							  );
		}

		/// <summary>
		/// Reads the Triplet built by SaveViewState. The personalState indexes must follow the
		/// array order there.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState((
								   (Triplet) savedState
							   ).First);

			RootNode.LoadViewState(((Triplet) savedState).Third);

			object[] personalState = (object[]) ((Triplet) savedState).Second;

			LineImagesFolderUrl = (string) personalState[0];
			NodeIndent = (int) personalState[1];
			DefaultCssClass = (string) personalState[2];
			SelectedCssClass = (string) personalState[3];
		}

		protected override object SaveCallBackViewState()
		{
			// Each entry is { uid, state }. Populated nodes come first and are saved with
			// SaveViewState(false); state-changed nodes follow with SaveViewState(true).
			// LoadCallBackViewState applies them in this same order.
			ArrayList list = new ArrayList(populatedNodes.Count + stateChangedNodes.Count);

			IEnumerator it = populatedNodes.GetEnumerator();
			while (it.MoveNext())
			{
				TreeNode node = (TreeNode) it.Current;
				list.Add(new object[] {node.UniqueID,node.SaveViewState(false)});
			}

			IEnumerator it2 = stateChangedNodes.GetEnumerator();
			while (it2.MoveNext())
			{
				TreeNode node = (TreeNode) it2.Current;
				list.Add(new object[] {node.UniqueID,node.SaveViewState(true)});
			}
			list.TrimToSize();
			return list;
		}

		protected override void LoadCallBackViewState(object savedState)
		{
			if (null == savedState) return;

			ArrayList list = (ArrayList) savedState;

			IEnumerator it = list.GetEnumerator();
			while (it.MoveNext())
			{
				object[] nodeAndState = (object[]) it.Current;
				string uid = (string)nodeAndState[0];
				// Entries whose uid no longer resolves are skipped. During a callback, every
				// loaded node is tracked as populated, so it is saved again in the next callback
				// state.
				TreeNode node = getNodeFromUniqueID(uid);
				if (null != node)
				{
					node.LoadViewState(nodeAndState[1]);
					AddToPopulatedNodesList(node);
				}
			}
		}

		protected override void RaisePostBackEvent(string arg)
		{
			//arg example: "p,0_0_0_0_0,1" or "t,0_0_0_0_0"

			if (arg.Length <= 2) 
				return;

			// The first character is the command and the second a separator. The uid runs from
			// index 2 to the next comma. After the increment, deliml indexes the third field,
			// which only the 'r' command reads.
			int deliml = arg.IndexOf(',',2);

			string uid;
			if (-1 == deliml)
			{
				uid = arg.Substring(2);
			}
			else
			{
				uid = arg.Substring(2, deliml-2);
				deliml++;
			}

			TreeNode node = getNodeFromUniqueID(uid);

			if (null == node) 
				return;

			if (arg[0] == 's')
			{
				SelectedNodeUniqueID = uid;
				OnSelectedNodeChanged(EventArgs.Empty);
				return;
			}

			if (arg[0] == 't')
			{
				node.Expanded = !node.Expanded;
				if (node.Expanded)
				{
					OnTreeNodeExpanded(new TreeNodeEventArgs(node, NodeEventType.None));
				}
				else
				{
					OnTreeNodeCollapsed(new TreeNodeEventArgs(node, NodeEventType.None));
				}
			}
			// Only one of these branches can run, since they all test the same first character.
			if (arg[0] == 'p')
			{
				node.PopulateOnDemand = false;
				OnTreeNodePopulate(new TreeNodeEventArgs(node,NodeEventType.None));
				node.Expanded = true;
				OnTreeNodeExpanded(new TreeNodeEventArgs(node, NodeEventType.None));
			}
			if (arg[0] == 'r')
			{
				node.PopulateOnDemand = false;
				// The third field names the node that triggered the repopulate; the text "null",
				// in any case, means none. refreshNode posts "'r_' + uid + ',null'", which works
				// because the character at index 1 is never checked.
				String src = arg.Substring(deliml);
				TreeNode srcNode = null;
				if( null == src || "null".Equals(src.ToLower()) )
				{
					srcNode = null;
				}
				else
				{
					srcNode = getNodeFromUniqueID(src);
				}

				OnTreeNodeRepopulate(new TreeNodeRepopulateEventArgs(
					node,
					srcNode
					));
			}

		}

		protected override void RaiseCallBackEvent(string arg)
		{
			//arg example: "p,0_0_0_0_0,1" or "r,0_0_0_0_0"

			if (arg.Length <= 2) {
				callBackNode = null;
				return;
			}

			int deliml = arg.IndexOf(',',2);

			string uid;
			if (-1 == deliml)
			{
				uid = arg.Substring(2);
			}
			else
			{
				uid = arg.Substring(2, deliml-2);
				deliml++;
			}

			callBackNode = getNodeFromUniqueID(uid);

			if (null != callBackNode) 
			{
				// Every callback that finds its node records the root, so the root's state goes
				// back with the callback view state.
				AddToStateChangedNodesList(RootNode); //rootnode needs to be updated

				if ('p' == arg[0])
				{
					callBackNode.PopulateOnDemand = false;
					OnTreeNodePopulate(new TreeNodeEventArgs(callBackNode,NodeEventType.None));
					callBackNode.Expanded = true;
					// Moving the node to the populated list also takes it out of the state-changed
					// list, so it is saved only once.
					AddToPopulatedNodesList(callBackNode);
				}
				else if ('r' == arg[0])
				{
					String src = arg.Substring(deliml);
					TreeNode srcNode = null;
					if( null == src || "null".Equals(src.ToLower()) )
					{
						srcNode = null;
					}
					else
					{
						srcNode = getNodeFromUniqueID(src);
					}

					callBackNode.PopulateOnDemand = false;

					OnTreeNodeRepopulate(new TreeNodeRepopulateEventArgs(
						callBackNode,
						srcNode
						));

					if (null != srcNode) //only the non-ondemand nodes will be here.
					{
						AddToStateChangedNodesList(srcNode);
					}

					// The repopulate handler may have removed or replaced nodes. Entries whose uid
					// no longer resolves to the same instance are dropped before their state is
					// saved.
					CleanUpPersistedNodesList();
					AddToPopulatedNodesList(callBackNode);
				}
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			SelectedNodeUniqueID = SelectedNodeUniqueID; // get the node in case a bad uid was set

			InvokeTreeViewResetHook(new TreeViewResetHookArgs(this, (false == IsCallBack)));
			
			SelectedNodeUniqueID = SelectedNodeUniqueID; // get the node in case child node in tree changed tree

			// An empty tree registers no scripts, hidden fields or startup data.
			if (Nodes.Count > 0)
			{
				Page.RegisterClientScriptBlock("TreeView_Utility", UtilityScript); // can not check if utility is required - might be added by post-prerender children
				Page.RegisterClientScriptBlock("TreeView_NodeUtilityScript", NodeUtilityScript); // can not check if utility is required - might be added by post-prerender children
				Page.RegisterClientScriptBlock("TreeView_ClientEvent", ClientEventScript);
				Page.RegisterClientScriptBlock("TreeView_CheckNode", CheckNodeScript);
				Page.RegisterClientScriptBlock("TreeView_ClientUsable", ClientUsableScript);
				Page.RegisterClientScriptBlock("TreeView_Select", SelectNodeScript);
				if (ClientToggle)
					Page.RegisterClientScriptBlock("TreeView_Toggle", ToggleScript);
				if (ClientPopulate)
					Page.RegisterClientScriptBlock("TreeView_Populate", PopulateNodeScript);
				if (ClientRepopulate)
					Page.RegisterClientScriptBlock("TreeView_Repopulate", RepopulateNodeScript);
				// Repopulate is included because repopulateNode uses enableNodeExpand and
				// disableNodeExpand from this block.
				if (ClientToggle || ClientPopulate || ClientRepopulate)
					Page.RegisterClientScriptBlock("TreeView_UpdateExpand", UpdateExpandStateScript);

				// CallbackScript defines callBackCleanUp, which populateNode and repopulateNode
				// call. Both of those are registered only with callback support.
				if (SupportsCallBack)
					Page.RegisterClientScriptBlock("TreeView_CallBack", CallbackScript);

				// The logs start empty on every render. The client appends to them, and
				// ApplyRequestParameters reads them on the next request.
				Page.RegisterHiddenField(UniqueID + "_PopulateLog", "");
				Page.RegisterHiddenField(UniqueID + "_ExpandState", "");
				Page.RegisterHiddenField(UniqueID + "_CheckLog", "");
				Page.RegisterHiddenField(UniqueID + "_CheckState", "");

				Page.RegisterHiddenField(UniqueID + "_SelectedNode", (SelectedNodeUniqueID == null) ? ("") : (SelectedNodeUniqueID));
				Page.RegisterStartupScript(UniqueID, StartupScript);	// set recently modified client side states
			}

			
		}
	
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// this assume that the session state does not stay between requests.
			// this assumption should be true unless we save session state.
			ApplyRequestParameters();

			if (!Page.IsPostBack)
			{
				// The root is populated only on the first request, after the request parameters
				// have been applied.
				OnTreeNodePopulate(new TreeNodeEventArgs(RootNode, NodeEventType.None));
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			base.RenderContents (writer);

			// the children span of the root is always visible
			writer.AddAttribute("style","display:block");

			// The client finds this span as the tree's uid plus "RootNode_children", through
			// getRootNodeUid. So the root's UniqueID has to take that form.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, RootNode.UniqueID+"_children");
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			Nodes.Render(writer);
			writer.RenderEndTag();
		}

		protected override void RenderCallBack(HtmlTextWriter writer)
		{			
			if (null != callBackNode)
			{
				// This is the response format shared with populateNode and repopulateNode. "n"
				// means no children. "s," is followed by the children's HTML, which the client
				// takes from after the first comma.
				if (0 == callBackNode.ChildNodes.Count)
				{
					writer.Write("n");
				}
				else
				{
					writer.Write("s,");
					callBackNode.ChildNodes.Render(writer);
				}
			}
			else
			{
				// The client treats any response not starting with 's' or 'n' as a whole page and
				// writes it over the document, so this text must not begin with either of those
				// letters.
				writer.Write("Node chosen for populate, non existant\nCould be a problem with rebuilding tree without a viewstate");
			}
		}


		private TreeNode getNodeFromUniqueID(string uniqueId)
		{
			if (null == uniqueId || 0 == uniqueId.Length)
				return null;

			if (uniqueId.Equals(RootNode.UniqueID))
				return RootNode;

			// Any exception during the walk, including one from a uid shorter than the root
			// prefix, yields null.
			try
			{
				// Strip the root UniqueID and the one separator after it, then walk down by the
				// remaining '_'-separated keys. Example: with root uid R, "R_0_2" resolves to
				// Nodes["0"].ChildNodes["2"].
				string [] uids = uniqueId.Substring(RootNode.UniqueID.Length + 1).Split("_".ToCharArray());
			
				TreeNode cur = Nodes[uids[0]];
				for (int i = 1; i < uids.Length; i++)
				{
					cur = cur.ChildNodes[uids[i]];
				}
				return cur;
			}
			catch (Exception)
			{
				//protect against cases where the postback is for a node that's been removed
				//and the tree is being rewrittenin a later phase.
                //Nothing much to do here since the tree node was removed.
			    return null;
			}
		}


		private void ApplyRequestParameters()
		{
			if( Page.Request.Params.Get(UniqueID + "_PopulateLog") != null)
			{
				string[] populateLog = Page.Request.Params.Get(UniqueID + "_PopulateLog").Split(',');
				string expandState = Page.Request.Params.Get(UniqueID + "_ExpandState");

				// The client appends "name," for each change, so the split ends with an empty
				// element, which the loop skips. Character i of the state string belongs to log
				// entry i. Example: log "A,B," with state "ce" gives A 'c' and B 'e'.
				for (int i = 0; i < populateLog.Length-1; i++)
				{
					TreeNode node = getNodeFromUniqueID(populateLog[i]);
					if (null == node)
						continue;
					node.setExpandState(expandState[i]);
					AddToStateChangedNodesList(node);
				}
			}

			if( Page.Request.Params.Get(UniqueID + "_CheckLog") != null)
			{
				string[] checkLog = Page.Request.Params.Get(UniqueID + "_CheckLog").Split(',');
				string checkState = Page.Request.Params.Get(UniqueID + "_CheckState");

				for (int i = 0; i < checkLog.Length-1; i++)	// pay attention: checkLog has on extra elt!
				{
					TreeNode node = getNodeFromUniqueID(checkLog[i]);
					if (null == node)
						continue;
					// Any character other than 'c' unchecks the node.
					node.Checked = ('c' == checkState[i]);
					AddToStateChangedNodesList(node);
				}
			}

			string selNodeUid = Page.Request.Params.Get(UniqueID + "_SelectedNode");
			if (null == selNodeUid || selNodeUid.Length == 0)
			{
				// An empty field clears the selection.
				SelectedNodeUniqueID = null;
			}
			else
			{
				SelectedNodeUniqueID = selNodeUid;
			}
		}

		
		
		/// <summary>
		/// A node is kept in at most one of the two lists, and the populated list takes precedence.
		/// Both lists are kept only during a callback; otherwise these calls do nothing.
		/// </summary>
		private void AddToPopulatedNodesList(TreeNode node)
		{
			if(false == IsCallBack)
				return;

			if (false == populatedNodes.Contains(node))
				populatedNodes.Add(node);

			if (stateChangedNodes.Contains(node))
				stateChangedNodes.Remove(node);
		}

		private void AddToStateChangedNodesList(TreeNode node)
		{
			if(false == IsCallBack)
				return;

			if (populatedNodes.Contains(node))
				return;  // if node is in persisted list, then state will definitly be communicated.

			if (false == stateChangedNodes.Contains(node))
				stateChangedNodes.Add(node);
		}

		private void CleanUpPersistedNodesList()
		{
			// Walk backwards so that RemoveAt does not shift entries not yet visited.
			for (int i = populatedNodes.Count-1; 0 <= i; i--)
			{
				TreeNode node = ((TreeNode)populatedNodes[i]);
				if (! object.ReferenceEquals(node, getNodeFromUniqueID(node.UniqueID)))
				{
					populatedNodes.RemoveAt(i);
				}
			}

			for (int i = stateChangedNodes.Count-1; 0 <= i; i--)
			{
				TreeNode node = ((TreeNode)stateChangedNodes[i]);
				if (! object.ReferenceEquals(node, getNodeFromUniqueID(node.UniqueID)))
				{
					stateChangedNodes.RemoveAt(i);
				}
			}
		}

	}	// End of Class
}	// End of Namespace
