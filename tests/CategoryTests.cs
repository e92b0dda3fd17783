/*
 * Runs the category tree against a small store of personal and corporate categories. It checks
 * which roots show, how nodes render with prefixed values and selectable roots, which categories
 * start checked for an object or an id list, and how checkboxes get disabled. Children appear only
 * once a node's p_ post back has expanded it.
 */
using CrystalDecisions.Enterprise;
using Xunit;

namespace WebControls.Tests
{
	public class CategoryTests
	{
		const string Corporate = "CrystalEnterprise.Category", Personal = "CrystalEnterprise.PersonalCategory";

		/// <summary>
		/// User 10 with personal categories 13 (holding 14); corporate categories 46 and 47
		/// (holding 48); report 111 in categories 47 and 14, and report 112 in none.
		/// </summary>
		public static InfoStore Store()
		{
			InfoStore store = new InfoStore();
			// Its parent is the signed-in user 10, so Identity reports 13 as the user's personal
			// category root.
			store.Add(new InfoObject(13, 10, Personal, "Mine"));
			store.Add(new InfoObject(14, 13, Personal, "To read"));
			// No object 45 is added, yet the corporate root is expected to carry the value 45.
			store.Add(new InfoObject(46, 45, Corporate, "Finance"));
			store.Add(new InfoObject(47, 45, Corporate, "Sales"));
			store.Add(new InfoObject(48, 47, Corporate, "Europe"));
			// Only a CategoryContent exposes category id lists; report 112 is a plain InfoObject,
			// and no category is expected to be checked for it.
			CategoryContent report = new CategoryContent(111, 0, "CrystalEnterprise.Report", "Quarterly");
			report.Properties.Add("SI_CORPORATE_CATEGORIES", new[] { 47 });
			report.Properties.Add("SI_PERSONAL_CATEGORIES", new[] { 14 });
			store.Add(report);
			store.Add(new InfoObject(112, 0, "CrystalEnterprise.Report", "Loose"));
			return store;
		}

		static Client Expanded(string query)
		{
			Client client = new Client("BindingPage.page", "data=CategoryTests.Store&" + query);
			// The corporate root and then personal root 13 are opened, so their first-level
			// children are on the page; 48 stays hidden until 47 is opened.
			client.PostBack("Tree", "p_TreeRootNode_CorporateCategoryRoot");
			client.PostBack("Tree", "p_TreeRootNode_13");
			return client;
		}

		static string CheckBox(string uid)
		{
			// Only the start of the tag is built, so each caller appends the tail it expects and
			// thereby also asserts that nothing else follows.
			return "<input type=\"checkbox\" id=\"" + uid + "_Chk\" onclick=\"onCheckboxClick(document.getElementById(&#39;" + uid + "_Node&#39;),Tree_Data,&#39;" + uid + "&#39;,this)\"";
		}

		[Fact]
		public void CategoryTreeShowsPrefixedCategoriesOnDemandWithSelectableRoots()
		{
			Client client = new Client("BindingPage.page", "data=CategoryTests.Store&category=Full&prefix=1&rootSelect=1");
			Assert.Equal("Personal Categories, Corporate Categories", client.Nodes);
			// With prefix set, personal values start with pers. and corporate children with cat.,
			// while the corporate root keeps the bare 45.
			Assert.Contains("<a id=\"TreeRootNode_13_Node\" selectable=\"selectable\" treeNodeValue=\"pers.13\"", client.Html);
			Assert.Contains("<a id=\"TreeRootNode_CorporateCategoryRoot_Node\" selectable=\"selectable\" treeNodeValue=\"45\"", client.Html);
			client.PostBack("Tree", "p_TreeRootNode_CorporateCategoryRoot");
			client.PostBack("Tree", "p_TreeRootNode_13");
			Assert.Equal("Personal Categories, To read, Corporate Categories, Finance, Sales", client.Nodes);
			Assert.Contains("treeNodeValue=\"cat.46\" href=\"javascript:CrystalWebControl_doPostBack(&#39;Tree&#39;,&#39;s_TreeRootNode_CorporateCategoryRoot_46&#39;)\"><img src=\"img/categories.gif\"", client.Html);
			Assert.Contains("treeNodeValue=\"pers.14\"", client.Html);
			client.PostBack("Tree", "p_TreeRootNode_CorporateCategoryRoot_47");
			Assert.Contains("Sales, Europe", client.Nodes);

			client = new Client("BindingPage.page", "data=CategoryTests.Store&category=Full");
			// Without rootSelect and prefix, the root is a span carrying the bare id.
			Assert.Contains("<span id=\"TreeRootNode_13_Node\" treeNodeValue=\"13\"", client.Html);
		}

		[Fact]
		public void CategoryTreeTypeChoosesTheRoots()
		{
			Assert.Equal("Corporate Categories", new Client("BindingPage.page", "data=CategoryTests.Store&category=CorporateOnly").Nodes);
			Assert.Equal("Personal Categories", new Client("BindingPage.page", "data=CategoryTests.Store&category=PersonalOnly").Nodes);
		}

		[Fact]
		public void CategoriesOfAnObjectOrAListArePreChecked()
		{
			// Report 111 is filed in 47 and 14, so those two are checked and 46 is not.
			Client client = Expanded("category=Full&checks=1&checkObj=111");
			Assert.Contains(CheckBox("TreeRootNode_CorporateCategoryRoot_47") + " checked=\"checked\" />", client.Html);
			Assert.Contains(CheckBox("TreeRootNode_13_14") + " checked=\"checked\" />", client.Html);
			Assert.Contains(CheckBox("TreeRootNode_CorporateCategoryRoot_46") + " />", client.Html);

			// An id list checks the named nodes, root 13 included, and nothing else.
			client = Expanded("category=Full&checks=1&checkIds=46,13");
			Assert.Contains(CheckBox("TreeRootNode_CorporateCategoryRoot_46") + " checked=\"checked\" />", client.Html);
			Assert.Contains(CheckBox("TreeRootNode_13") + " checked=\"checked\" />", client.Html);
			Assert.Contains(CheckBox("TreeRootNode_CorporateCategoryRoot_47") + " />", client.Html);

			Assert.DoesNotContain("checked=\"checked\"", Expanded("category=Full&checks=1&checkObj=112").Html);
		}

		[Fact]
		public void CheckBoxesAreDisabledByIdOrAllAndStaySo()
		{
			Client client = Expanded("category=Full&checks=1&disable=46");
			Assert.Contains(CheckBox("TreeRootNode_CorporateCategoryRoot_46") + " disabled=\"true\" />", client.Html);
			Assert.Contains(CheckBox("TreeRootNode_CorporateCategoryRoot_47") + " />", client.Html);

			client = Expanded("category=Full&checks=1&disableAll=1");
			// The extra post back shows that disabling survives a round trip, and the last
			// assertion requires every checkbox to end with an attribute.
			client.Post();
			Assert.Contains(CheckBox("TreeRootNode_13") + " disabled=\"true\" />", client.Html);
			Assert.Contains(CheckBox("TreeRootNode_CorporateCategoryRoot_47") + " disabled=\"true\" />", client.Html);
			Assert.DoesNotContain("this)\" />", client.Html);
		}
	}
}
