<%@ Page Language="C#" %>
<%@ Register TagPrefix="wc" Namespace="CrystalDecisions.Enterprise.WebControls" Assembly="WebControls" %>
<%@ Import Namespace="System.Globalization" %>
<%@ Import Namespace="CrystalDecisions.Enterprise" %>
<%@ Import Namespace="CrystalDecisions.Enterprise.WebControls" %>
<%@ Import Namespace="CrystalDecisions.Enterprise.WebControls.Bindings" %>
<script runat="server">
	// The repository stand-in (stubs/), filled once per application with the example's data.
	static readonly InfoStore Store = Fill();
	const int UserId = 10;

	static InfoStore Fill()
	{
		InfoStore store = new InfoStore();
		InfoObject user = new InfoObject(UserId, 19, "CrystalEnterprise.User", "Alice");
		user.Properties.Add("SI_USERGROUPS", new int[] { 20 });
		store.Add(user);
		InfoObject group = new InfoObject(20, 19, "CrystalEnterprise.UserGroup", "Analysts");
		group.Properties.Add("UserGroup-Folder", new int[] { 21 });
		store.Add(group);
		store.Add(new InfoObject(21, 20, "CrystalEnterprise.Folder", "Analysts' folder"));
		store.Add(new InfoObject(11, UserId, "CrystalEnterprise.FavoritesFolder", "Favorites"));
		store.Add(new InfoObject(12, UserId, "CrystalEnterprise.Inbox", "Inbox"));
		store.Add(new InfoObject(13, UserId, "CrystalEnterprise.PersonalCategory", "Personal Categories"));
		store.Add(new InfoObject(14, 13, "CrystalEnterprise.PersonalCategory", "To read"));
		store.Add(new InfoObject(46, 45, "CrystalEnterprise.Category", "Finance"));
		store.Add(new InfoObject(47, 45, "CrystalEnterprise.Category", "Sales"));
		store.Add(new InfoObject(100, 0, "CrystalEnterprise.Folder", "Finance reports"));
		store.Add(new InfoObject(101, 0, "CrystalEnterprise.Folder", "Sales reports"));
		store.Add(new InfoObject(102, 0, "CrystalEnterprise.Folder", "Archive"));
		store.Add(new InfoObject(110, 100, "CrystalEnterprise.Report", "Balance sheet"));
		CategoryContent report = new CategoryContent(111, 101, "CrystalEnterprise.Report", "Quarterly sales");
		report.Properties.Add("SI_CORPORATE_CATEGORIES", new int[] { 47 });
		report.Properties.Add("SI_PERSONAL_CATEGORIES", new int[] { 14 });
		store.Add(report);
		for (int i = 1; i <= 7; i++)
			store.Add(new InfoObject(120 + i, 102, "CrystalEnterprise.Report", "Archived report " + i));
		return store;
	}

	void Page_Load(object sender, EventArgs e)
	{
		Identity identity = new Identity(Store, UserId);
		FolderTreeViewBinding folders = new FolderTreeViewBinding(FolderTree, identity, CultureInfo.CurrentUICulture, "images/");
		folders.TreeType = TreeType.Full;
		folders.ShowLeafNodes = true;
		folders.PageSize = 3;
		CategoryTreeViewBinding categories = new CategoryTreeViewBinding(CategoryTree, identity, CultureInfo.CurrentUICulture, "images/");
		categories.ShowCheckboxes = true;
		categories.SetInitiallyCheckedCategories(111);

		FolderTree.SelectedNodeChanged += FolderTree_SelectedNodeChanged;
		Tabs.ActiveTabChanged += Tabs_ActiveTabChanged;
		Tabs.ButtonClicked += Tabs_ButtonClicked;
		if (!IsPostBack)
		{
			Tab foldersTab = new Tab("Folders");
			foldersTab.SubTabs.Add(new Tab("Recent"));
			foldersTab.TabButtons.Add(new TabButton("Help"));
			Tabs.Tabs.Add(foldersTab);
			Tabs.Tabs.Add(new Tab("Categories"));
		}
		ShowTreeOf(Tabs.SelectedTab);
	}

	void ShowTreeOf(Tab tab)
	{
		FolderTree.Visible = tab.Text == "Folders";
		CategoryTree.Visible = !FolderTree.Visible;
	}

	void Tabs_ActiveTabChanged(object sender, TabEventArgs e)
	{
		ShowTreeOf(e.Tab);
		Message.Text = "Tab: " + e.Tab.Text;
	}

	void Tabs_ButtonClicked(object sender, TabButtonEventArgs e)
	{
		Message.Text = "Button: " + e.TabButton.Text;
	}

	void FolderTree_SelectedNodeChanged(object sender, EventArgs e)
	{
		Message.Text = "Selected: " + FolderTree.SelectedNode.Text + " (" + FolderTree.SelectedNode.Value + ")";
	}

	void ShowChecked_Click(object sender, EventArgs e)
	{
		Message.Text = "Checked: " + string.Join(", ", CheckedTexts(CategoryTree.Nodes).ToArray());
	}

	static System.Collections.Generic.List<string> CheckedTexts(CrystalDecisions.Enterprise.WebControls.TreeNodeCollection nodes)
	{
		System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
		for (int i = 0; i < nodes.Count; i++)
		{
			if (nodes[i].Checked)
				texts.Add(nodes[i].Text);
			texts.AddRange(CheckedTexts(nodes[i].ChildNodes));
		}
		return texts;
	}
</script>
<html>
<body>
<form id="Form1" runat="server">
	<wc:TabControl id="Tabs" runat="server" ImagesFolderUrl="images" />
	<wc:TreeView id="FolderTree" runat="server" LineImagesFolderUrl="images" />
	<wc:TreeView id="CategoryTree" runat="server" LineImagesFolderUrl="images" />
	<wc:CMCButton id="ShowChecked" runat="server" Text="Show checked categories" OnClick="ShowChecked_Click" />
	<a href="javascript:refreshTree('FolderTree')">Refresh folders</a>
	<p><asp:Label id="Message" runat="server" /></p>
</form>
</body>
</html>
