/*
 * Event data for the tab control: TabEventArgs carries the tab that became active, and
 * TabButtonEventArgs adds the clicked button alongside its top-level tab.
 */
using System;

namespace CrystalDecisions.Enterprise.WebControls {
	public class TabEventArgs : EventArgs {

		private Tab tab;

		public TabEventArgs(Tab tab) {
			this.Tab = tab;
		}

		public Tab Tab {
			get {
				return tab;
			}
			set {
				tab = value;
			}
		}
	}

	public class TabButtonEventArgs : TabEventArgs {
		private TabButton tabButton;

		public TabButtonEventArgs(TabButton tabButton,Tab tab) : base(tab) {
			this.TabButton = tabButton;
		}

		public TabButton TabButton {
			get {
				return tabButton;
			}
			set {
				tabButton = value;
			}
		}
	}

}
