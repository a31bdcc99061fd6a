namespace App.Trees
{
    /// <summary>
    /// A fixed-size ring of the last added elements: when full, adding
    /// overwrites the oldest one.
    /// </summary>
    public class CircleBuffer<T>
    {
        private readonly T[] myItems;

        /// <summary>
        /// The slot the next element goes to.
        /// </summary>
        private int myNext;

        private int myCount;

        public CircleBuffer(int capacity)
        {
            this.myItems = new T[capacity > 0 ? capacity : 1];
        }

        /// <summary>
        /// Adds an element, overwriting the oldest one when the buffer is full.
        /// </summary>
        public void add(T item)
        {
            myItems[myNext] = item;
            myNext = (myNext + 1) % myItems.Length;
            if (myCount < myItems.Length)
            {
                myCount++;
            }
        }

        /// <summary>
        /// Forgets every element.
        /// </summary>
        public void clear()
        {
            System.Array.Clear(myItems, 0, myItems.Length);
            myNext = 0;
            myCount = 0;
        }

        /// <summary>
        /// The most recently added element, or default(T) when the buffer is empty.
        /// </summary>
        public T lastElement()
        {
            if (myCount == 0)
            {
                return default(T);
            }
            return myItems[(myNext - 1 + myItems.Length) % myItems.Length];
        }
    }
}
