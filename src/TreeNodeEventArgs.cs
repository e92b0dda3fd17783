using System;

namespace CrystalDecisions.Enterprise.WebControls {
	/// <summary>
	/// Event data naming the node an action applies to and which action it is.
	/// </summary>
	public class TreeNodeEventArgs : EventArgs
	{
		private TreeNode node;
		private NodeEventType actionType;

		/// <summary>
		/// Constructor that creates a tree node event args
		/// </summary>
		/// <param name="node">Tree node</param>
		/// <param name="actionType">Value of type <code>NodeEventType</code></param>
		public TreeNodeEventArgs(TreeNode node, NodeEventType actionType)
		{
			Node = node;
			ActionType = actionType;
		}

		/// <summary>
		/// The TreeNode that raised the event
		/// </summary>
		public TreeNode Node
		{
			get
			{
				return node;
			}
			set
			{
				node = value;
			}
		}

		/// <summary>
		/// The type of node event being raised
		/// </summary>
		public NodeEventType ActionType
		{
			get
			{
				return actionType;
			}
			set
			{
				actionType = value;
			}
		}
	}
}
