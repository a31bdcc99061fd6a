using System;

namespace App.Trees
{
    /// <summary>
    /// A node of a red-black order statistic tree. Besides its key and
    /// colour, each node keeps the size of the subtree rooted at it.
    /// </summary>
    public class RankNode
    {
        /// <summary>
        /// Left child node.
        /// </summary>
        internal RankNode left;

        /// <summary>
        /// Right child node.
        /// </summary>
        internal RankNode right;

        /// <summary>
        /// Parent node.
        /// </summary>
        internal RankNode parent;

        /// <summary>
        /// Node's color.
        /// </summary>
        internal byte color;

        /// <summary>
        /// Node key.
        /// </summary>
        internal System.IComparable key;

        /// <summary>
        /// Number of nodes in the subtree rooted at this node.
        /// </summary>
        internal int size;

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        public System.IComparable Key
        {
            get
            {
                return key;
            }
            // Changing the key of a node already in a tree does not move the node, so the new key
            // must keep the node's place in key order.
            set
            {
                this.key = value;
            }
        }

        /// <summary>
        /// Returns a new, empty sentinel node.
        /// </summary>
        internal static RankNode Create()
        {
            return new RankNode();
        }

        /// <summary>
        /// Constructs an empty sentinel node.
        /// </summary>
        private RankNode()
        {
            // The sentinel links to itself with size 0. Reading a size through a missing child
            // therefore adds nothing, and following its links never leaves the sentinel. Its
            // colour stays at the default 0, which the tree treats as black.
            this.size = 0;
            this.parent = this;
            this.left = this;
            this.right = this;
        }

        /// <summary>
        /// Constructs a new node with the given key, linked to the sentinel.
        /// </summary>
        /// <param name="key">
        /// A <see cref="System.IComparable"/>
        /// </param>
        /// <param name="nil">
        /// A <see cref="RankNode"/>. The sentinel node.
        /// </param>
        internal RankNode(System.IComparable key, RankNode nil)
        {
            // A new node counts only itself. The tree raises the ancestor sizes when it links the
            // node in.
            this.key = key;
            this.size = 1;
            this.parent = nil;
            this.left = nil;
            this.right = nil;
        }

        /// <summary>
        /// Debugging. Does nothing.
        /// </summary>
        public void Touch()
        {
            System.Object current = this.key;
        }

        /// <summary>
        /// Return the string repesentation of this node with respect to the
        /// key, colour and size. The syntax of the string is:<br/> key, colour,
        /// size
        /// </summary>
        /// <returns>
        /// A string representation of this node, showing the key, colour and
        /// size of the node.
        /// </returns>
        public string Describe()
        {
            if (this.key == null)
            {
                return string.Empty;
            }
            else
            {
                // The colour prints as its byte value, 0 for black and 1 for red, as the
                // rebalancing code uses them.
                return
                    this.key.ToString() + " " +
                    this.color.ToString() + " " +
                    this.size.ToString();
            }
        }
    }
}
