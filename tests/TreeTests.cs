/*
 * Tests a TreeView by running TreePage through the test client. The root's TreeNodePopulate
 * handler fills the tree, and query strings switch on server-side handlers, a second tree or
 * another form id. The tests post the hidden fields that the tree's scripts would write, send
 * postback arguments with a one-letter prefix, or make callbacks, and then check the rendered HTML
 * and the Log label. TreeNodeCollectionTests use the node collections directly, with no page.
 */
using System;
using CrystalDecisions.Enterprise.WebControls;
using Xunit;
using TreeNode = CrystalDecisions.Enterprise.WebControls.TreeNode;
using TreeView = CrystalDecisions.Enterprise.WebControls.TreeView;

namespace WebControls.Tests
{
	/// <summary>
	/// A tree filled by its own handlers: a (with a1, and a2 on demand), b on demand, c. With
	/// server=1 the expand, collapse and select handlers are set, so those go to the server;
	/// two=1 adds a second tree filled the same way, and form=ID gives the form another id.
	/// </summary>
	public class TreePage : TestPage
	{
		/// <summary>
		/// Node element ids are built from this ID, "RootNode" and the node ids, joined by
		/// underscores, as in TreeRootNode_a_a1.
		/// </summary>
		TreeView tree = new TreeView { ID = "Tree", LineImagesFolderUrl = "lines", SelectedCssClass = "sel" };

		protected override void Build()
		{
			Form1.Controls.Add(tree);
			tree.TreeNodePopulate += Populate;
			if (Request.QueryString["form"] != null)
				Form1.ID = Request.QueryString["form"];
			if (Request.QueryString["two"] != null)
			{
				TreeView tree2 = new TreeView { ID = "Tree2" };
				Form1.Controls.Add(tree2);
				tree2.TreeNodePopulate += Populate;
			}
			// The handler clears the node's children and adds a single z, so after a repopulate
			// the old children such as "A one" are gone.
			tree.TreeNodeRepopulate += (s, e) =>
			{
				Say("Repopulate " + e.Node.ID + " from " + (e.TriggerNode == null ? "null" : e.TriggerNode.ID));
				e.Node.ChildNodes.Clear();
				e.Node.ChildNodes.Add(new TreeNode("z", "Zeta", "z"));
			};
			// Without server=1, no expand, collapse or select handlers are set, so those actions
			// stay in the browser and reach the server only through hidden fields.
			if (Request.QueryString["server"] == null)
				return;
			tree.TreeNodeExpanded += (s, e) => Say("Expanded " + e.Node.ID);
			tree.TreeNodeCollapsed += (s, e) => Say("Collapsed " + e.Node.ID);
			tree.SelectedNodeChanged += (s, e) => Say("Selected " + tree.SelectedNode.ID);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The tooltip is set only on the first request; the first test expects it again after
			// a postback, so it has to survive in saved state.
			if (!IsPostBack)
				tree.ToolTip = "Tree of tests";
		}

		void Populate(object sender, TreeNodeEventArgs e)
		{
			TreeView tree = (TreeView)sender;
			Say("Populate " + e.Node.ID);
			// Only the root gets real content. b gains a single child x, and a2 gets nothing, so a
			// callback for a2 is expected to answer "n".
			if (e.Node != tree.RootNode)
			{
				if (e.Node.ID == "b")
					e.Node.ChildNodes.Add(new TreeNode("x", "Ex", "x"));
				return;
			}
			// Because a is Checkable, it renders a checkbox with the id TreeRootNode_a_Chk and a
			// label pointing at it.
			TreeNode a = new TreeNode("a", "Alpha", "va") { ImageUrl = "a.gif", Tooltip = "tip a", Checkable = true };
			tree.Nodes.Add(a);
			// RepopulateParent makes selecting a1 post back "r_TreeRootNode_a,TreeRootNode_a_a1",
			// that is, the parent followed by the node that triggered it.
			a.ChildNodes.Add(new TreeNode("a1", "A one", "v1") { SelectAction = NodeActionType.RepopulateParent });
			a.ChildNodes.Add(new TreeNode("a2", "A two", "v2") { PopulateOnDemand = true });
			tree.Nodes.Add(new TreeNode("b", "Beta", "vb") { PopulateOnDemand = true });
			tree.Nodes.Add(new TreeNode("c", "Gamma", "vc"));
		}
	}

	public class TreeTests
	{
		[Fact]
		public void TreeRendersNodesAndKeepsThemOverPostbacks()
		{
			Client client = new Client("TreePage.page", "");
			foreach (string html in new[] { client.Html, client.Post() })
			{
				// a has children and a sibling below it, so it gets the rplus image; c is the last
				// childless node, so it gets l.gif.
				Assert.Contains("id=\"TreeRootNode_a_lineImg\" src=\"lines/rplus.gif\" alt=\"Expand\"", html);
				Assert.Contains("id=\"TreeRootNode_c_lineImg\" src=\"lines/l.gif\" alt=\"\"", html);
				Assert.Contains("<img src=\"a.gif\" alt=\"\" border=\"0\" /><label title=\"tip a\" for=\"TreeRootNode_a_Chk\">Alpha</label>", html);
				Assert.Contains("<input type=\"checkbox\" id=\"TreeRootNode_a_Chk\"", html);
				// a1 is indented under a, which has siblings below it
				Assert.Matches("<td><img src=\"lines/i.gif\" alt=\"\" border=\"0\" /></td><td><span id=\"TreeRootNode_a_a1_spare\">", html.Replace("\n", "").Replace("\t", ""));
				Assert.Contains("id=\"TreeRootNode_a_children\" style=\"display:none\"", html);
				Assert.Contains("id=\"Tree\" title=\"Tree of tests\"", html);
			}
		}

		[Fact]
		public void ClientExpandAndCollapseApplyOnTheNextPostback()
		{
			Client client = new Client("TreePage.page", "");
			Assert.Contains("href=\"javascript:toggleNode(document.getElementById(&#39;TreeRootNode_a_children&#39;)", client.Html);
			// Tree_PopulateLog lists node ids, each ending in a comma, and Tree_ExpandState holds
			// one letter for each entry, paired by position; the test expects "c" to leave a
			// expanded and "e" to collapse it.
			client.Post("Tree_PopulateLog", "TreeRootNode_a,TreeRootNode_b,", "Tree_ExpandState", "cp");
			Assert.Contains("id=\"TreeRootNode_a_children\" style=\"display:block\"", client.Html);
			Assert.Contains("id=\"TreeRootNode_a_lineImg\" src=\"lines/rminus.gif\" alt=\"Collapse\"", client.Html);
			client.Post("Tree_PopulateLog", "TreeRootNode_a,", "Tree_ExpandState", "e");
			Assert.Contains("id=\"TreeRootNode_a_children\" style=\"display:none\"", client.Html);
			// Expand state reported through hidden fields raises no server event, so nothing is
			// logged.
			Assert.Equal("", client.Log);
			// a node that is no longer in the tree is passed over
			client.Post("Tree_PopulateLog", "TreeRootNode_gone,TreeRootNode_a,", "Tree_ExpandState", "cc");
			Assert.Contains("id=\"TreeRootNode_a_children\" style=\"display:block\"", client.Html);
		}

		[Fact]
		public void ServerExpandAndCollapseRaiseEvents()
		{
			Client client = new Client("TreePage.page", "server=1&form=Main");
			Assert.Contains("CrystalWebControl_doPostBack(&#39;Tree&#39;,&#39;t_TreeRootNode_a&#39;)", client.Html);
			// With form=Main, the script looks up the form under its new id instead of Form1.
			Assert.Contains("var CrystalWebControl_theForm = document.forms['Main'];", client.Html);
			// The same "t_" argument toggles the node, so the first postback expands a and the
			// second collapses it.
			client.PostBack("Tree", "t_TreeRootNode_a");
			Assert.Equal("Expanded a;", client.Log);
			Assert.Contains("id=\"TreeRootNode_a_children\" style=\"display:block\"", client.Html);
			client.PostBack("Tree", "t_TreeRootNode_a");
			Assert.Equal("Collapsed a;", client.Log);
		}

		[Fact]
		public void ClientSelectionIsKeptInTheHiddenField()
		{
			Client client = new Client("TreePage.page", "");
			Assert.Contains("href=\"javascript:selectNode(Tree_Data,&#39;TreeRootNode_c&#39;)\"", client.Html);
			// The client-side selection travels in Tree_SelectedNode, and the server renders it
			// with the sel class and writes it back into that field.
			client.Post("Tree_SelectedNode", "TreeRootNode_c");
			Assert.Contains("<span class=\"sel\">Gamma</span>", client.Html);
			Assert.Contains("Tree_Data.selectedNode = document.getElementById('TreeRootNode_c_Node');", client.Html);
			Assert.Contains("name=\"Tree_SelectedNode\" id=\"Tree_SelectedNode\" value=\"TreeRootNode_c\"", client.Html);
		}

		[Fact]
		public void ServerSelectionRaisesSelectedNodeChanged()
		{
			Client client = new Client("TreePage.page", "server=1");
			client.PostBack("Tree", "s_TreeRootNode_c");
			Assert.Equal("Selected c;", client.Log);
			Assert.Contains("<span class=\"sel\">Gamma</span>", client.Html);
			// Selecting an id that is not in the tree raises no event.
			client.PostBack("Tree", "s_TreeRootNode_gone");
			Assert.Equal("", client.Log);
		}

		[Fact]
		public void PopulateOnDemandByPostbackAndByCallback()
		{
			Client client = new Client("TreePage.page", "");
			// With the default Chromium user agent, populate on demand is a postback; the Gecko
			// client below instead gets the populateNode script and callbacks.
			Assert.Contains("CrystalWebControl_doPostBack(&#39;Tree&#39;,&#39;p_TreeRootNode_b&#39;)", client.Html);
			client.PostBack("Tree", "p_TreeRootNode_b");
			Assert.Equal("Populate b;", client.Log);
			Assert.Contains("id=\"TreeRootNode_b_children\" style=\"display:block\"", client.Html);
			Assert.Contains(">Ex</span>", client.Html);

			Client gecko = new Client("TreePage.page", "", Client.Gecko);
			Assert.Contains("javascript:populateNode(document.getElementById(&#39;TreeRootNode_b_children&#39;)", gecko.Html);
			// The callback argument is "p," plus the node's unique id. The answer starts with "s,"
			// and holds only that node's new subtree, without any other nodes.
			string answer = gecko.CallBack("Tree", "p,TreeRootNode_b");
			Assert.StartsWith("s,", answer);
			Assert.Contains("id=\"TreeRootNode_b_x_Node\"", answer);
			Assert.DoesNotContain("TreeRootNode_a", answer);
			Assert.Equal("n", gecko.CallBack("Tree", "p,TreeRootNode_a_a2"));
			// the next postback takes the populated nodes from the callbacks' view state
			gecko.Post();
			Assert.Contains("id=\"TreeRootNode_b_x_Node\"", gecko.Html);
			Assert.Contains("id=\"TreeRootNode_b_children\" style=\"display:block\"", gecko.Html);

			// each tree keeps the state of its own callbacks; the page's address is written as a script string
			gecko = new Client("TreePage.page", "two=1&dir=C:\\new", Client.Gecko);
			// The query holds C:\new, and in the script string the backslash is doubled to
			// C:\\new.
			Assert.Contains("var CrystalWebControl_PageUrl = 'TreePage.page?two=1&dir=C:\\\\new';", gecko.Html);
			Assert.Contains("CrystalWebControl_doCallBack(data.name,'p,' + name)", gecko.Html);
			// Each callback stores its state under its own field, Tree_CALLBACKVIEWSTATE and
			// Tree2_CALLBACKVIEWSTATE, so the two trees don't overwrite each other.
			gecko.CallBack("Tree", "p,TreeRootNode_b");
			gecko.CallBack("Tree2", "p,Tree2RootNode_b");
			gecko.Post();
			Assert.Contains("id=\"TreeRootNode_b_x_Node\"", gecko.Html);
			Assert.Contains("id=\"Tree2RootNode_b_x_Node\"", gecko.Html);
		}

		[Fact]
		public void RepopulateByPostbackAndByCallback()
		{
			Client client = new Client("TreePage.page", "");
			Assert.Contains("CrystalWebControl_doPostBack(&#39;Tree&#39;,&#39;r_TreeRootNode_a,TreeRootNode_a_a1&#39;)", client.Html);
			Assert.Contains("function refreshTree(treeUid)", client.Html);
			Assert.Contains("CrystalWebControl_doPostBack(data.name,'r_' + uid + ',null')", client.Html);
			client.PostBack("Tree", "r_TreeRootNode_a,TreeRootNode_a_a1");
			Assert.Equal("Repopulate a from a1;", client.Log);
			Assert.Contains(">Zeta</span>", client.Html);
			// A null trigger is passed as the literal text "null", which is what refreshTree
			// posts, and the handler then gets a null TriggerNode.
			client.PostBack("Tree", "r_TreeRootNode,null");
			Assert.Equal("Repopulate RootNode from null;", client.Log);

			Client gecko = new Client("TreePage.page", "", Client.Gecko);
			Assert.Contains("javascript:repopulateNode(document.getElementById(&#39;TreeRootNode_a_children&#39;)", gecko.Html);
			// with server expand handlers the repopulate script still finds the expand functions
			Assert.Contains("function enableNodeExpand(name)", new Client("TreePage.page", "server=1", Client.Gecko).Html);
			// A repopulate callback sends "r," followed by the node and the trigger, here null;
			// the answer carries the new child z, and the later Post keeps it.
			string answer = gecko.CallBack("Tree", "r,TreeRootNode_a,null");
			Assert.StartsWith("s,", answer);
			Assert.Contains("id=\"TreeRootNode_a_z_Node\"", answer);
			gecko.Post();
			Assert.Contains(">Zeta</span>", gecko.Html);
			Assert.DoesNotContain(">A one</span>", gecko.Html);
		}

		[Fact]
		public void CheckLogSetsCheckedOnTheNextPostback()
		{
			Client client = new Client("TreePage.page", "");
			// Check state works like expand state: Tree_CheckLog lists the node ids and
			// Tree_CheckState gives one letter for each, so "c" checks a and "u" unchecks it.
			client.Post("Tree_CheckLog", "TreeRootNode_a,", "Tree_CheckState", "c");
			Assert.Contains("<input type=\"checkbox\" id=\"TreeRootNode_a_Chk\" onclick=\"onCheckboxClick(document.getElementById(&#39;TreeRootNode_a_Node&#39;),Tree_Data,&#39;TreeRootNode_a&#39;,this)\" checked=\"checked\" />", client.Html);
			client.Post("Tree_CheckLog", "TreeRootNode_a,", "Tree_CheckState", "u");
			Assert.DoesNotContain("checked=\"checked\"", client.Html);
			client.Post("Tree_CheckLog", "TreeRootNode_gone,TreeRootNode_a,", "Tree_CheckState", "cc");
			Assert.Contains("checked=\"checked\"", client.Html);
		}
	}

	public class TreeNodeCollectionTests
	{
		[Fact]
		public void AddAndRemoveKeepParentLinksAndIdLookup()
		{
			// No page is involved here; the collections keep parent links and id lookup by
			// themselves.
			TreeView tree = new TreeView();
			TreeNode a = new TreeNode("a", "A", "a"), b = new TreeNode("b", "B", "b"), c = new TreeNode("c", "C", "c");
			tree.Nodes.Add(a);
			tree.Nodes.Add(b);
			Assert.Same(b, tree.Nodes["b"]);
			a.ChildNodes.Add(c);
			Assert.Same(a, c.Parent);
			Assert.Equal(1, c.Depth);
			// Adding c to b moves it away from a, so a is left with no children.
			b.ChildNodes.Add(c);
			Assert.Same(b, c.Parent);
			Assert.Equal(0, a.ChildNodes.Count);
			tree.Nodes.Remove(b);
			Assert.Null(b.Parent);
			// The id indexer returns null for an id that isn't in the collection, including a node
			// that was just removed.
			Assert.Null(tree.Nodes["b"]);
			tree.Nodes.Add(new TreeNode("d", "D", "d"));
			Assert.Equal("D", tree.Nodes["d"].Text);
		}

		[Fact]
		public void NodeIdsMayNotHoldTheSeparators()
		{
			// Underscores join ids into unique ids and commas separate the entries in the logs and
			// arguments, so an id holding either one is rejected.
			Assert.Throws<ArgumentException>(() => new TreeNode("a_b", "A", "a"));
			Assert.Throws<ArgumentException>(() => new TreeNode("a,b", "A", "a"));
			// A null id is replaced by a generated id 36 characters long.
			Assert.Equal(36, new TreeNode(null, "A", "a").ID.Length);
		}
	}
}
