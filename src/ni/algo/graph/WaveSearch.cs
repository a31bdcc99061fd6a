using System;
using System.Collections.Generic;

namespace ni.algo.graph
{
    /// <summary>
    /// Cheapest path between two nodes of a graph: a wave spreads from the start node over the links, entering a node
    /// costs cost(node value) (the callers give blocked spots 10000, free ones 1), and the first time the wave settles the
    /// target the path is read back. Works on the main thread only (shares its work lists between calls).
    /// </summary>
    public static class WaveSearch<TValue>
    {
        private static readonly PriorityQueue<Node<TValue>, int> myWave = new PriorityQueue<Node<TValue>, int>();

        private static readonly List<Node<TValue>> myTouched = new List<Node<TValue>>();

        /// <summary>
        /// Fills result (cleared first) with the nodes of the cheapest path from "from" to "to", both included, in walking
        /// order, and returns it; returns null when either node is null or "to" cannot be reached from "from".
        /// </summary>
        public static List<Node<TValue>> findPath(Node<TValue> from, Node<TValue> to, Func<TValue, int> cost, List<Node<TValue>> result)
        {
            if (from == null || to == null)
            {
                return null;
            }
            if (result == null)
            {
                result = new List<Node<TValue>>();
            }

            myWave.Clear();
            myTouched.Clear();
            try
            {
                reach(from, null, 0);
                myWave.Enqueue(from, 0);

                bool found = false;
                Node<TValue> node;
                int nodeCost;
                while (myWave.TryDequeue(out node, out nodeCost))
                {
                    if (node.myDone || nodeCost != node.myCost)
                    {
                        continue;
                    }
                    node.myDone = true;
                    if (node == to)
                    {
                        found = true;
                        break;
                    }

                    List<Node<TValue>> children = node.getChildren();
                    for (int i = 0; i < children.Count; i++)
                    {
                        Node<TValue> child = children[i];
                        if (child.myDone)
                        {
                            continue;
                        }
                        int childCost = node.myCost + Math.Max(0, cost(child.getValue()));
                        if (!child.myReached || childCost < child.myCost)
                        {
                            reach(child, node, childCost);
                            myWave.Enqueue(child, childCost);
                        }
                    }
                }

                if (!found)
                {
                    return null;
                }

                result.Clear();
                for (Node<TValue> step = to; step != null; step = step.myPrevious)
                {
                    result.Add(step);
                }
                result.Reverse();
                return result;
            }
            finally
            {
                for (int i = 0; i < myTouched.Count; i++)
                {
                    myTouched[i].clearState();
                }
                myTouched.Clear();
                myWave.Clear();
            }
        }

        private static void reach(Node<TValue> node, Node<TValue> previous, int cost)
        {
            if (!node.myReached)
            {
                node.myReached = true;
                myTouched.Add(node);
            }
            node.myCost = cost;
            node.myPrevious = previous;
        }
    }
}
