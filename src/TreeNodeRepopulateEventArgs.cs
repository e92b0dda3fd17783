namespace CrystalDecisions.Enterprise.WebControls {
	/// <summary>
	/// Event data for a repopulate action, which carries both the node being rebuilt and the node
	/// that triggered the rebuild.
	/// </summary>
	public class TreeNodeRepopulateEventArgs : TreeNodeEventArgs
	{
		private TreeNode triggerNode;

		/// <summary>
		/// Constructor taking in the node that caused this repopulate event to happen. This overloaded constructor
		/// calls the superclass version passing in the <code>NodeEventType</code> as <code>NodeEventType.Repopulate</code>
		/// </summary>
		/// <param name="node">TreeNode being repopulated</param>
		/// <param name="triggerNode">TreeNode that caused this repopulate event to occur</param>
		public TreeNodeRepopulateEventArgs(TreeNode node, TreeNode triggerNode) : base(node, NodeEventType.Repopulate) 
		{
			// Node is the parent whose children are rebuilt. TriggerNode is the child whose link
			// was clicked, matching the 'r_' postback argument order.
			TriggerNode = triggerNode;
		}

		/// <summary>
		/// TreeNode that's actually causing this repopulation
		/// </summary>
		public TreeNode TriggerNode
		{
			get
			{
				return triggerNode;
			}
			set
			{
				triggerNode = value;
			}
		}
	}
}
