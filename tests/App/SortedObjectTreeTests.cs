/*
 * Checks that SortedObjectTree keeps its int keys in ascending order. inOrder walks from MaxNode
 * through NextNode and collects each node's Value, and the test compares that list after nine
 * inserts and again after two removals.
 */
using System.Collections.Generic;
using App.Trees;
using Xunit;

namespace Tests.App
{
    public class SortedObjectTreeTests
    {
        private static List<int> inOrder(SortedObjectTree tree)
        {
            var keys = new List<int>();
            // MaxNode is the leftmost (smallest) node: the tree's own naming, kept as is.
            for (TreeNode node = tree.MaxNode(); node != null; node = tree.NextNode(node))
            {
                keys.Add((int)node.Value);
            }
            return keys;
        }

        [Fact]
        public void KeepsKeysSortedThroughInsertAndRemove()
        {
            var tree = new SortedObjectTree();
            foreach (int key in new[] { 50, 20, 80, 10, 30, 70, 90, 60, 40 })
            {
                tree.Add(key);
            }
            Assert.Equal(new List<int> { 10, 20, 30, 40, 50, 60, 70, 80, 90 }, inOrder(tree));

            // Removes 50 through the node FindNode returns, then 10 by key; 9 keys minus 2 leaves
            // Count at 7, and MaxKey then gives the smallest remaining key, 20, while MinKey gives
            // the largest, 90.
            tree.Remove(tree.FindNode(50));
            tree.RemoveKey(10);
            Assert.Equal(7, tree.Count);
            Assert.Equal(new List<int> { 20, 30, 40, 60, 70, 80, 90 }, inOrder(tree));
            Assert.Null(tree.FindNode(50));
            Assert.Equal(20, tree.MaxKey());
            Assert.Equal(90, tree.MinKey());
        }
    }
}
