using System;

namespace App.Trees
{
    /// <summary>
    /// An implementation of a red-black order statistic tree.
    /// </summary>
    public class RankedTree
    {
        /// <summary>
        /// Root Node. May not be null.
        /// </summary>
        private RankNode root;

        /// <summary>
        /// The number of Nodes in the Tree. Will be greater than or
        /// equal to 0.
        /// </summary>
        private int count;

        /// <summary>
        /// The sentinel node.
        /// </summary>
        internal RankNode nil;

        #region Constructors

        /// <summary>
        /// Constructs a new, empty tree.
        /// </summary>
        public RankedTree()
        {
            this.nil = RankNode.Create();
            this.nil = RankNode.Create();
            this.nil.key = "sentinel";
            // Size 0 lets the rank arithmetic read the size of a missing child without a check.
            this.nil.size = 0;
            // Self-links keep any walk that steps onto the sentinel on it.
            this.nil.left = this.nil;
            this.nil.right = this.nil;
            this.nil.parent = this.nil;
            // An empty tree is a root equal to the sentinel, never null.
            this.root = this.nil;
        }

        #endregion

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
        public RankNode FindNode(System.IComparable key)
        {
            // Add does not reject equal keys, so this returns whichever equal node the path meets
            // first. A null key throws on CompareTo once the tree has a node.
            for (RankNode current = this.root; current != nil; )
            {
                int cmp = key.CompareTo((object)current.key);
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
        /// Returns the rank of the key if it is in the tree, otherwise a
        /// negative value derived from the rank of the nearest node.
        /// </summary>
        /// <param name="key">
        /// The key to find.
        /// </param>
        /// <returns>
        /// The rank of the key; -1 if the Tree is empty.
        /// </returns>
        public int IndexOf(System.IComparable key)
        {
            // This check is required because Locate compares against the root's key before looking
            // at any link.
            if (this.root == nil)
            {
                return -1;
            }
            RankNode node;
            // When the key is absent, the result is the complement of its insertion index, as
            // Array.BinarySearch reports a miss. With keys 10, 20, 30 (ranks 0..2), 25 stops under
            // 30 going left and gives -2 - 1 = -3, the complement of 2. 35 stops under 30 going
            // right and gives -2 - 2 = -4, the complement of 3.
            int side = this.Locate(key, out node);
            if (side == 0)
            {
                // RankOfKey searches again by key, so with duplicate keys the rank reported is
                // that of the equal node FindNode meets first.
                return this.RankOfKey(node.key);
            }
            else if (side == 1)
            {
                return -this.RankOfKey(node.key) - 2;
            }
            else
            {
                return -this.RankOfKey(node.key) - 1;
            }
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
        /// The matching Node. Null if not found.
        /// </returns>
        public RankNode FindCeilingNode(System.IComparable key, System.IComparable bound)
        {
            if (this.root == nil)
            {
                return null;
            }
            RankNode current = this.root;
            // @ge tracks the last node where the search turned left, which is the smallest key
            // seen that is greater than the key.
            RankNode @ge = nil;
            while (current != nil)
            {
                int cmp = key.CompareTo((object)current.key);
                if (cmp == 0)
                {
                    return current;
                }
                if (cmp > 0)
                {
                    current = current.right;
                }
                else
                {
                    @ge = current;
                    current = current.left;
                }
            }
            // Only nodes greater than the key ever go into @ge, so the sentinel here means every
            // key is smaller. Example with 10, 20, 30: 25 gives 30, and 35 gives null.
            if (@ge == nil)
            {
                return null;
            }
            return @ge;
        }

        /// <summary>
        /// Returns the zero-based rank of a node in this tree.
        /// </summary>
        /// <param name="node">The node to rank.</param>
        /// <returns>
        /// The node's rank; -1 if the node is null.
        /// </returns>
        public int RankOf(RankNode node)
        {
            // A null node has no rank.
            if (node == null || node.left == null)
            {
                return -1;
            }
            // The rank of the node within its own subtree.
            int rank = node.left.size + 1;
            // Walk up to the root, adding the left subtree and the parent
            // wherever the node is a right child.
            for (RankNode current = node; current != this.root; current = current.parent)
            {
                // Each time the walk climbs from a right child, the parent and its left subtree
                // precede the node. Example: root 20 with children 10 and 30. For 30 the start is
                // 0 + 1, climbing to 20 adds 1 + 1, giving 3 and so rank 2. The node must belong
                // to this tree, because the walk stops only at this tree's root, and all sizes
                // must be current.
                if (current == current.parent.right)
                {
                    rank = rank + current.parent.left.size + 1;
                }
            }
            // Ranks count from zero.
            return rank - 1;
        }

        /// <summary>
        /// Returns the rank of the specified key, or -1 if the key isn't found.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>An <see cref="int">int</see></returns>
        public int RankOfKey(System.IComparable key)
        {
            RankNode node = this.FindNode(key);
            return this.RankOf(node);
        }

        /// <summary>
        /// Returns the key corresponding to a given rank. This is the inverse
        /// function of rank. The argument must be between 0 and
        /// Count - 1, inclusive.
        /// </summary>
        /// <param name="rank">An <see cref="int">int</see></param>
        /// <returns>
        /// The key corresponding to rank in this tree; null if the rank is
        /// out of range.
        /// </returns>
        public object KeyAt(int rank)
        {
            // Ranks must be on the range [0..Count - 1]
            if (rank < 0 || rank >= this.count)
            {
                return null;
            }
            // Work in 1-based ranks to match left.size + 1 below.
            rank++;
            // We start at the root.
            RankNode node = this.root;
            // The rank of a node within its subtree is the size of its left
            // child + 1.
            int nodeRank = node.left.size + 1;
            // Descend until the node with the requested rank is reached.
            while (rank != nodeRank)
            {
                // Example with 10, 20, 30 under root 20: KeyAt(2) makes rank 3. The root's rank is
                // 2, so go right with rank 1, and 30's own rank is 1. The range check above keeps
                // the descent off the sentinel as long as the sizes agree with count.
                if (rank < nodeRank)
                {
                    node = node.left;
                }
                else
                {
                    node = node.right;
                    // Going right skips the left subtree and this node, so the target's rank
                    // within the right subtree drops by nodeRank.
                    rank -= nodeRank;
                }
                nodeRank = node.left.size + 1;
            }
            return node.key;
        }

        /// <summary>
        /// Removes the specified Node from this Tree.
        /// </summary>
        /// <param name="node">
        /// The Node to remove.
        /// </param>
        public void RemoveNode(RankNode node)
        {
            // A null node, as RemoveKey passes for a missing key, leaves the tree untouched.
            if (node == null || this.count == 0)
            {
                return;
            }
            this.count--;
            RankNode @ch = node;
            RankNode @de; // the node actually deleted
            // A node with at most one child is unlinked directly. Otherwise its successor, which
            // has no left child, is unlinked and its key is moved up.
            if (@ch.left == nil || @ch.right == nil)
            {
                de = @ch;
            }
            else
            {
                // the Node with the smallest key in the right subtree
                de = this.SuccessorOf(@ch);
            }
            RankNode @sn = de.parent; // parent of @de
            RankNode @ge;
            if (de.left != this.nil)
            {
                @ge = de.left;
            }
            else
            {
                @ge = de.right;
            }
            // @ge may be the sentinel. Its parent is set on purpose so FixAfterRemove can climb
            // from it when the unlinked node had no children.
            @ge.parent = de.parent;
            if (de.parent == nil) // root
            {
                this.root = @ge;
            }
            else if (de == de.parent.left)
            {
                de.parent.left = @ge;
            }
            else
            {
                de.parent.right = @ge;
            }
            if (de != @ch)
            {
                // The node passed in stays in the tree with the successor's key. The successor's
                // node object is the one that leaves, so outside references to it no longer point
                // into the tree.
                @ch.key = de.key;
            }
            if (@sn != this.nil)
            {
                // Every ancestor of the unlinked node loses one from its size. This runs before
                // the rebalancing because its rotations rebuild sizes from the children.
                while (@sn != this.nil)
                {
                    --@sn.size;
                    @sn = @sn.parent;
                }
            }
            // update black counts to maintain red-black property
            if (de.color == 0)
            {
                // Only unlinking a black node (0) changes black heights. Removing a red one keeps
                // every property.
                this.FixAfterRemove(@ge);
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
            this.RemoveNode(this.FindNode(key));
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
            return this.Rightmost(this.root).key;
        }

        /// <summary>
        /// Returns the rightmost Node of this Tree.
        /// </summary>
        /// <returns>
        /// Null if the Tree is empty.
        /// </returns>
        public RankNode MinNode()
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
            return this.Leftmost(this.root).key;
        }

        /// <summary>
        /// Returns the leftmost Node of this Tree.
        /// </summary>
        /// <returns>
        /// Null if the Tree is empty.
        /// </returns>
        public RankNode MaxNode()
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
        public void Add(System.IComparable key)
        {
            // Unlike TryFind, Add keeps duplicates. InsertNode sends equal keys right, so they
            // land after the existing ones in key order.
            RankNode @nn = new RankNode(key, this.nil);
            this.InsertNode(@nn);
            // fix-up Red-Black properties if they are violated 
            this.FixAfterInsert(@nn);
            ++this.count;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Update(System.Object key, System.Object value)
        {
        }

        #region Red-Black Specific operations

        /// <summary>
        /// Returns the node that follows the given node in key order.
        /// </summary>
        /// <returns>
        /// The following node. Null if there is none.
        /// </returns>
        public RankNode NextNode(RankNode node)
        {
            // SuccessorOf signals the end with the sentinel, and callers of NextNode see null
            // instead.
            RankNode next = this.SuccessorOf(node);
            if (next != nil)
            {
                return next;
            }
            return null;
        }

        /// <summary>
        /// Searches for the key, returning 0 and its node if found. Otherwise
        /// returns -1 with the leaf under which the search turned left, or
        /// 1 with the leaf under which it turned right.
        /// </summary>
        private int Locate(System.IComparable key, out RankNode node)
        {
            // Callers must check for an empty tree first, because this comparison runs against the
            // root's key even when the root is the sentinel.
            RankNode current = this.root;
            RankNode @greater = nil;
            RankNode @less = nil;
            int cmp = key.CompareTo((object)current.key);
            /* while (not leaf && not found) */
            {
                bool searching = current != this.nil && cmp != 0;
                for (; searching; searching = current != this.nil && cmp != 0)
                {
                    if (cmp < 0)
                    {
                        if (current.left == nil)
                        {
                            // @greater and @less are set only on the step that falls off the tree,
                            // so exactly one of them is a real node when the loop ends on the
                            // sentinel.
                            @greater = current;
                        }
                        current = current.left;
                    }
                    else // the key is greater
                    {
                        if (current.right == nil)
                        {
                            @less = current;
                        }
                        current = current.right;
                    }
                    if (current != this.nil)
                    {
                        cmp = key.CompareTo((object)current.key);
                    }
                }
            }
            if (current == nil)
            {
                if (@greater == nil)
                {
                    node = @less;
                    return 1;
                }
                else
                {
                    node = @greater;
                    return -1;
                }
            }
            else
            {
                node = current;
                return 0;
            }
        }

        private void FixAfterRemove(RankNode node)
        {
            // Colour 0 is black and 1 is red. node carries an extra black. It may be the sentinel,
            // reached through the parent that RemoveNode gave it.
            while (node != this.root && node.color == 0)
            {
                RankNode @sb;
                if (node == node.parent.left) {
                    @sb = node.parent.right;
                    // A red sibling is rotated above the parent. The new sibling is then black, so
                    // one of the cases below applies.
                    if (@sb.color == 1) // type 1
                    {
                        @sb.color = 0;
                        node.parent.color = 1;
                        this.RotateLeft(node.parent);
                        @sb = node.parent.right;
                    }
                    // If both nephews are black, the sibling turns red and the extra black moves
                    // up to the parent.
                    if (@sb.left.color == 0 && @sb.right.color == 0)
                    {
                        @sb.color = 1; // type 2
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
                        node = this.root;
                    }
                } else {
                    // This branch mirrors the one above with left and right swapped.
                    @sb = node.parent.left;
                    if (@sb.color == 1) // type 1
                    {
                        @sb.color = 0;
                        node.parent.color = 1;
                        this.RotateRight(node.parent);
                        @sb = node.parent.left;
                    }
                    if (@sb.right.color == 0 && @sb.left.color == 0) // type 2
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
                        node = this.root;
                    }
                }
            }
            // The loop ends either at the root or at a red node, and painting it black absorbs the
            // extra black.
            node.color = 0;
        }

        private RankNode Rightmost(RankNode node)
        {
            // This returns null for an empty tree whatever node is passed. Otherwise it follows
            // links from the given node, not from the root.
            if (this.root == nil)
            {
                return null;
            }
            while (node.right != nil)
            {
                node = node.right;
            }
            return node;
        }

        private RankNode Leftmost(RankNode node)
        {
            if (this.root == nil)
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
        /// Returns the node that precedes the given node in key order.
        /// </summary>
        /// <returns>
        /// The preceding node. Null if there is none.
        /// </returns>
        public RankNode PreviousNode(RankNode node)
        {
            RankNode previous = this.PredecessorOf(node);
            if (previous != nil)
            {
                return previous;
            }
            return null;
        }


        private RankNode PredecessorOf(RankNode node)
        {
            // Without a left subtree, climb while coming from a left child. The first ancestor
            // reached from its right side precedes the node, or the result is the sentinel if none
            // does.
            if (node.left != this.nil)
            {
                return this.Rightmost(node.left);
            }
            RankNode ancestor = node.parent;
            for (; ancestor != this.nil && node == ancestor.left; node = ancestor, ancestor = ancestor.parent)
            {
            }
            return ancestor;
        }

        private RankNode SuccessorOf(RankNode node)
        {
            // Mirror of PredecessorOf: climb while coming from a right child, and the result is
            // the sentinel after the last node.
            if (node.right != this.nil)
            {
                return this.Leftmost(node.right);
            }
            RankNode ancestor = node.parent;
            for (; ancestor != this.nil && node == ancestor.right; node = ancestor, ancestor = ancestor.parent)
            {
            }
            return ancestor;
        }

        /// <summary>
        /// Finds the node with the given key, inserting a new node for it to
        /// ensure uniqueness if there is none.
        /// </summary>
        /// <param name="key">
        /// Key to search for or insert.
        /// </param>
        /// <param name="node">
        /// A <see cref="RankNode"/>. The node with the key, newly inserted if
        /// it was not found.
        /// </param>
        /// <returns>
        /// A <see cref="System.Boolean"/>. True if key was found.
        /// </returns>
        public bool TryFind(System.IComparable key, out RankNode node)
        {
            // @ge ends as the last real node visited, which becomes the new node's parent.
            RankNode current = root;
            RankNode @ge = this.nil;
            while (current != nil)
            {
                @ge = current;
                int cmp = key.CompareTo((object)current.key);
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
            // The tree grows only when the key is absent. An equal key returns the existing node,
            // so keys added only through TryFind stay unique.
            this.count++;
            RankNode @nn = new RankNode(key, this.nil); // Key not found
            @nn.parent = @ge;
            if (@ge == nil)
            {
                root = @nn;
                this.FixAfterInsert(@nn);
                node = @nn;
                return false;
            }
            if (key.CompareTo((object)@ge.key) < 0)
            {
                @ge.left = @nn;
                // Every ancestor of the new node grows by one before rebalancing, because the
                // rotations copy and recompute sizes from these values.
                while (@ge != nil)
                {
                    ++@ge.size;
                    @ge = @ge.parent;
                }
            }
            else
            {
                @ge.right = @nn;
                while (@ge != nil)
                {
                    ++@ge.size;
                    @ge = @ge.parent;
                }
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
        private void InsertNode(RankNode node)
        {
            // Sizes along the search path are raised on the way down, so every ancestor already
            // counts the node by the time it is linked. Equal keys go right. count is left to the
            // caller.
            RankNode @ch = root;
            RankNode @pa = nil;
            System.IComparable @ke = node.key;
            // Insert as in unbalanced binary tree insert
            while (@ch != nil)
            {
                // Update the size of the node 
                // To ensure the statistics are correct for each node.
                @ch.size++;
                @pa = @ch;
                if (@ke.CompareTo((object)@ch.key) < 0)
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
            else if (@ke.CompareTo((object)@pa.key) < 0)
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
        private void FixAfterInsert(RankNode node)
        {
            // New nodes start red (1) so black heights stay equal. Only a red parent then needs
            // repair.
            node.color = 1;
            // while node is not the root and its parent is red
            while (node != root && node.parent.color == 1)
            {
                RankNode @pa = node.parent;
                RankNode @gr0 = @pa.parent;
                // @gr0 is guaranteed to exist since the root is black and @pa is red
                if (@pa == @gr0.left)
                {
                    // uncle is @gr0's right child
                    RankNode @un = @gr0.right;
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
                    RankNode @un = @gr0.left;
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
        private void RotateLeft(RankNode node)
        {
            RankNode rt = node.right;
            node.right = rt.left;
            // The sentinel's parent is left alone because FixAfterRemove may be reading it while
            // it rotates.
            if (rt.left != nil)
            {
                rt.left.parent = node;
            }
            rt.parent = node.parent;
            RankNode @pa = node.parent;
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
            // update the statistics of the rotated subtree
            rt.size = node.size;
            // rt takes over exactly node's former subtree, so it inherits node's size, and node is
            // then recomputed from its new children. The order matters, since node.size must be
            // read before it changes. Example: node has size 5 with a left child of size 1, and rt
            // has size 3 with two children of size 1. Afterwards rt is 5 and node is 1 + 1 + 1 =
            // 3.
            node.size = node.left.size + node.right.size + 1;
        }

        /// <summary>
        /// Right-rotates the subtree under the given Node.
        /// </summary>
        /// <param name="node">
        /// The root of the subtree to rotate.
        /// </param>
        private void RotateRight(RankNode node)
        {
            RankNode rt = node.left;
            node.left = rt.right;
            // The sentinel's parent is left alone, as in RotateLeft.
            if (rt.right != nil)
            {
                rt.right.parent = node;
            }
            rt.parent = node.parent;
            RankNode @pa = node.parent;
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
            // update the statistics of the rotated subtree
            rt.size = node.size;
            // Same size update as in RotateLeft, with the sides swapped.
            node.size = node.left.size + node.right.size + 1;
        }

        /// <summary>
        /// Apply an action to each Node in this Tree.
        /// Note: The action may not modify the comparison portion (i.e. the key)
        /// of the Node.
        /// </summary>
        /// <param name="persistable">
        /// The action to apply.
        /// </param>
        public void Walk(IPersistable persistable)
        {
            // Nodes reach the visitor in preorder, each node before its left and then right
            // subtree. The recursion depth follows the tree height.
            if (this.root == nil || persistable == null)
            {
                return;
            }
            this.WalkFrom(persistable, this.root);
        }

        /// <summary>
        /// Recursive preorder traversal helper method
        /// </summary>
        private void WalkFrom(IPersistable persistable, RankNode node)
        {
            persistable.WriteNode(node);
            // visit left node subtree
            if (node.left != nil)
            {
                this.WalkFrom(persistable, node.left);
            }
            // visit right node subtree
            if (node.right != nil)
            {
                this.WalkFrom(persistable, node.right);
            }
        }

        public void Trim()
        {
            this.TrimFrom(this.root);
        }

        private void TrimFrom(RankNode node)
        {
        }
    }
}
