using System.Collections.Generic;

namespace ni.algo.graph
{
    /// <summary>
    /// A node of a <see cref="Graph{TValue}"/>: a value and the links to its neighbours (children).
    /// It also keeps the state of the last path search that reached it (see WaveSearch); Graph.clearNodeStates resets it.
    /// </summary>
    public class Node<TValue>
    {
        private readonly TValue myValue;

        private readonly List<Node<TValue>> myChildren = new List<Node<TValue>>();

        // path search state
        internal bool myReached;

        internal bool myDone;

        internal int myCost;

        internal Node<TValue> myPrevious;

        public Node(TValue value)
        {
            myValue = value;
        }

        public TValue getValue()
        {
            return myValue;
        }

        /// <summary>
        /// The linked nodes.
        /// </summary>
        public List<Node<TValue>> getChildren()
        {
            return myChildren;
        }

        /// <summary>
        /// Links both ways: each node becomes a child of the other (once).
        /// </summary>
        public void linkBiDirection(Node<TValue> other)
        {
            if (other == null || other == this)
            {
                return;
            }
            if (!myChildren.Contains(other))
            {
                myChildren.Add(other);
            }
            if (!other.myChildren.Contains(this))
            {
                other.myChildren.Add(this);
            }
        }

        internal void clearState()
        {
            myReached = false;
            myDone = false;
            myCost = 0;
            myPrevious = null;
        }

        public override string ToString()
        {
            return "Node(" + myValue + ")";
        }
    }
}
