/*
 * Builds the design-surface preview: it replaces the control's tabs with sample enabled, disabled
 * and selected tabs, sub tabs and buttons. It then renders the control into a string and returns
 * that markup.
 */
using System.Web.UI;
using System.Web.UI.Design;
using System.IO;
using System.ComponentModel;
using System.Web.UI.Design.WebControls;

namespace CrystalDecisions.Enterprise.WebControls {
	public class TabControlDesigner : ControlDesigner {

		TabControl tc;

		public override string GetDesignTimeHtml() {
          
			StringWriter sw = new StringWriter();
			HtmlTextWriter tw = new HtmlTextWriter(sw);
 
			tc = (TabControl) Component;

			//add dummy content for design-time rendering purposes
			tc.Tabs.Clear();
			tc.Tabs.Add(new Tab("Active Tab"));
			tc.Tabs[0].SubTabs.Add(new Tab("Active Sub Tab"));
			tc.Tabs[0].SubTabs.Add(new Tab("Disabled Sub Tab"));
			tc.Tabs[0].SubTabs.Add(new Tab("Enabled SubTab"));
			tc.Tabs[0].SubTabs[1].Enabled = false;
			tc.Tabs[0].SelectedSubTab = tc.Tabs[0].SubTabs[0];
			tc.Tabs[0].TabButtons.Add(new TabButton("Disabled Button"));
			tc.Tabs[0].TabButtons.Add(new TabButton("Enabled Button"));
			tc.Tabs[0].TabButtons[0].Enabled = false;
			tc.Tabs.Add(new Tab("Disabled Tab"));
			tc.Tabs[1].Enabled = false;
			tc.Tabs.Add(new Tab("Enabled Tab"));

			tc.RenderControl(tw);
			return sw.ToString();
		}
	}

}
