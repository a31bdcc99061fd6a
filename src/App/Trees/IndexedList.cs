using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Trees
{
    /// <summary>
    /// A growable array list addressed by index. It is sparse: setting an
    /// index past the end grows the list (the gap holds default(T)), and
    /// reading a hole or an index out of range gives default(T).
    /// The size is the highest used index + 1.
    /// Short names used by the obfuscated callers: A() size, b(i)/a(i) get,
    /// b(x) add, B(i,x) set, b() clear, B() is empty, A(i) remove at (returns
    /// the removed element), A(x) remove element, A(list) copy into list.
    /// </summary>
    public class IndexedList<T> : ReadOnlyList<T>
    {
        private T[] myItems;

        private int mySize;

        public IndexedList(int capacity)
        {
            this.myItems = new T[capacity > 0 ? capacity : 1];
        }

        private void EnsureCapacity(int needed)
        {
            if (needed > myItems.Length)
            {
                int newLength = myItems.Length * 2;
                if (newLength < needed)
                {
                    newLength = needed;
                }
                Array.Resize(ref myItems, newLength);
            }
        }

#region Size

        /// <summary>
        /// The number of slots in use (highest used index + 1).
        /// </summary>
        public int Count()
        {
            return mySize;
        }

        public int count() { return mySize; }

        public int size() { return mySize; }

        public int Size() { return mySize; }

        public int getSize() { return mySize; }

        public int getCount() { return mySize; }

        public int GetCount() { return mySize; }

        public int length() { return mySize; }

        public int A() { return mySize; }

        public int LastIndex()
        {
            return mySize - 1;
        }

        public bool IsValidIndex(int index)
        {
            return index >= 0 && index < mySize;
        }

        public bool IsEmpty()
        {
            return mySize == 0;
        }

        public bool isEmpty() { return IsEmpty(); }

        public bool B() { return IsEmpty(); }

#endregion
#region Get

        /// <summary>
        /// The element at the index, or default(T) for a hole or an index out of range.
        /// </summary>
        public T GetAt(int index)
        {
            if (index < 0 || index >= mySize)
            {
                return default(T);
            }
            return myItems[index];
        }

        public T this[int index]
        {
            get
            {
                return GetAt(index);
            }
        }

        public T get(int index) { return GetAt(index); }

        public T Get(int index) { return GetAt(index); }

        public T GetOrDefault(int index) { return GetAt(index); }

        public T getItem(int index) { return GetAt(index); }

        public T item(int index) { return GetAt(index); }

        public T getByIndex(int index) { return GetAt(index); }

        public T b(int index) { return GetAt(index); }

        public T a(int index) { return GetAt(index); }

#endregion
#region Set and add

        /// <summary>
        /// Stores the element at the index, growing the list if the index is past the end.
        /// </summary>
        public void Set(int index, T value)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", index, "negative index");
            }
            EnsureCapacity(index + 1);
            myItems[index] = value;
            if (index >= mySize)
            {
                mySize = index + 1;
            }
        }

        public void set(int index, T value) { Set(index, value); }

        public void B(int index, T value) { Set(index, value); }

        /// <summary>
        /// Appends the element at the end.
        /// </summary>
        public void Add(T value)
        {
            EnsureCapacity(mySize + 1);
            myItems[mySize] = value;
            mySize++;
        }

        public void add(T value) { Add(value); }

        public void push(T value) { Add(value); }

        public void b(T value) { Add(value); }

        /// <summary>
        /// Inserts the element at the index, shifting the following ones up.
        /// An index at or past the end sets it there.
        /// </summary>
        public void Insert(int index, T value)
        {
            if (index >= mySize)
            {
                Set(index, value);
                return;
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", index, "negative index");
            }
            EnsureCapacity(mySize + 1);
            Array.Copy(myItems, index, myItems, index + 1, mySize - index);
            myItems[index] = value;
            mySize++;
        }

#endregion
#region Remove

        /// <summary>
        /// Removes the element at the index, shifting the following ones down,
        /// and returns it. An index out of range changes nothing and returns default(T).
        /// </summary>
        public T RemoveAt(int index)
        {
            if (index < 0 || index >= mySize)
            {
                return default(T);
            }
            T removed = myItems[index];
            mySize--;
            if (index < mySize)
            {
                Array.Copy(myItems, index + 1, myItems, index, mySize - index);
            }
            myItems[mySize] = default(T);
            return removed;
        }

        public T removeIndex(int index) { return RemoveAt(index); }

        public T A(int index) { return RemoveAt(index); }

        /// <summary>
        /// Removes the first occurrence of the element. Returns whether it was found.
        /// </summary>
        public bool remove(T value)
        {
            int index = IndexOf(value);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public bool A(T value) { return remove(value); }

        /// <summary>
        /// Empties the list.
        /// </summary>
        public void clear()
        {
            Array.Clear(myItems, 0, mySize);
            mySize = 0;
        }

        public void clearList() { clear(); }

        public void clearFastList() { clear(); }

        public void reset() { clear(); }

        public void b() { clear(); }

#endregion
#region Search, copy and sort

        public int IndexOf(T value)
        {
            return Array.IndexOf(myItems, value, 0, mySize);
        }

        public bool Contains(T value)
        {
            return IndexOf(value) >= 0;
        }

        /// <summary>
        /// Appends the elements to the target list and returns it.
        /// </summary>
        public List<T> CopyTo(List<T> target)
        {
            for (int i = 0; i < mySize; i++)
            {
                target.Add(myItems[i]);
            }
            return target;
        }

        public List<T> ToList(List<T> target) { return CopyTo(target); }

        public List<T> A(List<T> target) { return CopyTo(target); }

        /// <summary>
        /// Sorts the elements with the comparer. The sort is stable: equal
        /// elements keep their order.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            T[] sorted = myItems.Take(mySize).OrderBy(x => x, comparer).ToArray();
            Array.Copy(sorted, myItems, mySize);
        }

#endregion
    }
}
