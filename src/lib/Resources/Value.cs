/*
 * Base class for index keys. Each subclass wraps one value and defines CompareTo, while this class
 * keeps the row ids that share the key. A Value also acts as its own FieldFactory through
 * CreateFrom and CreateEmpty.
 */
using System;
using System.Collections;
using Database;
using App.Trees;

namespace Resources
{
    abstract class Value : IComparable, FieldFactory
    {
        /// <summary>
        /// Holds null for no rows, a boxed int for one row, or an IdCollection for two or more.
        /// </summary>
        private Object rowIds;

        public abstract Value CreateFrom(Object value);
        public abstract Value CreateEmpty();

        virtual public Object GetValue()
        {
            return null;
        }

        virtual public void SetValue(Object value)
        {
        }

        public void AddRowId(int rowId)
        {
            if (rowIds == null)
            {
                rowIds = rowId;
                return;
            }
            // The second id turns the boxed int into an IdCollection holding both, and later ids
            // are appended. The collection is never turned back into a single int.
            if (rowIds is Int32)
            {
                IdCollection ids = new IdCollection();
                ids.Add((int)rowIds);
                ids.Add(rowId);
                rowIds = ids;
                return;
            }
            ((IdCollection)rowIds).Add(rowId);
        }

        /// <summary>
        /// With a collection, the given id is removed by its position. With a single id, the slot
        /// is cleared whichever id was passed.
        /// </summary>
        public void RemoveRowId(int rowId)
        {
            if (rowIds is IdCollection)
            {
                IdCollection ids = ((IdCollection)rowIds);
                int index = ids.IndexOf(rowId);
                ids.RemoveAt(index);
                return;
            }
            rowIds = null;
        }

        public int GetRowCount()
        {
            if (rowIds is IdCollection)
            {
                return ((IdCollection)rowIds).Count;
            }
            if (rowIds != null)
            {
                return 1;
            }
            return 0;
        }

        public ICollection GetRowIds()
        {
            if (rowIds is IdCollection)
            {
                return ((IdCollection)rowIds);
            }
            // A single id is wrapped in a new one-element array so callers get an enumerable
            // collection.
            return new int[] { (int)rowIds };
        }

        virtual public int CompareTo(Object other)
        {
            // Subclasses override this; the base version throws.
            throw new Exception("CompareTo");
        }
    }
}
