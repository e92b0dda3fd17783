using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using CrystalDecisions.Enterprise;

namespace CrystalDecisions.Enterprise.WebControls
{
	/// <summary>
	/// A node in a TreeView. It holds its own display and selection state and renders itself plus
	/// its subtree as nested HTML tables, and it saves and restores that state across requests.
	/// </summary>
	public class TreeNode
	{
	
		
		internal TreeNode parent = null;
		private TreeView treeView = null;

		protected string m_id = null;
		private string text = "";
		private string val = "";
		private object stateHolder = null;
		private string tooltip = "";
		private string imageUrl = "";
		private string selectedImageUrl = "";
		private NodeActionType selectAction = NodeActionType.Select;
		private bool populateOnDemand = false;
		private bool expanded = false;
		private bool m_checkable = false;
		private bool m_checked = false;
		private bool m_checkdisabled = false;

		private TreeNodeCollection children = null;

		internal TreeNode()
		{
		}

		/// <summary>
		/// A null id gets a fresh GUID string. Its hyphens are allowed because only ',' and '_' are
		/// rejected.
		/// </summary>
		public TreeNode(string id, string text, string value):this()
		{
			if(id == null)
			{
				m_id = System.Guid.NewGuid().ToString();
			}
			else
			{
				m_id = id;
			}

			//The following is checked in TreeView::EnsureNodesFormIdToNodes()
			if(ID.IndexOf(',') != -1 || ID.IndexOf('_') != -1) 
				throw new System.ArgumentException("id cannot contain ',' or '_'.");
			
			// The check above reads ID, which throws while m_id is unset, so m_id has to be
			// assigned before it.
			Text = text;
			Value = value;
			
		}

		public string ID
		{
			get
			{
				if (m_id == null)
				{
					throw new InvalidOperationException("ID property is being accessed before it is initialized.");
				}
				return m_id;
			}
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public string Value
		{
			get
			{
				return val;
			}
			set
			{
				val = value;
			}
		}

		public object StateHolder
		{
			get
			{
				return stateHolder;
			}
			set
			{
				// The value is persisted in view state by SaveViewState, so only null or a
				// serializable type is accepted.
				if (value == null || value.GetType().IsSerializable)
				{
					stateHolder = value;
				}
				else
				{
					throw new ArgumentException("Value assigned to StateHolder must be serializable.");
				}
			}
		}

		public string Tooltip
		{
			get
			{
				return tooltip;
			}
			set
			{
				tooltip = value;
			}
		}

		public string ImageUrl
		{
			get
			{
				return imageUrl;
			}
			set
			{
				imageUrl = value;
			}
		}
		
		public string SelectedImageUrl
		{
			get
			{
				return selectedImageUrl;
			}
			set
			{
				selectedImageUrl = value;
			}
		}

		public NodeActionType SelectAction
		{
			get
			{
				return selectAction;
			}
			set
			{
				selectAction = value;
			}
		}


		public TreeNode Parent
		{
			get
			{
				return parent;
			}
		}
		
		public virtual int Depth
		{
			get
			{
				// Each level adds one, counting down to TreeRootNode, which overrides this to -1.
				// Top-level nodes are at 0 and their children at 1. A node that has no parent
				// throws here.
				return Parent.Depth + 1;
			}
		}
		
		public bool Selected
		{
			get
			{
				// treeView is null on a detached node, so this throws until the node is added to a
				// collection.
				return treeView.SelectedNode == this;
			}
		}

		public TreeNodeCollection ChildNodes
		{
			get 
			{
				if (children == null)
				{
					// Created lazily. The TreeNodeCollection constructor throws when TreeView is
					// null, so a node that has not yet been added to a tree cannot list or count
					// its children.
					children = new TreeNodeCollection(this, TreeView);
				}
				return children;
			}
		}
		
		public bool PopulateOnDemand
		{
			get
			{
				// A node that already has children never reports on-demand population, whatever
				// the stored flag says.
				if (ChildNodes.Count > 0)
				{
					return false;
				}
				return populateOnDemand;
			}
			set
			{
				populateOnDemand = value;
			}
		}

		public bool Expanded
		{
			get
			{
				return expanded;
			}
			set
			{
				expanded = value;
				// Expanding clears the on-demand flag. Collapsing leaves it unchanged.
				if (expanded == true) 
				{
					// PopulateOnDemand is mutually exclusive with Expanded
					PopulateOnDemand = false;
				}
			}
		}

		public bool Checkable
		{
			get
			{
				return m_checkable;
			}
			set
			{
				m_checkable = value;
			}
		}

		public bool Checked
		{
			get
			{
				return m_checked;
			}
			set
			{
				m_checked = value;
			}
		}

		public bool CheckboxDisabled
		{
			get
			{
				return m_checkdisabled;
			}
			set
			{
				m_checkdisabled = value;
			}
		}

		internal TreeView TreeView
		{
			get 
			{
				return treeView;
			}
			set 
			{
				treeView = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual string UniqueID
		{
			get
			{
				// A detached node, or the root reached through a base reference, yields "".
				// Otherwise the id is the chain of ancestor IDs joined by '_'. This is why IDs may
				// not contain '_': the client and postback code split on it.
				if (Parent == null || TreeView == null)
				{
					return "";
				}

				// Example: root "Tree1RootNode", child "a", grandchild "b" gives
				// "Tree1RootNode_a_b".
				return Parent.UniqueID + "_" + ID;
			}
		}

		/// <summary>
		/// Renders the node in the Tree, including all its subnodes.
		/// </summary>
		/// <param name="writer">The html writer that does the rendering</param>
		internal void Render(HtmlTextWriter writer)
		{
			// Render out the table that'll hold the tree line image, the action image and the node text and the LinkButton
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			// Render out the tr
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			// Render out the tree line images
			RenderTreeLineCells(writer);

			// Render out the action image
			RenderTreeActionImage(writer);

			// Render out the node text
			RenderNodeText(writer);

			writer.RenderEndTag();		// tr
			writer.RenderEndTag();		// table

			// Render out the child node span. Form the HTML style string depending upon the expanded state
			writer.AddAttribute("style", "display:" + (Expanded ? "block" : "none"));
			// The client toggle and populate scripts locate this span through the "_children"
			// suffix.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, UniqueID + "_children");
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			// Use TreeNodeCollection.Render() to allow reuse of the code there
			ChildNodes.Render(writer);

			writer.RenderEndTag();		// span
		}

		private void RenderNodeText(HtmlTextWriter writer)
		{
			// If nowrap=false, unexpected behavior will occur when using stateHolder. 
			// It will cause nested nodes to be indented and then displayed like tree lines.
			writer.AddAttribute(HtmlTextWriterAttribute.Nowrap, "true");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			RenderNodeCheckbox(writer);

			writer.AddAttribute(HtmlTextWriterAttribute.Id, UniqueID + "_Node");
			RenderStyle(writer, false);
			// SelectAction=Select indicates the nodes that can be selected
			if (NodeActionType.Select == SelectAction)
			{
				writer.AddAttribute("selectable", "selectable");
			}

			// Add attributes for JavaScript functions
			if (Value != null)
			{
				writer.AddAttribute("treeNodeValue", Value);
			}

			if (NodeActionType.Select == SelectAction)
			{
				if (TreeView.ClientSelect)
				{
					// Client side selection
					string sOnClick = "javascript:selectNode(" + TreeView.UniqueID + "_Data,'" + UniqueID + "')";
					writer.AddAttribute(HtmlTextWriterAttribute.Href, sOnClick);
				}
				else
				{
					// Server side selection
					writer.AddAttribute(HtmlTextWriterAttribute.Href, TreeView.GetPostBackClientHyperlink("'s_" + UniqueID + "'"));
				}

				writer.RenderBeginTag(HtmlTextWriterTag.A);
			}
			else if (NodeActionType.RepopulateParent == SelectAction)
			{
				if (TreeView.ClientRepopulate)
				{
					// Client side repopulate
					string sOnClick = "javascript:repopulateNode(document.getElementById('" + Parent.UniqueID + "_children')," 
						+ TreeView.UniqueID + "_Data,document.getElementById('" + Parent.UniqueID + "')" + ",'" + Parent.UniqueID + "','" + UniqueID + "')"; 
					writer.AddAttribute(HtmlTextWriterAttribute.Href, sOnClick);
				}
				else
				{
					// Server side repopulate
					writer.AddAttribute(HtmlTextWriterAttribute.Href, TreeView.GetPostBackClientHyperlink("'r_" + Parent.UniqueID + "," + UniqueID + "'"));
				}
				writer.RenderBeginTag(HtmlTextWriterTag.A);
			}
			else if (NodeActionType.JavaScript == SelectAction)
			{
				// An empty Value leaves nothing to run, so the text is wrapped in a plain span.
				if (Value == null || Value.Length == 0)
				{
					writer.RenderBeginTag(HtmlTextWriterTag.Span);
				}
				else
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
					// Value is emitted as script as-is. The trailing "return false" stops the "#"
					// href from navigating.
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Value + "; return false;");
					writer.RenderBeginTag(HtmlTextWriterTag.A);
				}
			}
			else
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
			}
			// Render out the image, if any
			if (ImageUrl.Length > 0)
			{
				RenderStyle(writer, false);
				// if this node is the selected node, and it has a SelectedImageUrl, use the SelectedImageUrl for rendering.
				if (Selected && SelectedImageUrl.Length > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Src, SelectedImageUrl);
				}
				else
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Src, ImageUrl);
				}
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
				// Both URLs are emitted so that client-side selection can swap the image without a
				// postback.
				if (SelectedImageUrl.Length > 0)
				{
					writer.AddAttribute("orgImageUrl", ImageUrl);
					writer.AddAttribute("selectedImageUrl", SelectedImageUrl);
				}
				writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			}
			RenderStyle(writer, true);

			if (Tooltip.Length > 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Title, Tooltip);
			}

			if (Checkable)
			{
				// Points at the checkbox id from RenderNodeCheckbox, so clicking the text toggles
				// the box.
				writer.AddAttribute(HtmlTextWriterAttribute.For, UniqueID + "_Chk");
				writer.RenderBeginTag(HtmlTextWriterTag.Label);
			}
			else
			{  
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
			}

			writer.Write(HttpUtility.HtmlEncode(Text));

			writer.RenderEndTag();	// label or span
			// Closes the A or span opened by the SelectAction branch above. Every branch opens
			// exactly one element, so the closing tags balance.
			writer.RenderEndTag();		// A

			// td
			writer.RenderEndTag();
		}

		private void RenderNodeCheckbox(HtmlTextWriter writer)
		{
			if(Checkable == false)
			{
				return;
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, UniqueID + "_Chk");
			// The script gets the node text element, the tree data object, the node path and the
			// checkbox itself.
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "onCheckboxClick(document.getElementById('" + UniqueID + "_Node'),"
				+ TreeView.UniqueID + "_Data,'" + UniqueID + "',this)");

			if (CheckboxDisabled)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "true");
			}

			if (Checked)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
			}
			
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}

		/// <summary>
		/// Renders the line images displayed for the node in the tree
		/// </summary>
		/// <param name="writer">The html writer that does the rendering</param>
		private void RenderTreeLineCells(HtmlTextWriter writer)
		{
			// Render out images corresponding to each "indent" level from the root to it's parent.
			// Starting from root, for each level, if the node is the last child, we would need
			// to render the 'nochildimg' whereas if it's not the last one we'd need to render 'chld'.
			// So build up an array for containing the indent objects.
			TreeNode[] nodes = new TreeNode[Depth + 1];
			nodes[Depth] = this;
			for (int index = Depth - 1; index >= 0; index--)
			{
				nodes[index] = nodes[index + 1].Parent;
			}

			// One cell per ancestor level. This node's own connector is drawn by
			// RenderTreeActionImage.
			for (int index = 0; index < Depth; index++)
			{
				// We would need to render out only the parent node's indent information
				// because for each child that it contains, we know that this "nochildimgeof"
				// or the "childimgof" has been rendered out.
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				// A vertical line continues only while that ancestor still has later siblings
				// below it.
				if (!nodes[index].isLast())
				{
					// The node is not the last child of it's node. So render the childimg to
					// illustrate the rest of the children that follow
					writer.AddAttribute(HtmlTextWriterAttribute.Src, treeView.LineImagesFolderUrl + "/i.gif");
					writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
					writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
				}
				else
				{
					// The node is the last child. So render space
					writer.AddAttribute(HtmlTextWriterAttribute.Width, TreeView.NodeIndent.ToString());
					writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
					writer.AddAttribute(HtmlTextWriterAttribute.Height, "0");
					writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
		}

		/// <summary>
		/// Renders the table that contains the +/- image and the img or span tag 
		/// that contains the text for the node
		/// </summary>
		/// <param name="writer">The html writer that does the rendering</param>
		private void RenderTreeActionImage(HtmlTextWriter writer)
		{
			// Render out the Treeview action table
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			// Check if the node is populated on demand. If so, disable the linkbutton and render
			// out the lineimage spanUotside the linkbutton so that hand cursor would not show on the node.
			bool sparse = (PopulateOnDemand == false && canToggle() == false); 

			if (sparse)
			{
				// Render out the span that goes out as is ! (which wil be replaced by the contents during postback for AJAX)
				RenderSpareContentSpanBeginTag(writer);
				// Render out the image for the treelines. For the populateOnDemand, we'd need
				// to render out the "plus" as a separate non LinkButton control
				RenderLinkImageTag(writer);        
				writer.RenderEndTag();	// span

				// Render out the span that holds the anchor element and its href
				RenderHiddenSpanBeginTag(writer);
				// Render out the LinkButton for the node action
				RenderTreeActionLinkBeginTag(writer);
				writer.RenderEndTag();	// anchor
				writer.RenderEndTag();	// span
			}
			else
			{
				// Render out the span that goes out as is ! (which wil be replaced by the contents during postback for AJAX)
				RenderSpareContentSpanBeginTag(writer);
				writer.RenderEndTag();	// span
				// Render out the span that holds the anchor element and its href
				RenderHiddenSpanBeginTag(writer);
				writer.RenderEndTag();	// span

				// Render out the LinkButton for the node action
				RenderTreeActionLinkBeginTag(writer);

				// Render out the image for the treelines. For the populateOnDemand, we'd need
				// to render out the "plus" as a separate non LinkButton control
				RenderLinkImageTag(writer);        
				writer.RenderEndTag();	// anchor
			}
			writer.RenderEndTag();	// td
		}

		private void RenderTreeActionLinkBeginTag(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, UniqueID);
			
			// If the treenode is a leaf which is populated on demand, onclick behavior should be changed.
			// Use the client side populate is available.
			if (!canToggle() && PopulateOnDemand)
			{
				if (TreeView.ClientPopulate)
				{
					string sOnClick = "javascript:populateNode(document.getElementById('" + UniqueID + "_children'),"
						+ TreeView.UniqueID + "_Data,document.getElementById('" + UniqueID + "'),'" + UniqueID + "');";
					writer.AddAttribute(HtmlTextWriterAttribute.Href, sOnClick);
				}
				else
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, TreeView.GetPostBackClientHyperlink("'p_" + UniqueID + "'"));
				}
			}
			else
			{
				if (TreeView.ClientToggle)
				{
					string sOnClick = "javascript:toggleNode(document.getElementById('" + UniqueID + "_children')," + TreeView.UniqueID 
						+ "_Data,document.getElementById('" + UniqueID + "'),'" + UniqueID + "');";
					writer.AddAttribute(HtmlTextWriterAttribute.Href, sOnClick);
					
				}
				else
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, TreeView.GetPostBackClientHyperlink("'t_" + UniqueID + "'"));
				}
			}
			writer.RenderBeginTag(HtmlTextWriterTag.A);
		}

		private void RenderHiddenSpanBeginTag(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, UniqueID + "_hidden");
			writer.AddAttribute("style", "display: none");
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
		}

		private void RenderSpareContentSpanBeginTag(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, UniqueID + "_spare");
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
		}

		private void RenderLinkImageTag(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, UniqueID + "_lineImg");
			writer.AddAttribute(HtmlTextWriterAttribute.Src, lineImage());
			writer.AddAttribute(HtmlTextWriterAttribute.Alt, lineImageAlt());
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();
		}

		/// <summary>
		/// Emit the css style class for the node when rendering. Call before rendering out the node text and image
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="bUseSelectedStyle">True if we want to use the selected style css for the node</param>
		private void RenderStyle(HtmlTextWriter writer, bool bUseSelectedStyle)
		{
			// The selected class is used only when the caller asks for it and the node is
			// selected. Otherwise the default class applies, and nothing is written when both are
			// empty.
			if (bUseSelectedStyle && Selected && TreeView.SelectedCssClass.Length > 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, TreeView.SelectedCssClass);
			}
			else if (TreeView.DefaultCssClass.Length > 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, TreeView.DefaultCssClass);
			}
		}

		internal object SaveViewState(bool bSaveOwnStateOnly)
		{
			// Slot order must match LoadViewState exactly.
			object[] saveState = new object[14];

			saveState[0] = ID;
			saveState[1] = Text;
			saveState[2] = Tooltip;
			saveState[3] = ImageUrl;
			saveState[4] = SelectedImageUrl;
			saveState[5] = Value;
			saveState[6] = StateHolder;
			saveState[7] = SelectAction;
			saveState[8] = PopulateOnDemand;
			saveState[9] = Expanded;
			saveState[10] = Checkable;
			saveState[11] = Checked;
			saveState[13] = CheckboxDisabled;

			if (!bSaveOwnStateOnly)
			{
				// Recurses through the whole subtree. Passing true saves only this node, with a
				// null in slot 12.
				saveState[12] = ChildNodes.SaveViewState();
			}
			else
			{
				saveState[12] = null;
			}

			return saveState;
		}

		internal void LoadViewState(object savedState)
		{
			object[] values = (object[])savedState;

			// Nodes built by TreeNodeCollection.LoadViewState have no ID yet and take the saved
			// one. An existing node must match its saved ID.
			if (m_id == null) 
			{
				m_id = (string)values[0];
			}
			else if(((string)values[0]).Equals(ID) == false)
			{
				throw new InvalidOperationException("Persisted ID property is different from the original one.");
			}

			Text = (string)values[1];
			Tooltip = (string)values[2];
			ImageUrl = (string)values[3];
			SelectedImageUrl = (string)values[4];
			Value = (string)values[5];
			StateHolder = values[6];
			SelectAction = (NodeActionType)values[7];
			// Restored before Expanded, because setting Expanded to true clears PopulateOnDemand
			// again.
			PopulateOnDemand = (bool)values[8];
			Expanded = (bool)values[9];
			Checkable = (bool)values[10];
			Checked = (bool)values[11];
			CheckboxDisabled = (bool)values[13];

			object childrenState = values[12];
			// A null child state leaves the current children in place rather than clearing them.
			if (childrenState != null)
			{
				ChildNodes.LoadViewState(childrenState);
			}
		}

		/// <summary>
		/// Called internally by TreeView to set the expand state etc
		/// </summary>
		/// <param name="val"></param>
		internal void setExpandState(char val)
		{
			// 'p' marks the node for population on demand, 'c' expands it and 'e' collapses it.
			// Any other character is ignored.
			switch(val)
			{
				case 'p':
					PopulateOnDemand = true;
					break;
				case 'c':
					PopulateOnDemand = false;
					Expanded = true;
					break;
				case 'e':
					PopulateOnDemand = false;
					Expanded = false;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Determines if the node is possibly togglable
		/// </summary>
		/// <returns>True if the node has kids and therefore can be toggled for expansion or collapse</returns>
		private bool canToggle()
		{
			return (ChildNodes.Count > 0);
		}

		private string lineImage()
		{
			// Example: a last child that is expanded and has children gives "lminus.gif". A middle
			// leaf gives "t.gif".
			string strImageName = getImageType();
			if (Expanded && ChildNodes.Count > 0)
			{
				strImageName = strImageName + "minus.gif";
			}
			else if (ChildNodes.Count > 0 || PopulateOnDemand)
			{
				strImageName = strImageName + "plus.gif";
			}
			else
			{
				strImageName = strImageName + ".gif";
			}

			return treeView.LineImagesFolderUrl + "/" + strImageName;
		}

		/// <summary>
		/// Gets the alt image for the plus/minus image
		/// </summary>
		/// <returns>The image's alternative string</returns>
		private string lineImageAlt()
		{
			if (Expanded && ChildNodes.Count > 0)
			{
				return CrystalDecisions.Enterprise.ResourceManager.GetString("IDS_COLLAPSE");
			}
			else if (ChildNodes.Count > 0 || PopulateOnDemand)
			{
				return CrystalDecisions.Enterprise.ResourceManager.GetString("IDS_EXPAND");
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Determines the image "code" to use this node
		/// </summary>
		/// <returns>String containing "l" or "t" or "r" depending upon "type" the node is</returns>
		private string getImageType()
		{
			// The first top-level node gets "r" when it has siblings and "dash" when it is alone
			// in the tree. All others are "l" for a last child and "t" otherwise.
			if ((Depth == 0) && (this.TreeView.Nodes.IndexOf(this) == 0))
			{
				if (this.TreeView.Nodes.Count > 1)
				{
					return "r";
				}
				else
				{
					return "dash";
				}
			}
			else 
			{
				if (isLast()) 
				{
					return "l";
				}
				else
				{
					return "t";
				}
			}
		}

		/// <summary>
		/// Determines if the current node's the last child of it's parent
		/// </summary>
		/// <returns>true if node is the last one else returns false</returns>
		private bool isLast()
		{
			// Needs a parent, so it throws on a detached node.
			return (Parent.ChildNodes.Count == Parent.ChildNodes.IndexOf(this) + 1);
		}
	}
}
