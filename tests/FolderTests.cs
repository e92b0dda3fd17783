/*
 * Runs the folder tree against an in-memory store built around signed-in user 10. It covers which
 * top-level nodes each tree type shows, expansion on demand, title shortening, the My Groups node
 * and its switch, paging with Next and Previous, refresh, and expanding to a given object. Grown
 * and NoGroups change the store between requests, so a test can tell results kept from an earlier
 * request apart from freshly queried ones.
 */
using CrystalDecisions.Enterprise;
using Xunit;

namespace WebControls.Tests
{
	public class FolderTests
	{
		const string Folder = "CrystalEnterprise.Folder", Report = "CrystalEnterprise.Report";

		/// <summary>
		/// User 10 in group 20, whose folder is 21; favorites 11 holding folder 30 with report 31;
		/// inbox 12; public folders Alpha (100, holding folder 105 and a report with a long title)
		/// and Big (101, holding R1..R5).
		/// </summary>
		public static InfoStore Store()
		{
			InfoStore store = new InfoStore();
			InfoObject user = new InfoObject(10, 1, "CrystalEnterprise.User", "Ann");
			// SI_USERGROUPS on the user and UserGroup-Folder on the group are the two links that
			// InfoStore's CHILDREN clause follows, leading from user 10 through group 20 to folder
			// 21.
			user.Properties.Add("SI_USERGROUPS", new[] { 20 });
			store.Add(user);
			InfoObject group = new InfoObject(20, 2, "CrystalEnterprise.UserGroup", "Team");
			group.Properties.Add("UserGroup-Folder", new[] { 21 });
			store.Add(group);
			store.Add(new InfoObject(21, 20, Folder, "Team folder"));
			// Identity finds favorites and inbox as the user's children with these ProgIDs.
			store.Add(new InfoObject(11, 10, "CrystalEnterprise.FavoritesFolder", "Favorites"));
			store.Add(new InfoObject(12, 10, "CrystalEnterprise.Inbox", "Inbox"));
			store.Add(new InfoObject(30, 11, Folder, "Kept"));
			InfoObject kept = new InfoObject(31, 30, Report, "Kept report");
			Properties path = new Properties();
			// SI_FOLDER_ID1 is the direct parent 30 and SI_FOLDER_ID2 the favorites folder 11;
			// expanding to 31 is expected to give the node path 11, 30, 31.
			path.Add("SI_NUM_FOLDERS", 2);
			path.Add("SI_FOLDER_ID1", 30);
			path.Add("SI_FOLDER_ID2", 11);
			kept.Properties.Add("SI_PATH", path);
			store.Add(kept);
			// Parent 0 marks the public folders, and the tests address their root as the node
			// whose id ends in _0.
			store.Add(new InfoObject(100, 0, Folder, "Alpha"));
			store.Add(new InfoObject(105, 100, Folder, "Inner"));
			store.Add(new InfoObject(101, 0, Folder, "Big"));
			for (int i = 1; i <= 5; i++)
				store.Add(new InfoObject(110 + i, 101, Report, "R" + i));
			// Its kind Excel is expected to choose excel.gif, and its 22-character title is the
			// one that maxText=15 shortens.
			store.Add(new InfoObject(102, 100, "CrystalEnterprise.Excel", "Yearly budget overview"));
			return store;
		}

		/// <summary>The store with a folder added under Alpha and a report added before R1.</summary>
		public static InfoStore Grown()
		{
			InfoStore store = Store();
			store.Add(new InfoObject(106, 100, Folder, "Added"));
			// R0 is expected ahead of R1, so every later report moves down one place.
			store.Add(new InfoObject(110, 101, Report, "R0"));
			return store;
		}

		/// <summary>The store in which the user is in no group.</summary>
		public static InfoStore NoGroups()
		{
			InfoStore store = Store();
			// Add replaces by id, so this user without SI_USERGROUPS takes the place of the one
			// that has it.
			store.Add(new InfoObject(10, 1, "CrystalEnterprise.User", "Ann"));
			return store;
		}

		[Fact]
		public void FolderTreeShowsItsTopLevelsAndFillsFoldersOnDemand()
		{
			Client client = new Client("BindingPage.page", "data=FolderTests.Store&home=1&leaf=1&maxText=15");
			Assert.Equal("Home, My Folders, Favorites, Inbox, Public Folders, My Groups, Team folder", client.Nodes);
			Assert.Contains("CrystalWebControl_doPostBack(&#39;Tree&#39;,&#39;p_TreeRootNode_Home_0&#39;)", client.Html);
			client.PostBack("Tree", "p_TreeRootNode_Home_0");
			client.PostBack("Tree", "p_TreeRootNode_Home_0_100");
			// Yearly budget overview cut to 15 characters is Yearly budget o, which is then
			// followed by three dots.
			Assert.Equal("Home, My Folders, Favorites, Inbox, Public Folders, Alpha, Inner, Yearly budget o..., Big, My Groups, Team folder", client.Nodes);
			Assert.Contains("<img src=\"img/folder.gif\" alt=\"\" border=\"0\" /><span>Alpha</span>", client.Html);
			Assert.Contains("<img src=\"img/excel.gif\" alt=\"\" border=\"0\" /><span title=\"Yearly budget overview\">Yearly budget o...</span>", client.Html);
			client.PostBack("Tree", "p_TreeRootNode_Home_MyFolders_11");
			Assert.Contains(">Kept</span>", client.Html);
		}

		[Fact]
		public void TreeTypeChoosesTheTopLevelsAndLeafNodesShowOnlyWhenAsked()
		{
			Assert.Equal("Public Folders", new Client("BindingPage.page", "data=FolderTests.Store&type=Public").Nodes);
			Assert.Equal("Favorites", new Client("BindingPage.page", "data=FolderTests.Store&type=Favorites").Nodes);
			Assert.Equal("My Folders, Favorites, Public Folders, My Groups, Team folder", new Client("BindingPage.page", "data=FolderTests.Store&type=FullNoInbox").Nodes);
			Client client = new Client("BindingPage.page", "data=FolderTests.Store&type=Public");
			client.PostBack("Tree", "p_TreeRootNode_0");
			Assert.Equal("Public Folders, Alpha, Big", client.Nodes);
		}

		[Fact]
		public void MyGroupsIsRememberedInTheSession()
		{
			Client client = new Client("BindingPage.page", "data=FolderTests.NoGroups");
			Assert.DoesNotContain("My Groups", client.Nodes);
			// The store now has a group, but a refresh for this client still lacks My Groups,
			// while a new client gets it.
			client.Query = "data=FolderTests.Store";
			client.PostBack("Tree", "r_TreeRootNode,null");
			Assert.DoesNotContain("My Groups", client.Nodes);
			Assert.Contains("My Groups", new Client("BindingPage.page", "data=FolderTests.Store").Nodes);
		}

		[Fact]
		public void MyGroupsIsSwitchedOffInWebConfig()
		{
			// A configuration section with supportMyGroups set to False removes My Groups.
			Client client = new Client("BindingPage.page", "data=FolderTests.Store", Client.Chromium,
				"<configSections><section name=\"TreeViewSettings\" type=\"System.Configuration.NameValueSectionHandler\" /></configSections>" +
				"<TreeViewSettings><add key=\"supportMyGroups\" value=\"False\" /></TreeViewSettings>");
			Assert.Equal("My Folders, Favorites, Inbox, Public Folders", client.Nodes);
		}

		[Fact]
		public void NextAndPreviousPageThroughTheChildrenAndSeenPagesComeFromTheCache()
		{
			Client client = new Client("BindingPage.page", "data=FolderTests.Store&type=Public&leaf=1&pageSize=2&checks=1");
			client.PostBack("Tree", "p_TreeRootNode_0");
			client.PostBack("Tree", "p_TreeRootNode_0_101");
			Assert.Equal("Public Folders, Alpha, Big, R1, R2, Next", client.Nodes);
			// The check log names R1's node with state c, so R1 is marked checked before page 1 is
			// left.
			client.Post("Tree_CheckLog", "TreeRootNode_0_101_111,", "Tree_CheckState", "c");
			client.PostBack("Tree", "r_TreeRootNode_0_101," + client.Node("Next"));
			Assert.Equal("Public Folders, Alpha, Big, Previous, R3, R4, Next", client.Nodes);
			// Grown adds R0, which the page 1 seen earlier must not show.
			client.Query = client.Query.Replace("Store", "Grown");
			client.PostBack("Tree", "r_TreeRootNode_0_101," + client.Node("Previous"));
			Assert.Equal("Public Folders, Alpha, Big, R1, R2, Next", client.Nodes);
			// R1 was checked before Next: the page left was saved with it
			Assert.Contains("id=\"TreeRootNode_0_101_111_Chk\" onclick=\"onCheckboxClick(document.getElementById(&#39;TreeRootNode_0_101_111_Node&#39;),Tree_Data,&#39;TreeRootNode_0_101_111&#39;,this)\" checked=\"checked\"", client.Html);
			// The first Next returns to page 2; the second reaches page 3, where six reports at
			// two a page leave the fifth and sixth, R4 and R5, with no Next after them.
			client.PostBack("Tree", "r_TreeRootNode_0_101," + client.Node("Next"));
			client.PostBack("Tree", "r_TreeRootNode_0_101," + client.Node("Next"));
			// page 3 was not seen: it is queried, and R0 now comes first
			Assert.Equal("Public Folders, Alpha, Big, Previous, R4, R5", client.Nodes);
		}

		[Fact]
		public void RefreshQueriesAgainAndKeepsExpandedAndCheckedNodes()
		{
			Client client = new Client("BindingPage.page", "data=FolderTests.Store&type=Public&pageSize=2&checks=1");
			client.PostBack("Tree", "p_TreeRootNode_0");
			client.PostBack("Tree", "p_TreeRootNode_0_100");
			client.PostBack("Tree", "p_TreeRootNode_0_100_105");
			client.Query = client.Query.Replace("Store", "Grown");
			// Alpha is checked and Grown is in place, yet this post back alone does not query
			// again, so Added is not listed yet.
			client.Post("Tree_CheckLog", "TreeRootNode_0_100,", "Tree_CheckState", "c");
			Assert.Equal("Public Folders, Alpha, Inner, Big", client.Nodes);
			// A refresh queries again, and Alpha stays expanded and checked.
			client.PostBack("Tree", "r_TreeRootNode,null");
			Assert.Equal("Public Folders, Alpha, Added, Inner, Big", client.Nodes);
			Assert.Contains("id=\"TreeRootNode_0_100_children\" style=\"display:block\"", client.Html);
			Assert.Contains("id=\"TreeRootNode_0_100_Chk\" onclick=\"onCheckboxClick(document.getElementById(&#39;TreeRootNode_0_100_Node&#39;),Tree_Data,&#39;TreeRootNode_0_100&#39;,this)\" checked=\"checked\"", client.Html);
		}

		[Fact]
		public void ExpandToObjectOpensItsPageAndSelectsIt()
		{
			// R4 is fourth of five, so at two a page it sits on page 2, between Previous and Next.
			Client client = new Client("BindingPage.page", "data=FolderTests.Store&leaf=1&pageSize=2&expand=114&select=1");
			Assert.Equal("My Folders, Favorites, Inbox, Public Folders, Alpha, Big, Previous, R3, R4, Next, My Groups, Team folder", client.Nodes);
			Assert.Contains("value=\"TreeRootNode_0_101_114\"", client.Html);

			client = new Client("BindingPage.page", "data=FolderTests.Store&leaf=1&expand=31&select=1");
			Assert.StartsWith("My Folders, Favorites, Kept, Kept report, Inbox", client.Nodes);
			Assert.Contains("value=\"TreeRootNode_MyFolders_11_30_31\"", client.Html);
		}

		[Fact]
		public void ExpandToObjectMissingFromTheCachedPageRefreshesWhenAsked()
		{
			Client client = new Client("BindingPage.page", "data=FolderTests.Store&type=Public&leaf=1&pageSize=2");
			client.PostBack("Tree", "p_TreeRootNode_0");
			client.PostBack("Tree", "p_TreeRootNode_0_101");
			client.Query = "data=FolderTests.Grown&type=Public&leaf=1&pageSize=2&expand=110&select=1";
			// R0 is not on the page 1 of Big loaded earlier, so nothing is selected.
			client.Post();
			Assert.Contains("name=\"Tree_SelectedNode\" id=\"Tree_SelectedNode\" value=\"\"", client.Html);
			client.Query += "&refresh=1";
			// With refresh the page is queried again, so R0 leads, R1 follows, and R0 is selected.
			client.Post();
			Assert.Contains("Big, R0, R1, Next", client.Nodes);
			Assert.Contains("value=\"TreeRootNode_0_101_110\"", client.Html);
		}
	}
}
