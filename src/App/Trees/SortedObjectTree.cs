using System;

namespace App.Trees
{
    /// <summary>
    /// A red-black tree of objects, ordered either by a supplied comparer or
    /// by the natural ordering of the objects.
    /// </summary>
    public class SortedObjectTree
    {

#region Tree members

        /// <summary>
        /// Root Node. May not be null.
        /// </summary>
        private TreeNode root;

        /// <summary>
        /// The number of Nodes in the Tree. Will be greater than or
        /// equal to 0.
        /// </summary>
        private int count;

        /// <summary>
        /// The comparer used to compare the keys or null if we are using
        /// natural ordering.
        /// </summary>
        private readonly System.Collections.IComparer comparer;

        /// <summary>
        /// The sentinel node.
        /// </summary>
        internal readonly TreeNode nil = TreeNode.Create();

#endregion
#region Constructors

        /// <summary>
        /// Constructs a new, empty tree using natural ordering.
        /// </summary>
        public SortedObjectTree()
        {
            // The sentinel stands for every missing child and for the root's parent. Its
            // self-links keep walks that step onto it on it, and its default colour 0 counts as
            // black.
            nil = global::App.Trees.TreeNode.Create();
            nil.item = "sentinel";
            nil.left = nil;
            nil.right = nil;
            nil.parent = nil;
            // An empty tree has the sentinel as its root, never null.
            this.root = nil;
        }

        /// <summary>
        /// Constructs a new, empty tree using the supplied comparer.
        /// </summary>
        public SortedObjectTree(System.Collections.IComparer comparer)
            : this()
        {
            // this() runs first, so the sentinel is set up before the comparer is stored. A null
            // comparer means natural ordering.
            this.comparer = comparer;
        }

#endregion

#region Tree interface (mostly)

        /// <summary>
        /// Removes all Nodes from this Tree.
        /// </summary>
        public void Clear()
        {
            // Nodes are dropped, not unlinked, so references held elsewhere keep their old links.
            this.count = 0;
            this.root = nil;
        }

        /// <summary>
        /// The number of nodes in the tree.
        /// </summary>
        public int Count
        {
            get
            {
                return this.count;
            }
        }

        /// <summary>
        /// Searches this Tree for a Node with the specified key.
        /// </summary>
        /// <param name="key">
        /// The key to find.
        /// </param>
        /// <returns>
        /// The Node with the specified key. Null if not found.
        /// </returns>
        public TreeNode FindNode(object key)
        {
            // With duplicate keys this returns whichever equal node the path meets first.
            for (TreeNode current = this.root; current != nil; )
            {
                int cmp = this.Compare(key, current.item);
                if (cmp == 0)
                {
                    return current;
                }
                current = cmp < 0 ? current.left : current.right;
            }
            // Not found
            return null;
        }

        /// <summary>
        /// Searches this Tree for the leftmost Node with the specified key or,
        /// if there is none, the Node with the largest key less than it.
        /// </summary>
        /// <param name="key">
        /// The key to find.
        /// </param>
        /// <returns>
        /// The matching Node. Null if not found.
        /// </returns>
        public TreeNode FindCeiling(object key)
        {
            if (this.root == nil)
            {
                return null;
            }
            TreeNode current = this.root;
            TreeNode @ge = nil;
            // @eq uses null, not the sentinel, to mean no match. Going left on equality keeps
            // looking for an earlier equal key, so the last match recorded is the first of its run
            // in key order.
            TreeNode @eq = null;
            while (current != nil)
            {
                int cmp = this.Compare(key, current.item);
                if (cmp == 0)
                {
                    @eq = current;
                }
                if (cmp <= 0)
                {
                    current = current.left;
                }
                else
                {
                    // @ge is the last node smaller than the key, which is the largest smaller key
                    // seen. Example with 10, 20, 30: 20 gives 20, 25 gives 20, and 5 gives null.
                    @ge = current;
                    current = current.right;
                }
            }
            if (@eq != null)
            {
                return @eq;
            }
            if (@ge == nil)
            {
                return null;
            }
            return @ge;
        }

        /// <summary>
        /// Searches this Tree for the Node with the largest key less than the
        /// specified key.
        /// </summary>
        /// <param name="key">
        /// The key to find.
        /// </param>
        /// <returns>
        /// Null if not found.
        /// </returns>
        public TreeNode FindUpperBound(object key)
        {
            if (this.root == nil)
            {
                return null;
            }
            TreeNode current = this.root;
            TreeNode @ge = nil;
            while (current != nil)
            {
                // Equal keys send the search left, so only strictly smaller keys are kept. Example
                // with 10, 20, 30: 20 gives 10, and 5 gives null.
                if (this.Compare(key, current.item) <= 0)
                {
                    current = current.left;
                }
                else
                {
                    @ge = current;
                    current = current.right;
                }
            }
            if (@ge == nil)
            {
                return null;
            }
            return @ge;
        }

        /// <summary>
        /// Searches this Tree for a Node with the specified key or, if there
        /// is none, the Node with the smallest key greater than it.
        /// </summary>
        /// <param name="key">
        /// The key to find.
        /// </param>
        /// <param name="bound">
        /// Not used.
        /// </param>
        /// <returns>
        /// Null if not found.
        /// </returns>
        public TreeNode SearchCeiling(object key, object bound)
        {
            if (this.root == nil)
            {
                return null;
            }
            TreeNode @ge = this.root;
            TreeNode candidate = nil;
            // candidate is the last node where the search turned left, which is the smallest key
            // seen that is greater. Example with 10, 20, 30: 25 gives 30, and 35 gives null.
            while (@ge != nil)
            {
                int cmp = this.Compare(key, @ge.item);
                if (cmp == 0)
                {
                    return @ge;
                }
                else if (cmp > 0)
                {
                    @ge = @ge.right;
                }
                else
                {
                    candidate = @ge;
                    @ge = @ge.left;
                }
            }
            if (candidate == nil)
            {
                return null;
            }
            return candidate;
        }

        /// <summary>
        /// Removes the specified Node from this Tree.
        /// </summary>
        /// <param name="node">
        /// The Node to remove.
        /// </param>
        public void Remove(TreeNode node)
        {
            if (node == null || count == 0)
            {
                return;
            }
            count--;
            TreeNode @ch = node;
            TreeNode @de; // the node actually deleted
            // A node with at most one child is unlinked directly. Otherwise its successor, which
            // has no left child, is unlinked and its value is moved into this node.
            if (@ch.left == nil || @ch.right == nil)
            {
                de = @ch;
            }
            else
            {
                // the Node with the smallest key in the right subtree
                de = this.SuccessorOf(@ch);
            }
            TreeNode @sn; // child of @de
            if (de.left != nil)
            {
                sn = de.left;
            }
            else
            {
                sn = de.right;
            }
            // sn may be the sentinel. Its parent is set on purpose so FixAfterRemove can climb
            // from it when the unlinked node had no children.
            sn.parent = de.parent;
            if (de.parent == nil) // root
            {
                root = sn;
            }
            else if (de == de.parent.left)
            {
                de.parent.left = sn;
            }
            else
            {
                de.parent.right = sn;
            }
            if (de != @ch)
            {
                // The successor's node object is the one leaving the tree, so a reference to it
                // held elsewhere is detached. The node passed in now holds the successor's value.
                @ch.item = de.item;
            }
            // update black counts to maintain red-black property
            if (de.color == 0)
            {
                // Only removing a black node (0) changes black heights. Removing a red one keeps
                // every property.
                this.FixAfterRemove(sn);
            }
        }

        /// <summary>
        /// Removes the node with the specified key from this Tree.
        /// </summary>
        /// <param name="key">
        /// The key of the Node to remove.
        /// </param>
        public void RemoveKey(System.IComparable key)
        {
            // A missing key makes FindNode return null, and Remove ignores null.
            this.Remove(this.FindNode((object)key));
        }

        /// <summary>
        /// Returns the key of the rightmost Node of this Tree.
        /// </summary>
        /// <returns>
        /// Null if the Tree is empty.
        /// </returns>
        public object MinKey()
        {
            if (this.count == 0)
            {
                return null;
            }
            return this.Rightmost(this.root).item;
        }

        /// <summary>
        /// Returns the root Node of this Tree.
        /// </summary>
        /// <returns>
        /// Null if the Tree is empty.
        /// </returns>
        public TreeNode Root()
        {
            // The sentinel is never handed out as a root. An empty tree returns null instead.
            if (this.root == nil)
            {
                return null;
            }
            return this.root;
        }

        /// <summary>
        /// Returns the rightmost Node of this Tree.
        /// </summary>
        /// <returns>
        /// Null if the Tree is empty.
        /// </returns>
        public TreeNode MinNode()
        {
            if (this.count == 0)
            {
                return null;
            }
            return this.Rightmost(this.root);
        }

        /// <summary>
        /// Returns the key of the leftmost Node of this Tree.
        /// </summary>
        /// <returns>
        /// Null if the Tree is empty.
        /// </returns>
        public object MaxKey()
        {
            if (this.count == 0)
            {
                return null;
            }
            return this.Leftmost(this.root).item;
        }

        /// <summary>
        /// Returns the leftmost Node of this Tree.
        /// </summary>
        /// <returns>
        /// Null if the Tree is empty.
        /// </returns>
        public TreeNode MaxNode()
        {
            if (this.count == 0)
            {
                return null;
            }
            return this.Leftmost(this.root);
        }

        /// <summary>
        /// Adds a new key to this Tree.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        public void Add(object key)
        {
            // Duplicates are kept. Equal keys go right, so they land after the existing ones in
            // key order.
            TreeNode @nn = new TreeNode(key, nil);
            this.InsertNode(@nn);
            // fix-up Red-Black properties if they are violated 
            this.FixAfterInsert(@nn);
            this.count++;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Update(object key, object value)
        {
        }

#endregion

#region Red-Black Specific operations

        /// <summary>
        /// Properties of Red-Black Trees:
        /// 1) each node is either RED or BLACK
        /// 2) every leaf (NULL or sentinel) is BLACK
        /// 3) if a node is RED, then both its children are BLACK
        /// 4) each simple path from a node to a descendant leaf contains the
        /// same number of BLACK nodes.
        /// 
        /// This routine maintains these properties across a deletion operation.
        /// </summary>
        /// <param name="node">
        /// Node to update black counts for.
        /// </param>
        private void FixAfterRemove(TreeNode node)
        {
            // Colour 0 is black and 1 is red. node carries an extra black. It may be the sentinel,
            // reached through the parent that Remove gave it.
            while (node != root && node.color == 0)
            {
                TreeNode @sb; // sibling node
                if (node == node.parent.left)
                {
                    @sb = node.parent.right;
                    // A red sibling is rotated above the parent. The new sibling is then black, so
                    // one of the cases below applies.
                    if (@sb.color == 1) // type 1/RED
                    {
                        @sb.color = 0;
                        node.parent.color = 1;
                        this.RotateLeft(node.parent);
                        @sb = node.parent.right;
                    }
                    // If both nephews are black, the sibling turns red and the extra black moves
                    // up to the parent.
                    if ((@sb.left.color == 0)
                        && (@sb.right.color == 0))
                    {
                        @sb.color = 1; // type 2/RED
                        node = node.parent;
                    }
                    else if (@sb.right.color == 0)
                    {
                        // If only the near nephew is red, rotate it above the sibling so the far
                        // nephew is red for the last case.
                        @sb.left.color = 0;
                        @sb.color = 1;
                        this.RotateRight(@sb);
                        @sb = node.parent.right;
                    }
                    else
                    {
                        // If the far nephew is red, a rotation at the parent absorbs the extra
                        // black, and setting node to the root ends the loop.
                        @sb.color = node.parent.color;
                        node.parent.color = 0;
                        @sb.right.color = 0;
                        this.RotateLeft(node.parent);
                        node = root;
                    }
                }
                else
                {
                    // This branch mirrors the one above with left and right swapped.
                    @sb = node.parent.left;
                    if (@sb.color == 1) // type 1
                    {
                        @sb.color = 0;
                        node.parent.color = 1;
                        this.RotateRight(node.parent);
                        @sb = node.parent.left;
                    }
                    if ((@sb.right.color == 0)
                        && (@sb.left.color == 0)) // type 2
                    {
                        @sb.color = 1;
                        node = node.parent;
                    }
                    else if (@sb.left.color == 0) // type 3
                    {
                        @sb.right.color = 0;
                        @sb.color = 1;
                        this.RotateLeft(@sb);
                        @sb = node.parent.left;
                    }
                    else // type 4
                    {
                        @sb.color = node.parent.color;
                        node.parent.color = 0;
                        @sb.left.color = 0;
                        this.RotateRight(node.parent);
                        node = root;
                    }
                }
            }
            // The loop ends at the root or at a red node, and painting it black absorbs the extra
            // black.
            node.color = 0;
        }

        /// <summary>
        /// Finds the rightmost node of the subtree under the given node.
        /// </summary>
        /// <param name="node">
        /// The root of the subtree.
        /// </param>
        /// <returns>
        /// The rightmost node. Null if the Tree is empty.
        /// </returns>
        private TreeNode Rightmost(TreeNode node)
        {
            // This returns null for an empty tree whatever node is passed. Otherwise it follows
            // links from the given node, not from the root.
            if (root == nil)
            {
                return null;
            }
            while (node.right != nil)
            {
                node = node.right;
            }
            return node;
        }

        /// <summary>
        /// Finds the leftmost node of the subtree under the given node.
        /// </summary>
        /// <param name="node">
        /// The root of the subtree.
        /// </param>
        /// <returns>
        /// The leftmost node. Null if the Tree is empty.
        /// </returns>
        private TreeNode Leftmost(TreeNode node)
        {
            if (root == nil)
            {
                return null;
            }
            while (node.left != nil)
            {
                node = node.left;
            }
            return node;
        }

#endregion

        /// <summary>
        /// Returns the node that follows the given node in key order.
        /// </summary>
        /// <param name="node">
        /// The node to start from.
        /// </param>
        /// <returns>
        /// The following node. Null if there is none.
        /// </returns>
        public TreeNode NextNode(TreeNode node)
        {
            TreeNode next = this.SuccessorOf(node);
            if (next != nil)
            {
                return next;
            }
            return null;
        }

        /// <summary>
        /// Returns the node that precedes the given node in key order.
        /// </summary>
        /// <param name="node">
        /// The node to start from.
        /// </param>
        /// <returns>
        /// The preceding node. Null if there is none.
        /// </returns>
        public TreeNode PreviousNode(TreeNode node)
        {
            TreeNode previous = this.PredecessorOf(node);
            if (previous != nil)
            {
                return previous;
            }
            return null;
        }


        /// <summary>
        /// Find the node with the largest key less than that of the given node.
        /// </summary>
        /// <param name="node">
        /// The node to find the predecessor of.
        /// </param>
        /// <returns>
        /// The predecessor, or the sentinel if there is none.
        /// </returns>
        private TreeNode PredecessorOf(TreeNode node)
        {
            // Without a left subtree, climb while coming from a left child. The first ancestor
            // reached from its right side precedes the node.
            if (node.left != nil)
            {
                return this.Rightmost(node.left);
            }
            TreeNode ancestor = node.parent;
            for (; ancestor != nil && node == ancestor.left; node = ancestor, ancestor = ancestor.parent)
            {
            }
            return ancestor;
        }

        /// <summary>
        /// Find the node with the smallest key greater than that of the given
        /// node.
        /// </summary>
        /// <param name="node">
        /// The node to find the successor of.
        /// </param>
        /// <returns>
        /// The successor, or the sentinel if there is none.
        /// </returns>
        public TreeNode SuccessorOf(TreeNode node)
        {
            // This returns the sentinel rather than null after the last node, and NextNode
            // converts that to null.
            if (node.right != nil)
            {
                return this.Leftmost(node.right);
            }
            TreeNode ancestor = node.parent;
            for (; ancestor != nil && node == ancestor.right; node = ancestor, ancestor = ancestor.parent)
            {
            }
            return ancestor;
        }

        /// <summary>
        /// Finds the node with the key, inserting a new node for it if there
        /// is none.
        /// </summary>
        /// <param name="key">
        /// The key to search for or insert.
        /// </param>
        /// <param name="node">
        /// The node with the key, newly inserted if it was not found.
        /// </param>
        /// <returns>
        /// True if the key was found.
        /// </returns>
        public bool TryFind(object key, out TreeNode node)
        {
            TreeNode current = root;
            TreeNode @ge = this.nil;
            // @ge ends as the last real node visited, which becomes the parent of a new node.
            while (current != nil)
            {
                @ge = current;
                int cmp = this.Compare(key, current.item);
                if (cmp < 0)
                {
                    current = current.left;
                }
                else if (cmp > 0)
                {
                    current = current.right;
                }
                else if (cmp == 0)
                {
                    node = current;
                    return true;
                }
            }
            // The tree grows only for an absent key. An equal key returns the existing node, so
            // keys added only through TryFind stay unique.
            this.count++;
            TreeNode @nn = new TreeNode(key, nil); // Key not found
            @nn.parent = @ge;
            if (@ge == nil)
            {
                root = @nn;
                this.FixAfterInsert(@nn);
                node = @nn;
                return false;
            }
            // The new node's side is decided by comparing again with its parent, using the same
            // rule as the search.
            if (this.Compare(key, @ge.item) < 0)
            {
                @ge.left = @nn;
            }
            else
            {
                @ge.right = @nn;
            }
            this.FixAfterInsert(@nn);
            node = @nn; // Key not found
            return false;
        }

        /// <summary>
        /// Inserts the supplied Node in the Tree using standard binary node
        /// insert algorithm.
        /// </summary>
        /// <param name="node">
        /// The Node to insert.
        /// </param>
        private void InsertNode(TreeNode node)
        {
            TreeNode @ch = root;
            TreeNode @pa = nil;
            object @ke = node.item;
            // Insert as in unbalanced binary tree insert
            while (@ch != nil)
            {
                @pa = @ch;
                // Equal keys go right. count is not touched here; Add raises it.
                if (this.Compare(@ke, @ch.item) < 0)
                {
                    @ch = @ch.left;
                }
                else
                {
                    @ch = @ch.right;
                }
            }
            node.parent = @pa;
            if (@pa == nil)
            {
                root = node;
            }
            else if (this.Compare(@ke, @pa.item) < 0)
            {
                @pa.left = node;
            }
            else
            {
                @pa.right = node;
            }
        }

        /// <summary>
        /// Properties of Red-Black Trees:
        /// 1) each node is either RED or BLACK
        /// 2) every leaf (NULL or sentinel) is BLACK
        /// 3) if a node is RED, then both its children are BLACK
        /// 4) each simple path from a node to a descendant leaf contains the
        /// same number of BLACK nodes.
        /// 
        /// This method restores these properties across an insertion operation.
        /// </summary>
        /// <param name="node">
        /// Node that has changed the tree structure.
        /// </param>
        private void FixAfterInsert(TreeNode node)
        {
            // New nodes start red (1) so black heights stay equal. Only a red parent then needs
            // repair.
            node.color = 1;
            // while node is not the root and its parent is red
            while (node != root && node.parent.color == 1)
            {
                TreeNode @pa = node.parent;
                TreeNode @gr0 = @pa.parent;
                // @gr0 is guaranteed to exist since the root is black and @pa is red
                if (@pa == @gr0.left)
                {
                    // uncle is @gr0's right child
                    TreeNode @un = @gr0.right;
                    // Red uncle: recolour, then continue two levels up, where the grandparent may
                    // now clash with its own parent.
                    if (@un.color == 1)
                    {
                        @pa.color = 0;
                        @un.color = 0;
                        @gr0.color = 1;
                        node = @gr0;
                    }
                    else if (node == @pa.right)
                    { // Case 2: node is a right child
                        // Inner child: rotate at the parent to turn this into the outer case
                        // below, with node now the old parent.
                        node = @pa;
                        this.RotateLeft(node);
                    }
                    else
                    { // Case 3
                        // Outer child: recolour and rotate at the grandparent. The new top of the
                        // subtree is black, so the loop ends.
                        @pa.color = 0;
                        @gr0.color = 1;
                        this.RotateRight(@gr0);
                    }
                }
                else
                {
                    // uncle is @gr0's left child
                    TreeNode @un = @gr0.left;
                    // This branch mirrors the one above with left and right swapped.
                    if (@un.color == 1)
                    {
                        @pa.color = 0;
                        @un.color = 0;
                        @gr0.color = 1;
                        node = @gr0;
                    }
                    else if (node == @pa.left)
                    { // Case 2: node is a left child
                        node = @pa;
                        this.RotateRight(node);
                    }
                    else
                    { // Case 3
                        @pa.color = 0;
                        @gr0.color = 1;
                        this.RotateLeft(@gr0);
                    }
                }
            }
            // The first case may have turned the root red. Forcing it black keeps the root-black
            // rule that guarantees @gr0 exists.
            root.color = 0;
        }

        /// <summary>
        /// Left-rotates the subtree under the given Node.
        /// </summary>
        /// <param name="node">
        /// The root of the subtree to rotate.
        /// </param>
        private void RotateLeft(TreeNode node)
        {
            TreeNode rt = node.right;
            node.right = rt.left;
            // The sentinel's parent is left alone because FixAfterRemove may be reading it while
            // it rotates.
            if (rt.left != nil)
            {
                rt.left.parent = node;
            }
            rt.parent = node.parent;
            TreeNode @pa = node.parent;
            if (@pa == nil)
            {
                root = rt;
            }
            else if (node == @pa.left)
            {
                @pa.left = rt;
            }
            else
            {
                @pa.right = rt;
            }
            rt.left = node;
            node.parent = rt;
        }

        /// <summary>
        /// Right-rotates the subtree under the given Node.
        /// </summary>
        /// <param name="node">
        /// The root of the subtree to rotate.
        /// </param>
        private void RotateRight(TreeNode node)
        {
            TreeNode rt = node.left;
            node.left = rt.right;
            // The sentinel's parent is left alone, as in RotateLeft.
            if (rt.right != nil)
            {
                rt.right.parent = node;
            }
            rt.parent = node.parent;
            TreeNode @pa = node.parent;
            if (@pa == nil)
            {
                root = rt;
            }
            else if (node == @pa.right)
            {
                @pa.right = rt;
            }
            else
            {
                @pa.left = rt;
            }
            rt.right = node;
            node.parent = rt;
        }

        /// <summary>
        /// Apply an action to each Node in this Tree.
        /// Note: The action may not modify the comparison portion (i.e. the key)
        /// of the Node.
        /// </summary>
        /// <param name="action">
        /// The action to apply.
        /// </param>
        public void Walk(ITreeNodeVisitor action)
        {
            // Nodes reach the visitor in preorder, each node before its left and then right
            // subtree. The recursion depth follows the tree height.
            if (this.root == nil || action == null)
            {
                return;
            }
            this.WalkFrom(action, this.root);
        }

        /// <summary>
        /// Recursive preorder traversal helper method
        /// </summary>
        private void WalkFrom(ITreeNodeVisitor action, TreeNode node)
        {
            action.Visit(node);
            // visit left node subtree
            if (node.left != nil)
            {
                this.WalkFrom(action, node.left);
            }
            // visit right node subtree
            if (node.right != nil)
            {
                this.WalkFrom(action, node.right);
            }
        }

        public void Trim()
        {
            this.TrimFrom(this.root);
        }

        private void TrimFrom(TreeNode node)
        {
        }

        /// <summary>
        /// Compare this key with another key.
        /// </summary>
        /// <param name="key">
        /// This key.
        /// </param>
        /// <param name="other">
        /// The other key.
        /// </param>
        /// <returns>
        /// <code>0</code> if the keys are the same, a positive value if this
        /// is bigger than the other, a negative value if it is smaller.
        /// </returns>
        private int Compare(object key, object other)
        {
            // A supplied comparer takes precedence. Without one, the key must implement
            // IComparable or the cast throws InvalidCastException, and a null key throws
            // NullReferenceException on CompareTo.
            if (comparer != null)
            {
                return comparer.Compare(key, other);
            }
            return ((System.IComparable)key).CompareTo(other);
        }
    }

    /// <summary>
    /// The method form in which callers (the job queues, UnitWorkQueue) also read SortedObjectTree.Count.
    /// </summary>
    public static class SortedObjectTreeExtensions
    {
        public static int Count(this SortedObjectTree tree)
        {
            // Without parentheses this binds to the property, not back to this method. A null tree
            // throws.
            return tree.Count;
        }
    }
}
