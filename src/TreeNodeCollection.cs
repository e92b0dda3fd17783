using System;
using System.Collections;

namespace CrystalDecisions.Enterprise.WebControls 
{
	/// <summary>
	/// An ordered child list of one node. Add and Remove keep each child's parent and TreeView
	/// links in step with the list.
	/// </summary>
	public class TreeNodeCollection
	{
		private TreeNode parent;
		private TreeView treeView;
		private ArrayList nodes = new ArrayList();
		private Hashtable idToNodeMap = null;

		public TreeNodeCollection(TreeNode parent, TreeView treeView)
		{
			if(parent == null)
				throw new System.InvalidOperationException("No parent given to constructor");
			
			if(treeView == null)
				throw new System.InvalidOperationException("No TreeView given to constructor");

			this.parent = parent;
			this.treeView = treeView;
		}

		public TreeNode this[int index]
		{
			get 
			{
				return (TreeNode)nodes[index];
			}
		}
		
		public TreeNode this[string index] 
		{
			get 
			{
				TreeNode node = null;
						
				// The id map is built lazily on the first lookup by id and kept in step by Add and
				// Remove afterwards. If two children share an ID, building it throws from
				// Hashtable.Add. An unknown id returns null.
				if(idToNodeMap == null)
				{
					idToNodeMap = new Hashtable(nodes.Count);

					foreach(TreeNode n in nodes)
					{
						idToNodeMap.Add(n.ID, n);
						
						if(n.ID.Equals(index))
							node = n;
					}
				}
		
				if(node != null)
				{
					return node;
				}
				else
				{
					return (TreeNode)idToNodeMap[index];
				}
	
			}
		}

		public int Count
		{
			get
			{
				return (nodes.Count);
			}
		}

		public void Add(TreeNode treeNode)
		{
			if(treeNode == null)
			{
				return;
			}

			// A node lives in one collection at a time, so it is detached from its previous parent
			// first.
			if(treeNode.Parent != null)
			{
				treeNode.Parent.ChildNodes.Remove(treeNode);
			}

			treeNode.parent = parent;
			treeNode.TreeView = treeView;

			nodes.Add(treeNode);
			
			if(idToNodeMap != null)
			{
				idToNodeMap.Add(treeNode.ID, treeNode);
			}
		}

		public void Remove(TreeNode treeNode)
		{
			if(IndexOf(treeNode) == -1)
			{
				return;
			}

			treeNode.parent = null;
			treeNode.TreeView = null;
			nodes.Remove(treeNode);
			
			if(idToNodeMap != null)
			{
				idToNodeMap.Remove(treeNode.ID);
			}
		}

		public int IndexOf(TreeNode node)
		{
			return (nodes.IndexOf(node));
		}

		public void Clear()
		{
			foreach(TreeNode n in nodes)
			{
				n.parent = null;
				n.TreeView = null;
			}
			nodes.Clear();

			if(idToNodeMap != null)
			{
				idToNodeMap.Clear();
				idToNodeMap = null;
			}
		}

		internal void Render(System.Web.UI.HtmlTextWriter writer)
		{
			for (int i = 0; i < Count; i++)
			{
				((TreeNode)nodes[i]).Render(writer);
			}
		}

		

		internal object SaveViewState()
		{
			object[] saveState;
			
				// One entry per child, with each child's subtree included recursively.
				saveState = new object[nodes.Count];
				
				for(int i=0;i<saveState.Length;i++)
					saveState[i] = ((TreeNode)nodes[i]).SaveViewState(false);

			return saveState;
		}

/// <summary>
		/// Adds the TreeNodes corresponding to the node ids passed in to the the right places under the given node
		/// </summary>
		/// <param name="savedState">Nodeids to restore</param>
		internal void LoadViewState(object savedState) 
		{
			// Clear out the existing nodes in the collection first
			Clear();

			object[] values = (object[])savedState;
			for (int i = 0; i <values.Length; i++)
			{					
				// Create a new node object. This node as it is created would be initialized with
				// the savestate values it was created with, thus maintaining the node.Expanded and 
				// node.PopulateOnDemand states. So nothing is really required to be done here.
				TreeNode newNode = new TreeNode();
				// The constructor rejects a null parent, so the Add branch below is never reached.
				if (parent != null)
				{
					// This is the main node which needs to be expanded. So add the new node to 
					// the node's children
					parent.ChildNodes.Add(newNode);
				}
				else
				{
					// The parent is null. So we're loading everything from a fresh state
					Add(newNode);
				}

				// State is loaded after the node is added, because LoadViewState reaches
				// ChildNodes and that needs TreeView to be set.
				newNode.LoadViewState(values[i]);
			}
		}
	}
}
