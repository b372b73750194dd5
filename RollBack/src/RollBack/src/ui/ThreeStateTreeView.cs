using System.Windows.Forms;

namespace RollBack.src.ui
{
    /// <summary>
    /// A tree whose nodes carry a check state as their state image: a folder is Checked or
    /// Unchecked with all its children, else Mixed.
    /// </summary>
    public class ThreeStateTreeView : TreeView
    {
        public enum CheckState
        {
            Unchecked,
            Checked,
            Mixed
        }

        public void checkNodesParentAndChildren(TreeNode node)
        {
            // Both Unchecked and Mixed become Checked; only Checked becomes Unchecked.
            node.StateImageIndex = (int)(node.StateImageIndex == (int)CheckState.Checked ? CheckState.Unchecked : CheckState.Checked);
            // Children are set before the parent is recomputed, because the parent's state is
            // derived from its children's states.
            UpdateChildren(node);
            UpdateParent(node);
        }

        public void UpdateChildren(TreeNode node)
        {
            // A Mixed node leaves its children as they are; a Checked or Unchecked one copies its
            // state down the whole subtree.
            if (node.StateImageIndex != (int)CheckState.Mixed)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    child.StateImageIndex = node.StateImageIndex;
                    UpdateChildren(child);
                }
            }
        }

        public void UpdateParent(TreeNode node)
        {
            TreeNode parent = node.Parent;
            if (parent != null)
            {
                int state = node.StateImageIndex;
                foreach (TreeNode sibling in parent.Nodes)
                {
                    if (sibling.StateImageIndex != state)
                    {
                        state = (int)CheckState.Mixed;
                    }
                }
                parent.StateImageIndex = state;
                UpdateParent(parent);
            }
        }
    }
}
