/*
 * Serves as the top of a tree: a node bound to its TreeView with ID "RootNode" and depth -1, so
 * top-level children get depth 0 and build their UniqueIDs on its own.
 */
using System.ComponentModel;
using System.Drawing.Design;
using CrystalDecisions.Enterprise;

namespace CrystalDecisions.Enterprise.WebControls 
{
	public class TreeRootNode : TreeNode
	{
		internal TreeRootNode(TreeView inTreeView) : base()
		{
			TreeView = inTreeView;
			parent = null;
			m_id = "RootNode";
		}

		public override int Depth 
		{
			get 
			{
				return -1;  // Root is at level -1
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string UniqueID
		{
			get
			{
				// No separator is added here, so a view whose UniqueID is "tv" gives "tvRootNode",
				// and a child with ID "a" gives "tvRootNode_a".
				return TreeView.UniqueID + m_id;
			}
		}
	}
}
