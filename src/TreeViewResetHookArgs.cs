using System;
using System.ComponentModel;

namespace CrystalDecisions.Enterprise.WebControls {
	/// <summary>
	/// This class is rendered redundant as we're getting rid of the Reset hook pattern.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class TreeViewResetHookArgs : EventArgs
	{
		/// <summary>
		/// Carries the tree and whether it may be reset. Both values are fixed at construction and
		/// exposed read-only.
		/// </summary>
		private TreeView m_treeView;
		private bool m_bCanReset;

		protected internal TreeViewResetHookArgs(TreeView treeView, bool bCanReset)
		{
			m_treeView = treeView;
			m_bCanReset = bCanReset;
		}

		public TreeView TreeView
		{
			get
			{
				return m_treeView;
			}
		}

		public bool CanReset
		{
			get
			{
				return m_bCanReset;
			}
		}
	}
}
