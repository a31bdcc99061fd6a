using System;
using System.Collections;

namespace Resources
{
    /// <summary>
    /// The properties a Resource holds in memory: property id to value (an
    /// IdCollection of linked resource ids for a link property; a negative id
    /// holds the reverse side of a directed link). Enumerates its entries as
    /// PropertyEntry, in the order they were added.
    /// </summary>
    internal class PropertyTable : IEnumerable
    {
        private int[] ids;
        private object[] values;
        private int count;

        public PropertyTable(int capacity)
        {
            if (capacity < 1)
            {
                capacity = 1;
            }
            ids = new int[capacity];
            values = new object[capacity];
        }

        public struct PropertyEntry
        {
            public int Id;
            public object Value;
        }

        /// <summary>
        /// The value of the property, or null.
        /// </summary>
        public object Get(int id)
        {
            int index = Find(id);
            return index >= 0 ? values[index] : null;
        }

        /// <summary>
        /// Sets the value of the property, adding it if absent.
        /// </summary>
        public void Set(int id, object value)
        {
            int index = Find(id);
            if (index >= 0)
            {
                values[index] = value;
                return;
            }
            if (count == ids.Length)
            {
                Array.Resize(ref ids, count * 2);
                Array.Resize(ref values, count * 2);
            }
            ids[count] = id;
            values[count] = value;
            count++;
        }

        /// <summary>
        /// Adds a property read from the store (same as Set).
        /// </summary>
        public void Add(int id, object value)
        {
            Set(id, value);
        }

        public void Remove(int id)
        {
            int index = Find(id);
            if (index >= 0)
            {
                count--;
                Array.Copy(ids, index + 1, ids, index, count - index);
                Array.Copy(values, index + 1, values, index, count - index);
                values[count] = null;
            }
        }

        public bool Contains(int id)
        {
            return Find(id) >= 0;
        }

        private int Find(int id)
        {
            for (int i = 0; i < count; i++)
            {
                if (ids[i] == id)
                {
                    return i;
                }
            }
            return -1;
        }

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        private class Enumerator : IEnumerator
        {
            private PropertyTable table;
            private int position = -1;

            internal Enumerator(PropertyTable table)
            {
                this.table = table;
            }

            public object Current
            {
                get
                {
                    if (position < 0 || position >= table.count)
                    {
                        throw new InvalidOperationException("The enumerator is not on an entry");
                    }
                    PropertyEntry entry;
                    entry.Id = table.ids[position];
                    entry.Value = table.values[position];
                    return entry;
                }
            }

            public bool MoveNext()
            {
                if (position < table.count)
                {
                    position++;
                }
                return position < table.count;
            }

            public void Reset()
            {
                position = -1;
            }
        }
    }
}
