/*
 * Turns the row ids that a StorageEngine query found into a collection of rows, optionally in
 * reverse order. Each row is loaded through StorageEngine.LoadRow the first time an index, CopyTo
 * or the enumerator reaches it, and is then cached in the rows array. A row deleted after the
 * query throws OperationException from LoadRow when it is first reached.
 */
using System;
using System.Collections;
using App.Trees;

namespace Database
{
    /// <summary>
    /// The rows a query found, read from the table when first reached.
    /// </summary>
    internal class RecordSet : IStorageCollection
    {
        private StorageEngine engine;
        private IdCollection ids;
        /// <summary>
        /// A cache that runs parallel to ids: a null slot means the row has not been loaded yet.
        /// </summary>
        private IPropertyRow[] rows;

        internal RecordSet(StorageEngine engine, IdCollection ids, bool reverse)
        {
            this.engine = engine;
            this.ids = ids;
            if (reverse)
            {
                // Copies the ids backwards into a new collection, so [4, 9, 2] becomes [2, 9, 4]
                // and the engine's collection is left unchanged.
                IdCollection reversed = new IdCollection();
                for (int i = ids.Count - 1; i >= 0; i--)
                {
                    reversed.Add(ids.GetAt(i));
                }
                this.ids = reversed;
            }
            rows = new IPropertyRow[this.ids.Count];
        }

        public IPropertyRow this[int index]
        {
            get
            {
                return GetRow(index);
            }
        }

        public IPropertyRow GetRow(int index)
        {
            int rowId = ids.GetAt(index);
            // Loads the row only once; later calls return the same RecordRow object.
            if (rows[index] == null)
            {
                rows[index] = engine.LoadRow(rowId);
            }
            return rows[index];
        }

        public int Count
        {
            get
            {
                return ids.Count;
            }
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

        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                array.SetValue(GetRow(i), index + i);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < ids.Count; i++)
            {
                yield return GetRow(i);
            }
        }

        public void Dispose()
        {
            // Only the cache is emptied. The ids remain, so the set can still be read, and each
            // row is loaded again when it is next reached.
            rows = new IPropertyRow[ids.Count];
        }
    }
}
