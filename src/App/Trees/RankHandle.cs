using System;

namespace App.Trees
{
    /// <summary>
    /// Holds the rank of a key in a <see cref="RankedTree"/>.
    /// </summary>
    public class RankHandle
    {
        private int rank;


        internal RankHandle(RankedTree tree, System.IComparable key, System.IComparable other)
        {
            // The rank is read once here and is not refreshed by later changes to the tree. A key
            // not in the tree gives -1.
            RankNode node = tree.FindNode(key);
            this.rank = tree.RankOf(node);
        }


        /// <summary>
        /// The rank of the key.
        /// </summary>
        public int Rank
        {
            get
            {
                return this.rank;
            }
        }

    }
}
