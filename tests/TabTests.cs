/*
 * Drives a TabControl through the test client. TabsPage fills three tabs on the first request
 * only, with sub-tabs and buttons under the first tab, and logs each tab change and button click
 * to the page's Log label. The tests post back event arguments, then check the rendered HTML and
 * the log of that single request.
 */
using System;
using CrystalDecisions.Enterprise.WebControls;
using Xunit;

namespace WebControls.Tests
{
	public class TabsPage : TestPage
	{
		TabControl tabs = new TabControl { ID = "Tabs", ImagesFolderUrl = "img" };

		protected override void Build()
		{
			Form1.Controls.Add(tabs);
			// SelectedSubTab is null when no sub-tab is picked, so selecting Settings logs "Tab
			// Settings/;".
			tabs.ActiveTabChanged += (s, e) => Say("Tab " + e.Tab.Text + "/" + (e.Tab.SelectedSubTab == null ? "" : e.Tab.SelectedSubTab.Text));
			tabs.ButtonClicked += (s, e) => Say("Button " + e.TabButton.Text + " of " + e.Tab.Text);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The tabs are built only on the first request, so every later request relies on the
			// control restoring them from its saved state; the bare Post calls in the tests check
			// this.
			if (IsPostBack)
				return;
			Tab reports = new Tab("Reports");
			reports.SubTabs.Add(new Tab("Mine"));
			reports.SubTabs.Add(new Tab("Hidden") { Enabled = false });
			reports.TabButtons.Add(new TabButton("New"));
			reports.TabButtons.Add(new TabButton("Help") { CustomHref = "help.html" });
			reports.TabButtons.Add(new TabButton("Delete") { Enabled = false });
			reports.SubTabs[0].TabButtons.Add(new TabButton("Share"));
			tabs.Tabs.Add(reports);
			tabs.Tabs.Add(new Tab("Settings"));
			tabs.Tabs.Add(new Tab("Admin") { Enabled = false });
		}
	}

	public class TabTests
	{
		[Fact]
		public void TabsSelectRaiseEventsAndSurvivePostbacks()
		{
			Client client = new Client("TabsPage.page", "");
			Assert.Contains("Reports&nbsp;", client.Html);
			Assert.Contains(">Mine</a>", client.Html);
			Assert.Contains(">New</a>", client.Html);
			Assert.Contains("href=\"help.html\">Help</a>", client.Html);

			// Going by the logs expected here, "1_0" selects the second tab, "0_2_0" clicks the
			// first button of the first tab, and "0_1_0" picks its first sub-tab.
			client.PostBack("Tabs", "1_0");
			Assert.Equal("Tab Settings/;", client.Log);
			Assert.Contains("&#39;0_0&#39;)\">Reports&nbsp;", client.Html);
			Assert.DoesNotContain(">New</a>", client.Html);
			client.Post();
			Assert.Contains("&#39;0_0&#39;)\">Reports&nbsp;", client.Html);

			client.PostBack("Tabs", "0_0");
			client.PostBack("Tabs", "0_2_0");
			Assert.Equal("Button New of Reports;", client.Log);
			Assert.Contains("href=\"help.html\">Help</a>", client.Html);
		}

		[Fact]
		public void SubTabButtonsAndDisabledItems()
		{
			Client client = new Client("TabsPage.page", "");
			// Disabled sub-tabs, tabs and buttons are expected to render as plain text with no
			// postback link.
			Assert.Contains(">Hidden</td>", client.Html);
			Assert.Contains("\t\t\t\tAdmin&nbsp;\n", client.Html);
			Assert.Contains("\t\t\t\t\t\tDelete\n", client.Html);
			Assert.Contains("src=\"img/sbuttonld.gif\"", client.Html);

			client.PostBack("Tabs", "0_1_0");
			Assert.Equal("Tab Reports/Mine;", client.Log);
			Assert.Contains("CrystalWebControl_doPostBack(&#39;Tabs&#39;,&#39;0_3_0_0&#39;)\">Share</a>", client.Html);
			Assert.DoesNotContain(">New</a>", client.Html);
			client.Post();
			client.PostBack("Tabs", "0_3_0_0");
			Assert.Equal("Button Share of Reports;", client.Log);
			// a click on the selected tab goes back to its own buttons
			client.PostBack("Tabs", "0_0");
			Assert.Contains(">New</a>", client.Html);
		}
	}
}
