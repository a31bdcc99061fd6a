using System.Collections.Generic;

namespace ni.algo.graph
{
    /// <summary>
    /// An undirected graph of values (the spot graph of a level): nodes by insertion index and by value.
    /// </summary>
    public class Graph<TValue>
    {
        private readonly List<Node<TValue>> myNodes = new List<Node<TValue>>();

        private readonly Dictionary<TValue, Node<TValue>> myNodesByValue = new Dictionary<TValue, Node<TValue>>();

        public void clear()
        {
            myNodes.Clear();
            myNodesByValue.Clear();
        }

        /// <summary>
        /// Adds a node for the value and returns it; a value already in the graph gives its node.
        /// </summary>
        public Node<TValue> addNode(TValue value)
        {
            Node<TValue> node = getNode(value);
            if (node != null)
            {
                return node;
            }
            node = new Node<TValue>(value);
            myNodes.Add(node);
            if (value != null)
            {
                myNodesByValue.Add(value, node);
            }
            return node;
        }

        /// <summary>
        /// The index-th node added.
        /// </summary>
        public Node<TValue> getNode(int index)
        {
            return myNodes[index];
        }

        /// <summary>
        /// The node holding the value, or null when the value is null or not in the graph.
        /// </summary>
        public Node<TValue> getNode(TValue value)
        {
            if (value == null)
            {
                return null;
            }
            Node<TValue> node;
            return myNodesByValue.TryGetValue(value, out node) ? node : null;
        }

        public int getNodesCount()
        {
            return myNodes.Count;
        }

        /// <summary>
        /// Forgets the state left on the nodes by earlier path searches.
        /// </summary>
        public void clearNodeStates()
        {
            for (int i = 0; i < myNodes.Count; i++)
            {
                myNodes[i].clearState();
            }
        }
    }
}
