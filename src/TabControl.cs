/*
 * Renders a tab strip as two HTML tables: a row of top-level tabs, then a bar holding the selected
 * tab's sub tabs and the buttons of its selected sub tab, or of the tab itself when no sub tab is
 * selected. Each clickable item links to a postback whose argument packs the tab index, an action
 * code and further indexes. RaisePostBackEvent splits that string and raises ActiveTabChanged or
 * ButtonClicked. The selected tab survives postbacks as an index in view state. Image names and
 * CSS classes get a state suffix of d, s or nothing from getStateExt.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace CrystalDecisions.Enterprise.WebControls
{
	[Designer(typeof(TabControlDesigner))]
	public class TabControl : PostAndCallBackWebControl {

		private TabCollection tabs;
		/// <summary>
		/// May hold null or a tab no longer in Tabs; the SelectedTab getter covers both cases.
		/// </summary>
		private Tab selectedTab;
		/// <summary>
		/// Joined with a slash to image names such as tabl, tabm, tabr, tabempty and sbuttonl,
		/// sbuttonm, sbuttonr, each followed by the state suffix and .gif.
		/// </summary>
		private string imagesFolderUrl = "";
		/// <summary>
		/// The prefixes get the getStateExt suffix appended, so a prefix of tab yields the classes
		/// tab, tabs and tabd.
		/// </summary>
		private string tabCssPrefix = "";
		private string subTabCssPrefix = "";
		private string tabButtonCssPrefix = "";
		private	Color tabBarBackColor = Color.White;

		public TabControl() {
		}

		[Browsable(false)]
		public TabCollection Tabs {
			get {
				if (tabs == null) {
					tabs = new TabCollection();
				}
				return tabs;
			}
		}

		[Browsable(false)]
		public Tab SelectedTab {
			get {
				// When the stored tab is not in the collection, the first tab stands in, or null
				// if the collection is empty. The field itself is left unchanged.
				if (!Tabs.Contains(selectedTab)) {
					if (Tabs.Count > 0)
						return Tabs[0];
					else
						return null;
				}
				return selectedTab;
			}
			set {
				selectedTab = value;
			}
		}

		[ Category("Appearance"), Description("The folder in which the various images (e.g. tabl.gif) reside"), Bindable(true) ]
		public string ImagesFolderUrl {
			get {
				return imagesFolderUrl;
			}
			set {
				imagesFolderUrl = value;
			}
		}

		[ Category("Appearance"), Description("The css class prefix for a tab ('s', 'd' and '' must be abled to be appended)"), Bindable(true) ]
		public string TabCssPrefix {
			get {
				return tabCssPrefix;
			}
			set {
				tabCssPrefix = value;
			}
		}

		[ Category("Appearance"), Description("The css class prefix for a subTab ('s', 'd' and '' must be abled to be appended)"), Bindable(true) ]
		public string SubTabCssPrefix {
			get {
				return subTabCssPrefix;
			}
			set {
				subTabCssPrefix = value;
			}
		}

		[ Category("Appearance"), Description("The css class prefix for a tabButton ('s', 'd' and '' must be abled to be appended)"), Bindable(true) ]
		public string TabButtonCssPrefix {
			get {
				return tabButtonCssPrefix;
			}
			set {
				tabButtonCssPrefix = value;
			}
		}

		[ Category("Appearance"), Description("The color to appear behind the sub tabs and tab buttons"), Bindable(true) ]
		public Color TabBarBackColor {
			get {
				return tabBarBackColor;
			}
			set {
				tabBarBackColor = value;
			}
		}

		private	TabEventHandler ActiveTabChangedDelegate = null;
		[ Category("Behaviour"), Description("Raised when a Tab or Subtab is clicked") ]
		public event TabEventHandler ActiveTabChanged {
			add {
				ActiveTabChangedDelegate += value;
			}
			remove {
				ActiveTabChangedDelegate -= value;
			}
		}

		public void OnActiveTabChanged(TabEventArgs e) {
			// Set before the handlers run so they see the new selection, and so a later
			// SaveViewState stores this tab's index.
			SelectedTab = e.Tab;
			if (ActiveTabChangedDelegate != null) {
				this.ActiveTabChangedDelegate(this,e);
			}
		}

		private	TabButtonEventHandler ButtonClickedDelegate = null;
		[ Category("Behaviour"), Description("Raised when a TabButton is clicked") ]
		public event TabButtonEventHandler ButtonClicked {
			add {
				ButtonClickedDelegate += value;
			}
			remove {
				ButtonClickedDelegate -= value;
			}
		}

		public void OnButtonClicked(TabButtonEventArgs e) {
			if (ButtonClickedDelegate != null) {
				this.ButtonClickedDelegate(this,e);
			}
		}

		protected override void RenderContents(HtmlTextWriter writer) {
			// With no tabs nothing is rendered. This also guarantees SelectedTab is non-null in
			// the render methods below, which dereference it without checks.
			if (Tabs.Count == 0) {
				return;
			}

			RenderTabs(writer);
			RenderTabBar(writer);
		}


		private void RenderTabBar(HtmlTextWriter writer) {
			// One row: a spacer cell, the sub tabs, an empty 100% cell that pushes the buttons to
			// the right, the buttons, then a trailing spacer.
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding,"0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing,"2");
			writer.AddAttribute(HtmlTextWriterAttribute.Border,"0");
			writer.AddAttribute(HtmlTextWriterAttribute.Width,"100%");
			// ToArgb printed as eight hex digits puts alpha first; Substring(2) drops the alpha byte.
			// Example: White is ffffffff and becomes #ffffff.
			writer.AddAttribute(HtmlTextWriterAttribute.Style,"background-color:#" + TabBarBackColor.ToArgb().ToString("x8").Substring(2));
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			//render sub tab separator
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();

			RenderSubTabs(writer);

			writer.AddAttribute(HtmlTextWriterAttribute.Width,"100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.RenderEndTag();

			RenderTabButtons(writer);
					
			//render button separator
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// HtmlTextWriter queues attributes for the next RenderBeginTag, so width and height
			// land on the img, not on the td already opened.
			writer.AddAttribute(HtmlTextWriterAttribute.Width,"5");
			writer.AddAttribute(HtmlTextWriterAttribute.Height,"0");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();
			writer.RenderEndTag();

			writer.RenderEndTag();
			writer.RenderEndTag();
		}


		private void RenderSubTabs(HtmlTextWriter writer) {
			foreach (Tab subTab in SelectedTab.SubTabs) {
				writer.AddAttribute(HtmlTextWriterAttribute.Class,SubTabCssPrefix + getStateExt(subTab));
				writer.AddAttribute(HtmlTextWriterAttribute.Valign,"middle");
				writer.AddAttribute(HtmlTextWriterAttribute.Nowrap,"true");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				// The currently selected sub tab and disabled sub tabs show plain text. Others
				// post back i_1_j; for example, the third sub tab of the second tab posts 1_1_2.
				if (subTab.Enabled && subTab != SelectedTab.SelectedSubTab) {
					writer.AddAttribute(HtmlTextWriterAttribute.Href,
						GetPostBackClientHyperlink("'" + Tabs.IndexOf(SelectedTab) + "_1_" + SelectedTab.SubTabs.IndexOf(subTab) + "'"));
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(subTab.Text);
					writer.RenderEndTag();
				} else {
					writer.Write(subTab.Text);
				}
				writer.RenderEndTag();

				//render seperator
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddAttribute(HtmlTextWriterAttribute.Width,"5");
				writer.AddAttribute(HtmlTextWriterAttribute.Height,"0");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
		}

		private void RenderTabButtons(HtmlTextWriter writer) {
			writer.AddAttribute(HtmlTextWriterAttribute.Align,"right");
			writer.AddAttribute(HtmlTextWriterAttribute.Nowrap,"true");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding,"0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing,"0");
			writer.AddAttribute(HtmlTextWriterAttribute.Border,"0");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			writer.AddAttribute(HtmlTextWriterAttribute.Valign,"center");
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);		//row contains all buttons - can use HTML tables
			// Buttons come from the selected sub tab when there is one, else from the selected
			// tab. The argument code tells RaisePostBackEvent which of the two to look in.
			Tab buttonBarTab = SelectedTab;
			string tabButtonArgumentCode;
			if (SelectedTab.SelectedSubTab ==  null) {
				tabButtonArgumentCode = "_2_";
			} else {
				buttonBarTab = SelectedTab.SelectedSubTab;
				//the index always shows that the button is from a subTab; cannot mean that a button from mainTab
				tabButtonArgumentCode = "_3_" + SelectedTab.SubTabs.IndexOf(buttonBarTab) + "_";
			}
			foreach (TabButton tabButton in buttonBarTab.TabButtons) {
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				// Each button takes three cells: a left cap image, a middle cell with the text
				// over a tiled background, and a right cap image. A disabled button uses the d
				// images, for example sbuttonld.gif.
				writer.AddAttribute(HtmlTextWriterAttribute.Src,ImagesFolderUrl + "/sbuttonl" + getStateExt(tabButton) + ".gif");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
				writer.RenderEndTag();

				writer.AddAttribute(HtmlTextWriterAttribute.Background,ImagesFolderUrl + "/sbuttonm" + getStateExt(tabButton) + ".gif");
				writer.AddAttribute(HtmlTextWriterAttribute.Align,"middle");
				writer.AddAttribute(HtmlTextWriterAttribute.Nowrap,"true");
				writer.AddAttribute(HtmlTextWriterAttribute.Class,TabButtonCssPrefix + getStateExt(tabButton));
				writer.RenderBeginTag(HtmlTextWriterTag.Td);

				// A Div is need to force a block mode for showing the colored border
				writer.AddAttribute(HtmlTextWriterAttribute.Class,TabButtonCssPrefix + getStateExt(tabButton));
				if (tabButton.MouseOver.Length > 0)
					writer.AddAttribute("onMouseOver",tabButton.MouseOver);
				if (tabButton.MouseOut.Length > 0)
					writer.AddAttribute("onMouseOut",tabButton.MouseOut);

				writer.RenderBeginTag("div ");
                
				if (tabButton.Enabled) {
				    
					// Without a CustomHref the argument is tab index, code and button index, for
					// example 0_2_1 for the tab's own buttons or 0_3_2_1 for a sub tab's. A
					// CustomHref replaces this postback link entirely.
					if (tabButton.CustomHref.Length == 0) {
						writer.AddAttribute(HtmlTextWriterAttribute.Href,
							GetPostBackClientHyperlink("'" + Tabs.IndexOf(SelectedTab) + tabButtonArgumentCode + buttonBarTab.TabButtons.IndexOf(tabButton) + "'"));
					} else {
						writer.AddAttribute(HtmlTextWriterAttribute.Href,tabButton.CustomHref);
					}

					if (tabButton.CustomTarget.Length > 0) {
						writer.AddAttribute(HtmlTextWriterAttribute.Target,tabButton.CustomTarget);
					}

					writer.RenderBeginTag(HtmlTextWriterTag.A);
				}
				writer.Write(tabButton.Text);
				// The anchor was opened only for enabled buttons, so it is closed under the same
				// test to keep the tags balanced.
				if (tabButton.Enabled) {
					writer.RenderEndTag();
				}
				writer.RenderEndTag();

				writer.RenderEndTag();

				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddAttribute(HtmlTextWriterAttribute.Src,ImagesFolderUrl + "/sbuttonr" + getStateExt(tabButton) + ".gif");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
				writer.RenderEndTag();

				//render seperator
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddAttribute(HtmlTextWriterAttribute.Width,"5");
				writer.AddAttribute(HtmlTextWriterAttribute.Height,"0");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		private void RenderTabs(HtmlTextWriter writer) {
			
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding,"0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing,"0");
			writer.AddAttribute(HtmlTextWriterAttribute.Border,"0");
			writer.AddAttribute(HtmlTextWriterAttribute.Width,"100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			// A leading 5-pixel spacer over the tabempty background. A matching filler cell after
			// the tabs stretches to fill the remaining width.
			writer.AddAttribute(HtmlTextWriterAttribute.Background,ImagesFolderUrl + "/tabempty.gif");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.AddAttribute(HtmlTextWriterAttribute.Width,"5");
			writer.AddAttribute(HtmlTextWriterAttribute.Height,"0");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag();
			writer.RenderEndTag();

			// Reads the field directly; the Tabs getter already created it when RenderContents
			// checked the count.
			foreach (Tab tab in tabs) {
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				// This border attribute is queued for the img opened next, not for the td.
				writer.AddAttribute(HtmlTextWriterAttribute.Border,"0");
				writer.AddAttribute(HtmlTextWriterAttribute.Src,ImagesFolderUrl + "/tabl" + getStateExt(tab) + ".gif");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
				writer.RenderEndTag();

				writer.AddAttribute(HtmlTextWriterAttribute.Class,TabCssPrefix + getStateExt(tab));
				writer.AddAttribute(HtmlTextWriterAttribute.Valign,"middle");
				writer.AddAttribute(HtmlTextWriterAttribute.Background,ImagesFolderUrl + "/tabm" + getStateExt(tab) + ".gif");
				writer.AddAttribute(HtmlTextWriterAttribute.Nowrap,"true");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddAttribute(HtmlTextWriterAttribute.Class,TabCssPrefix + getStateExt(tab));
				// A Div is need to force a block mode for showing the colored border
				writer.RenderBeginTag("div ");

				bool linkOpened = false;
				if (tab.Enabled) {
					// Tabs other than the selected one link to i_0. The selected tab also links
					// when it has a selected sub tab but no DefaultSubTab. Clicking it then posts
					// i_0, which clears the sub tab selection and brings back the tab's own
					// buttons.
					if (tab != SelectedTab || (tab.DefaultSubTab == null && tab.SelectedSubTab != null)) {
						writer.AddAttribute(HtmlTextWriterAttribute.Href,GetPostBackClientHyperlink("'" + Tabs.IndexOf(tab) + "_0'"));
						writer.RenderBeginTag(HtmlTextWriterTag.A);
						linkOpened = true;
					} 
				} 

				writer.Write(tab.Text + "&nbsp;");
				if (tab.Image.Length > 0) {
					writer.AddAttribute(HtmlTextWriterAttribute.Align,"absmiddle");
					writer.AddAttribute(HtmlTextWriterAttribute.Border,"0");
					writer.AddAttribute(HtmlTextWriterAttribute.Src,tab.Image);
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
				}

				// Closes the anchor only when one was opened above, so the tags stay balanced.
				if (linkOpened) {
					writer.RenderEndTag();
				}

				writer.RenderEndTag();
				writer.RenderEndTag();

				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddAttribute(HtmlTextWriterAttribute.Border,"0");
				writer.AddAttribute(HtmlTextWriterAttribute.Src,ImagesFolderUrl + "/tabr" + getStateExt(tab) + ".gif");
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
				writer.RenderEndTag();
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Background,ImagesFolderUrl + "/tabempty.gif");
			writer.AddAttribute(HtmlTextWriterAttribute.Width,"100%");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.Write("&nbsp;");
			writer.RenderEndTag();

			writer.RenderEndTag();
			writer.RenderEndTag();
		}

		/// <summary>
		/// The selected tab is stored by index, with the base control's state and the collection's
		/// own state. An empty collection stores -1.
		/// </summary>
		protected override object SaveViewState() {
			object[] result = new object[2];
			result[0] = Tabs.IndexOf(SelectedTab);
			result[1] = base.SaveViewState();
			return new Pair(result,Tabs.SaveViewState());
		}

		protected override void LoadViewState(object savedState) {
			object[] myState = (object[]) ((Pair)savedState).First;
			// The collection must be loaded before the saved index is looked up in it.
			base.LoadViewState(myState[1]);
			Tabs.LoadViewState(((Pair)savedState).Second);
			// A saved -1 becomes null, which the SelectedTab getter turns back into the first tab,
			// if there is one.
			SelectedTab = (int) (myState[0]) >= 0 ? Tabs[(int) (myState[0])] : null;
		}

		protected override void RaisePostBackEvent(string arg) {
			// Argument forms are i_0 to select tab i and clear its sub tab, i_1_j to select sub
			// tab j, i_2_k for button k of tab i, and i_3_j_k for button k of the selected sub
			// tab. A string outside these forms makes int.Parse or an indexer throw. Unknown codes
			// fall through and do nothing.
			string[] allArgs = arg.Split('_');
			Tab currentTab = Tabs[int.Parse(allArgs[0])];

			switch (int.Parse(allArgs[1])) {
				case 0:	currentTab.SelectedSubTab = null;
						OnActiveTabChanged(new TabEventArgs(currentTab));
						break;
				case 1:  currentTab.SelectedSubTab = currentTab.SubTabs[int.Parse(allArgs[2])];
						OnActiveTabChanged(new TabEventArgs(currentTab));
						break;
				case 2:  OnButtonClicked(new TabButtonEventArgs(currentTab.TabButtons[int.Parse(allArgs[2])],currentTab));
						break;
				// Position 2, the sub tab index, is not read here; the button is taken from the
				// tab's current SelectedSubTab.
				case 3:  OnButtonClicked(new TabButtonEventArgs(currentTab.SelectedSubTab.TabButtons[int.Parse(allArgs[3])],currentTab));
						break;

			}
		}

		/// <summary>
		/// Returns d for disabled, s for the selected tab or its selected sub tab, and an empty
		/// string otherwise. The disabled test comes first, so a disabled selected tab gets d.
		/// SelectedTab must not be null here, which holds because rendering stops early when there
		/// are no tabs.
		/// </summary>
		private string getStateExt(Tab tab) {
			if (!tab.Enabled) {
				return "d";
			} else if (tab == SelectedTab) {
				return "s";
			} else if (tab == SelectedTab.SelectedSubTab) {
				return "s";
			} else {
				return "";
			}
		}

		/// <summary>
		/// Buttons have no selected state, only disabled or normal.
		/// </summary>
		private string getStateExt(TabButton tabButton) {
			if (!tabButton.Enabled) {
				return "d";
			} else {
				return "";
			}
		}
	}

}
