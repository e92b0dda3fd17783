/*
 * Builds a design-time HTML preview of a TreeView, and declares related enums and delegates.
 * GetDesignTimeHtml takes the designed component as a TreeView and opens its tag. It then runs six
 * stages in order: each calls UpdateTree to change the shared node collection and renders the
 * nodes, so six tree states appear one after another inside a single tag. Later stages depend on
 * nodes built by earlier ones.
 */
namespace CrystalDecisions.Enterprise.WebControls
{
    using System;
    using System.Web.UI;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.IO;
    using CrystalDecisions.Enterprise;
    using System.Web.UI.Design;
    using System.Drawing.Design;

    public class TreeViewDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            // Output goes into a string writer so the whole preview can be returned as one HTML
            // string.
            StringWriter sw = new StringWriter();
            HtmlTextWriter tw = new HtmlTextWriter(sw);
            // Kept in a field so UpdateTree changes this same instance; its nodes are left in the
            // stage 5 state afterwards.
            tv = (TreeView)Component;

            tv.RenderBeginTag(tw);
            // The order matters: each stage builds on the nodes left by the one before, and every
            // state is rendered.
            for (int stage = 0; stage < 6; stage++)
            {
                UpdateTree(stage);
                tv.Nodes.Render(tw);
            }
            tv.RenderEndTag(tw);

            return sw.ToString();
        }

        protected override String GetErrorDesignTimeHtml(Exception e)
        {
            // Shows the full exception text in the designer.
            return e.ToString();
        }

        void UpdateTree(int stage)
        {
            if (stage == 0)
            {
                tv.Nodes.Clear();
                tv.Nodes.Add(new TreeNode(null, "dash.gif", null));
            }
            else if (stage == 1)
            {
                tv.Nodes[0].Text = "dashplus.gif";
                tv.Nodes[0].ChildNodes.Add(new TreeNode(null, "<---Node Indent", null));
            }
            else if (stage == 2)
            {
                tv.Nodes[0].Text = "dashminus.gif";
                tv.Nodes[0].Expanded = true;
            }
            else if (stage == 3)
            {
                // Resets the tree to three top-level nodes; stages 4 and 5 index nodes 0 to 2, so
                // they need these.
                tv.Nodes[0].ChildNodes.Clear();
                tv.Nodes[0].Text = "r.gif";
                tv.Nodes[0].Expanded = false;
                tv.Nodes.Add(new TreeNode(null, "t.gif", null));
                tv.Nodes.Add(new TreeNode(null, "l.gif", null));
            }
            else if (stage == 4)
            {
                for (int i=0; i < 3; i++)
                {
                    tv.Nodes[i].ChildNodes.Add(new TreeNode(null, "<---i.gif", null));
                    // Keeps only the first character of the label, e.g. "r.gif" becomes
                    // "rplus.gif".
                    tv.Nodes[i].Text = tv.Nodes[i].Text[0] + "plus.gif";
                }
            }
            else if (stage == 5)
            {
                for (int i=0; i < 3; i++)
                {
                    tv.Nodes[i].Expanded = true;
                    tv.Nodes[i].Text = tv.Nodes[i].Text[0] + "minus.gif";
                }
                // Only the last node's child gets this label.
                tv.Nodes[2].ChildNodes[0].Text = "<---Node Indent";
            }
        }
        
        TreeView tv;
    }
}
namespace CrystalDecisions.Enterprise.WebControls.Bindings
{
    using System;

    public enum TreeType
    {
        Full, 
        FullNoFavorites, 
        FullNoInbox, 
        Public,
        Favorites,
    }

    public enum CategoryTreeType
    {
        Full, 
        CorporateOnly, 
        PersonalOnly,
    }
}
namespace CrystalDecisions.Enterprise.WebControls
{
    using System;

    public enum NodeEventType
    {
        None,
        Repopulate
    }

    public enum NodeActionType
    {
        None,
        Select,
        RepopulateParent,
        JavaScript
    }

    public delegate void TabButtonEventHandler(object sender, TabButtonEventArgs e);

    public delegate void TabEventHandler( object sender, TabEventArgs e );
}
