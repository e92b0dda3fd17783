/*
 * Builds a page holding one tree, and on each load fills an InfoStore by reflection, signs in, and
 * sets up either a category binding or a folder binding from query-string options before the base
 * load runs. Flag options take effect by being present, whatever their value; numeric ones go
 * through int.Parse.
 */
using System;
using System.Collections;
using System.Globalization;
using CrystalDecisions.Enterprise;
using CrystalDecisions.Enterprise.WebControls.Bindings;
using TreeView = CrystalDecisions.Enterprise.WebControls.TreeView;

namespace WebControls.Tests
{
	/// <summary>
	/// A tree bound to the repository stand-in as the query string says: data names the static
	/// method of a test class that fills the store, signed in as user 10.
	/// </summary>
	public class BindingPage : TestPage
	{
		/// <summary>
		/// The tests post back to the ID Tree and read hidden fields named after it, such as
		/// Tree_SelectedNode.
		/// </summary>
		TreeView tree = new TreeView { ID = "Tree", LineImagesFolderUrl = "lines" };

		protected override void Build()
		{
			Form1.Controls.Add(tree);
			// Each selection change adds Selected and the node's value to the page log.
			tree.SelectedNodeChanged += (s, e) => Say("Selected " + tree.SelectedNode.Value);
		}

		string Option(string name)
		{
			return Request.QueryString[name];
		}

		protected override void OnLoad(EventArgs e)
		{
			// data=FolderTests.Store names the class FolderTests and its method Store, invoked as
			// static with no arguments; a missing class or method makes this line throw.
			string[] data = Option("data").Split('.');
			InfoStore store = (InfoStore)Type.GetType("WebControls.Tests." + data[0]).GetMethod(data[1]).Invoke(null, null);
			Identity identity = new Identity(store, 10);
			InfoViewTreeViewBinding binding;
			if (Option("category") != null)
			{
				CategoryTreeViewBinding categories = new CategoryTreeViewBinding(tree, identity, CultureInfo.InvariantCulture, "img/");
				categories.CategoryTreeType = (CategoryTreeType)Enum.Parse(typeof(CategoryTreeType), Option("category"));
				categories.PrefixNodesWithType = Option("prefix") != null;
				categories.SelectableRootNodes = Option("rootSelect") != null;
				if (Option("checkObj") != null)
					categories.SetInitiallyCheckedCategories(int.Parse(Option("checkObj")));
				if (Option("checkIds") != null)
					categories.SetInitiallyCheckedCategories(Option("checkIds"));
				binding = categories;
			}
			else
			{
				FolderTreeViewBinding folders = new FolderTreeViewBinding(tree, identity, CultureInfo.InvariantCulture, "img/");
				folders.TreeType = (TreeType)Enum.Parse(typeof(TreeType), Option("type") ?? "Full");
				binding = folders;
			}
			binding.ShowCheckboxes = Option("checks") != null;
			binding.ShowHome = Option("home") != null;
			binding.ShowLeafNodes = Option("leaf") != null;
			// Absent options give 20 items a page and a MaxTextLength of 0.
			binding.PageSize = int.Parse(Option("pageSize") ?? "20");
			binding.MaxTextLength = int.Parse(Option("maxText") ?? "0");
			binding.DisableAllNodeCheckboxes = Option("disableAll") != null;
			if (Option("disable") != null)
				binding.DisabledCheckboxNodes = new Hashtable { { Option("disable"), null } };
			if (Option("expand") != null)
				binding.expandToInfoObject(int.Parse(Option("expand")), Option("select") != null, Option("refresh") != null);
			base.OnLoad(e);
		}
	}
}
