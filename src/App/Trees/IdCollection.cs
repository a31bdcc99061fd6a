using System;
using System.Collections;

namespace App.Trees
{
    /// <summary>
    /// A list of int ids (resource ids, row ids). It is kept either in
    /// insertion order or sorted, as the owner needs: the sorted searches
    /// (BinarySearch, SortedIndexOf, Search) expect it sorted by the same order.
    /// </summary>
    public class IdCollection : KeyCollector, ICollection, ICloneable
    {
        private int[] myItems;

        private int myCount;

        public IdCollection()
        {
            this.myItems = new int[4];
        }

        private IdCollection(int capacity)
        {
            this.myItems = new int[capacity > 4 ? capacity : 4];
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

        /// <summary>
        /// The number of ids.
        /// </summary>
        public int Count
        {
            get
            {
                return myCount;
            }
        }

#region Read

        /// <summary>
        /// The id at the position.
        /// </summary>
        public int GetAt(int index)
        {
            if (index < 0 || index >= myCount)
            {
                throw new ArgumentOutOfRangeException("index", index, "IdCollection has " + myCount + " ids");
            }
            return myItems[index];
        }

        public int Get(int index)
        {
            return GetAt(index);
        }

        /// <summary>
        /// The position of the first occurrence of the id, or -1.
        /// </summary>
        public int IndexOf(int id)
        {
            return Array.IndexOf(myItems, id, 0, myCount);
        }

        /// <summary>
        /// Binary search of the id in a list sorted by ascending id. Returns
        /// its position, or the bitwise complement of the position where it
        /// would be inserted.
        /// </summary>
        public int BinarySearch(int id)
        {
            return Array.BinarySearch(myItems, 0, myCount, id);
        }

        /// <summary>
        /// The position of the id in a list sorted by ascending id, or -1.
        /// </summary>
        public int SortedIndexOf(int id)
        {
            int index = BinarySearch(id);
            return index >= 0 ? index : -1;
        }

        /// <summary>
        /// Binary search of the id in a list sorted by the comparer (which
        /// compares boxed ids). Returns its position, or the bitwise complement
        /// of the position where it would be inserted. An exception thrown by
        /// the comparer comes out as an InvalidOperationException wrapping it.
        /// </summary>
        public int Search(int id, IComparer comparer)
        {
            int low = 0;
            int high = myCount - 1;
            while (low <= high)
            {
                int middle = low + ((high - low) >> 1);
                int cmp;
                try
                {
                    cmp = comparer.Compare(myItems[middle], id);
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("The comparer failed during the search.", e);
                }
                if (cmp == 0)
                {
                    return middle;
                }
                if (cmp < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return ~low;
        }

#endregion
#region Change

        /// <summary>
        /// Appends the id.
        /// </summary>
        public void Add(int id)
        {
            EnsureCapacity(myCount + 1);
            myItems[myCount] = id;
            myCount++;
        }

        /// <summary>
        /// Inserts the id at the position (0..Count), shifting the following ids up.
        /// </summary>
        public void Insert(int index, int id)
        {
            if (index < 0 || index > myCount)
            {
                throw new ArgumentOutOfRangeException("index", index, "IdCollection has " + myCount + " ids");
            }
            EnsureCapacity(myCount + 1);
            Array.Copy(myItems, index, myItems, index + 1, myCount - index);
            myItems[index] = id;
            myCount++;
        }

        /// <summary>
        /// Inserts the id at the position (same as Insert).
        /// </summary>
        public void Add(int index, int id)
        {
            Insert(index, id);
        }

        /// <summary>
        /// Appends every id (boxed int) of the collection.
        /// </summary>
        public override void AddRange(ICollection ids)
        {
            EnsureCapacity(myCount + ids.Count);
            foreach (object id in ids)
            {
                myItems[myCount] = (int)id;
                myCount++;
            }
        }

        public void AddEntries(ICollection ids)
        {
            AddRange(ids);
        }

        /// <summary>
        /// Removes the id at the position, shifting the following ids down.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= myCount)
            {
                throw new ArgumentOutOfRangeException("index", index, "IdCollection has " + myCount + " ids");
            }
            myCount--;
            Array.Copy(myItems, index + 1, myItems, index, myCount - index);
        }

        /// <summary>
        /// Sorts the ids with the comparer (which compares boxed ids). An
        /// exception thrown by the comparer comes out as an
        /// InvalidOperationException wrapping it.
        /// </summary>
        public void Sort(IComparer comparer)
        {
            Array.Sort(myItems, 0, myCount, System.Collections.Generic.Comparer<int>.Create((x, y) => comparer.Compare(x, y)));
        }

        public object Clone()
        {
            IdCollection copy = new IdCollection(myCount);
            Array.Copy(myItems, copy.myItems, myCount);
            copy.myCount = myCount;
            return copy;
        }

#endregion
#region Merge

        /// <summary>
        /// Merges two lists sorted by ascending id into a new sorted list;
        /// an id present in both appears once.
        /// </summary>
        public static IdCollection Merge(IdCollection first, IdCollection second)
        {
            return Merge(first, second, null);
        }

        /// <summary>
        /// Merges two lists sorted by the comparer (ascending id when null)
        /// into a new list sorted the same way; an id present in both appears
        /// once when the two copies meet.
        /// </summary>
        public static IdCollection Merge(IdCollection first, IdCollection second, IComparer comparer)
        {
            IdCollection result = new IdCollection(first.myCount + second.myCount);
            int i = 0;
            int j = 0;
            while (i < first.myCount && j < second.myCount)
            {
                int left = first.myItems[i];
                int right = second.myItems[j];
                if (left == right)
                {
                    result.Add(left);
                    i++;
                    j++;
                    continue;
                }
                int cmp = comparer == null ? left.CompareTo(right) : comparer.Compare(left, right);
                if (cmp <= 0)
                {
                    result.Add(left);
                    i++;
                }
                else
                {
                    result.Add(right);
                    j++;
                }
            }
            for (; i < first.myCount; i++)
            {
                result.Add(first.myItems[i]);
            }
            for (; j < second.myCount; j++)
            {
                result.Add(second.myItems[j]);
            }
            return result;
        }

#endregion
#region ICollection

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < myCount; i++)
            {
                yield return myItems[i];
            }
        }

        public void CopyTo(Array array, int index)
        {
            Array.Copy(myItems, 0, array, index, myCount);
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

#endregion
    }
}
