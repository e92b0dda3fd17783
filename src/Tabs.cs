/*
 * Models a tree of tabs, each tab carrying its own buttons, and turns that tree into nested object
 * arrays for view state. Both collections are ArrayLists with typed indexers. Saving asks each
 * element for its own array, and loading clears the collection and rebuilds fresh elements. A Tab
 * stores its selected and default sub-tabs as indices into its own SubTabs, so the sub-tabs are
 * restored before those indices are resolved.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
	
namespace CrystalDecisions.Enterprise.WebControls
{
	public class TabCollection : ArrayList
	{
		/// <summary>
		/// Hides the ArrayList indexer only when the collection is used through this type. A
		/// non-Tab added through an ArrayList reference makes this getter throw
		/// InvalidCastException.
		/// </summary>
		public new Tab this[int index]
		{
			get { return (Tab) base[index];	}
			set { base[index] = value; }
		}

		internal object SaveViewState()
		{
			object[] result = new object[Count];
			for (int i = 0; i < Count; i++)
			{
				result[i] = this[i].SaveViewState();
			}
			return result;
		}

		/// <summary>
		/// Replaces all current contents. The state must be the object[] produced by SaveViewState;
		/// a null state throws from the foreach loop.
		/// </summary>
		internal void LoadViewState(object state)
		{
			this.Clear();
			object[] viewState = (object[]) state;
			foreach (object item in viewState)
			{
				Tab t = new Tab();
				this.Add(t);
				t.LoadViewState(item);
			}
		}
	}

	public class Tab
	{
		private	TabCollection	subTabs;
		private	TabButtonCollection	tabButtons;
		private string	text = "";
		private string	val = "";
		private string  image = "";
		private bool	enabled = true;
		private Tab		defaultSubTab = null;
		private Tab		selectedSubTab = null;
		
		
		public Tab()
		{
		}

		public Tab(string text)
		{
			this.text = text;
		}

		public Tab(string text, string val)
			: this(text)
		{
			Value = val;
		}

		public string Text
		{
			get
			{
				return this.text;
			}

			set
			{
				this.text = value;
			}
		}

		public string Value
		{
			get
			{
				return this.val;
			}

			set
			{
				this.val = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return this.enabled;
			}

			set
			{
				this.enabled = value;
			}
		}

		/// <summary>
		/// Falls back to DefaultSubTab when no sub-tab was chosen explicitly. After a save and load
		/// round trip, the fallback tab becomes an explicit selection, so a later change to
		/// DefaultSubTab no longer moves it.
		/// </summary>
		public Tab SelectedSubTab
		{
			get
			{
				if (selectedSubTab != null)
				{
					return selectedSubTab;
				}
				return DefaultSubTab;
			}
			set
			{
				this.selectedSubTab = value;
			}
		}
		
		public Tab DefaultSubTab
		{
			get
			{
				return defaultSubTab;
			}
			set
			{
				this.defaultSubTab = value;
			}
		}

		/// <summary>
		/// Created lazily. SaveViewState reads this property, so saving creates an empty collection
		/// even for a tab without sub-tabs.
		/// </summary>
		public TabCollection SubTabs
		{
			get
			{
				if (this.subTabs == null)
				{
					this.subTabs = new TabCollection();
				}
				return this.subTabs;
			}
		}

		public TabButtonCollection TabButtons
		{
			get
			{
				if (tabButtons == null)
				{
					tabButtons = new TabButtonCollection();
				}
				return tabButtons;
			}
		}
		
		public string Image
		{
			get
			{
				return this.image;
			}

			set
			{
				this.image = value;
			}
		}

		internal object SaveViewState()
		{
			// Slot order is Text, Value, Image, Enabled, selected index, default index, sub-tabs,
			// buttons, and LoadViewState reads the same positions.
			object[] state = new object[8];
			state[0] = Text;
			state[1] = Value;
			state[2] = Image;
			state[3] = Enabled;
			// IndexOf gives -1 for null or for a tab that is not in SubTabs, and loading treats a
			// negative index as "leave unset".
			state[4] = SubTabs.IndexOf(SelectedSubTab);
			state[5] = SubTabs.IndexOf(DefaultSubTab);
			state[6] = SubTabs.SaveViewState();
			state[7] = TabButtons.SaveViewState();
			return state;
		}

		internal void LoadViewState(object state)
		{
			object[] viewState = (object[]) state;
			Text = (string) viewState[0];
			Value = (string) viewState[1];
			Image = (string) viewState[2];
			Enabled = (bool) viewState[3];
			// Sub-tabs must be rebuilt before the two saved indices are used; otherwise the
			// lookups would index an empty list.
			SubTabs.LoadViewState(viewState[6]);
			TabButtons.LoadViewState(viewState[7]);
			int selectedSubTabIndex = (int) viewState[4];
			if (selectedSubTabIndex >= 0)
			{
				SelectedSubTab = SubTabs[selectedSubTabIndex];
			}
			selectedSubTabIndex = (int) viewState[5];
			if (selectedSubTabIndex >= 0)
			{
				DefaultSubTab = SubTabs[selectedSubTabIndex];
			}
		}
		
	}


	public class TabButtonCollection : ArrayList
	{
		public new TabButton this[int index]
		{
			get { return (TabButton) base[index];	}
			set { base[index] = value; }
		}
		internal object SaveViewState()
		{
			object[] result = new object[Count];
			for (int i = 0; i < Count; i++)
			{
				result[i] = this[i].SaveViewState();
			}
			return result;
		}
		internal void LoadViewState(object state)
		{
			this.Clear();
			object[] viewState = (object[]) state;
			foreach (object item in viewState)
			{
                // Adds a new button, then loads it through the typed indexer at Count-1, which is
                // the element just added.
                this.Add( new TabButton());
                this[Count-1].LoadViewState(item);
			}
		}

	}
	
	public class TabButton
	{
		private	string	text = String.Empty;
		private	string	val = String.Empty;
		private	string	customHref = String.Empty;
		private	string	customTarget = String.Empty;
		private	string	mouseOver = String.Empty;
		private	string	mouseOut = String.Empty;
		private	bool	enabled = true;

		public TabButton()
		{
		}
		public TabButton(string text)
		{
			Text = text;
		}

		public TabButton(string text, string val)
			: this(text)
		{
			Value = val;
		}

		public string Text
		{
			get
			{
				return this.text;
			}

			set
			{
				this.text = value;
			}
		}

		public string Value
		{
			get
			{
				return this.val;
			}

			set
			{
				this.val = value;
			}
		}

		public string CustomHref
		{
			get { return customHref; }
			set { customHref = value; }
		}

		public string CustomTarget
		{
			get { return customTarget; }
			set { customTarget = value; }
		}

		public string MouseOver
		{
			get { return mouseOver; }
			set { mouseOver = value; }
		}

		public string MouseOut
		{
			get { return mouseOut; }
			set { mouseOut = value; }
		}

		public bool Enabled
		{
			get
			{
				return this.enabled;
			}

			set
			{
				this.enabled = value;
			}
		}

		internal object SaveViewState()
		{
			// Unlike Tab, Enabled sits in slot 2 here, so LoadViewState must keep this exact
			// order.
			object[] state = new object[7];
			state[0] = Text;
			state[1] = Value;
			state[2] = Enabled;
			state[3] = CustomHref;
			state[4] = CustomTarget;
			state[5] = MouseOver;
			state[6] = MouseOut;
			return state;
		}

		internal void LoadViewState(object state)
		{
			object[] viewState = (object[]) state;
			Text = (string) viewState[0];
			Value = (string) viewState[1];
			Enabled = (bool) viewState[2];
			CustomHref = (string) viewState[3];
			CustomTarget = (string) viewState[4];
			MouseOver = (string) viewState[5];
			MouseOut = (string) viewState[6];
		}
	}
}
