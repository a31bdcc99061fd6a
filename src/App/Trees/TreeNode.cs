using System;

namespace App.Trees
{
    /// <summary>
    /// A node of a red-black tree, holding a value, a colour and links to
    /// its parent and children.
    /// </summary>
    public class TreeNode
    {
        // Tree node fields

        /// <summary>
        /// Left child node.
        /// </summary>
        internal TreeNode left;

        /// <summary>
        /// Right child node.
        /// </summary>
        internal TreeNode right;

        /// <summary>
        /// Parent node.
        /// </summary>
        internal TreeNode parent;

        /// <summary>
        /// Node's color. We know that it is either RED or BLACK, so a byte is
        /// sufficient.
        /// </summary>
        internal byte color;

        /// <summary>
        /// Node value.
        /// </summary>
        internal object item;

        /// <summary>
        /// Gets or sets the node's value.
        /// </summary>
        public virtual object Value
        {
            get
            {
                return this.item;
            }
            set
            {
                // Changing the value of a node already in a tree does not move it, so the new
                // value must keep the node's place in the tree's order.
                this.item = value;
            }
        }

        /// <summary>
        /// Returns a new, empty sentinel node.
        /// </summary>
        internal static TreeNode Create()
        {
            return new TreeNode();
        }

        /// <summary>
        /// Constructs an empty sentinel node.
        /// </summary>
        protected TreeNode()
        {
            // The sentinel links to itself so walks that step onto it stay there. Its colour keeps
            // the default 0, which the trees treat as black.
            this.parent = this;
            this.left = this;
            this.right = this;
        }

        /// <summary>
        /// Constructs a new node with the given value, linked to the sentinel.
        /// </summary>
        /// <param name="item">
        /// A <see cref="System.Object">Object</see>.
        /// </param>
        /// <param name="nil">
        /// A <see cref="TreeNode">TreeNode</see>. The sentinel node.
        /// </param>
        internal TreeNode(object item, TreeNode nil)
        {
            // Colour starts at 0, and the tree paints new nodes red (1) before rebalancing.
            this.item = item;
            this.parent = nil;
            this.left = nil;
            this.right = nil;
        }

        /// <summary>
        /// Debugging. Does nothing.
        /// </summary>
        public void Touch()
        {
            System.Object current = this.item;
        }

        /// <summary>
        /// Return the string repesentation of this node with respect to the
        /// value and colour. The syntax of the string is:<br/> value, colour.
        /// </summary>
        /// <returns>
        /// A string representation of this node, showing the value and colour
        /// of the node.
        /// </returns>
        public string Describe()
        {
            if (this.item == null)
            {
                return string.Empty;
            }
            else
            {
                // The colour prints as its byte value, 0 for black and 1 for red.
                return this.item.ToString() + " " + this.color.ToString();
            }
        }
    }

    /// <summary>
    /// The method form in which callers (the job queues, UnitWorkQueue) also read TreeNode.Value.
    /// </summary>
    public static class TreeNodeExtensions
    {
        public static object Value(this TreeNode node)
        {
            // This is a property access and does not call back into the extension. A null node
            // throws.
            return node.Value;
        }
    }
}
