/*
 * Finds a node by Name with a depth-first, pre-order search of one subtree, checking each node
 * before its children.
 */
using System;
using System.Windows.Forms;

namespace AppBase
{
    public class ExTreeView : TreeView
    {
        /// <summary>
        /// Returns the node named name (TreeNode.Name) at or below node, or null.
        /// </summary>
        public TreeNode getNodeFromName(TreeNode node, string name, StringComparison comparison)
        {
            if (node == null)
            {
                return null;
            }
            if (string.Equals(node.Name, name, comparison))
            {
                return node;
            }
            // Children are searched in collection order, so among duplicate names the first node
            // reached is returned.
            foreach (TreeNode child in node.Nodes)
            {
                TreeNode found = getNodeFromName(child, name, comparison);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
