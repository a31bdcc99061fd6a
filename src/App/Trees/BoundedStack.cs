using System.Collections.Generic;

namespace App.Trees
{
    /// <summary>
    /// A stack holding at most a given number of elements: pushing onto a
    /// full stack drops the bottom (oldest) element.
    /// A(x) pushes, A() peeks, B() pops.
    /// </summary>
    public class BoundedStack<T>
    {
        private readonly uint myCapacity;

        private readonly List<T> myItems = new List<T>();

        public BoundedStack(uint capacity)
        {
            this.myCapacity = capacity;
        }

        /// <summary>
        /// Pushes an element on top.
        /// </summary>
        public void A(T item)
        {
            if (myCapacity == 0)
            {
                return;
            }
            if ((uint)myItems.Count >= myCapacity)
            {
                myItems.RemoveAt(0);
            }
            myItems.Add(item);
        }

        /// <summary>
        /// The top element, or default(T) when the stack is empty.
        /// </summary>
        public T A()
        {
            return myItems.Count == 0 ? default(T) : myItems[myItems.Count - 1];
        }

        /// <summary>
        /// Removes and returns the top element, or default(T) when the stack is empty.
        /// </summary>
        public T B()
        {
            if (myItems.Count == 0)
            {
                return default(T);
            }
            T top = myItems[myItems.Count - 1];
            myItems.RemoveAt(myItems.Count - 1);
            return top;
        }
    }
}
