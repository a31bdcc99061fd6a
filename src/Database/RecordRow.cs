/*
 * Wraps one row as a map from column name to value, together with the StorageEngine that owns it
 * and the row's id. Reads come from the map; SetValue checks each value with the engine and marks
 * the row changed. Save passes the whole map to StorageEngine.UpdateRow and replaces it with the
 * values the engine returns. Delete goes through StorageEngine.DeleteRow, after which SetValue,
 * Save and Delete throw, while the getters keep reading the map.
 */
using System;
using System.IO;
using App.Trees;

namespace Database
{
    /// <summary>
    /// One row of a table, as read by a query. SetValue changes it in memory;
    /// Save writes the change, Delete removes the row. A Blob column reads as
    /// a Stream opened on its blob and takes a Stream whose content Save copies.
    /// </summary>
    internal class RecordRow : IPropertyRow
    {
        /// <summary>
        /// Every column check, write and delete goes through this engine.
        /// </summary>
        private StorageEngine engine;
        private int rowId;
        /// <summary>
        /// Holds every column of the row: ToMap fills one entry per field when the row is loaded,
        /// and Save replaces the whole map with the stored values.
        /// </summary>
        private KeyValueMap<String, Object> values;
        /// <summary>
        /// Set by SetValue and cleared by Save. While it is false Save writes nothing.
        /// </summary>
        private bool changed;
        private bool deleted;

        internal RecordRow(StorageEngine engine, int rowId, KeyValueMap<String, Object> values)
        {
            this.engine = engine;
            this.rowId = rowId;
            this.values = values;
        }

        public object GetValue(String column)
        {
            // Called only for its check: it throws KeyLookupException for a name the table does
            // not have, even when the map has no such entry.
            engine.GetColumn(column);
            object value = values.get(column);
            // A stored blob opens a new stream on every call. A Stream set by SetValue and not yet
            // saved is returned as it is.
            BlobFile blob = value as BlobFile;
            if (blob != null)
            {
                return blob.OpenStream();
            }
            return value;
        }

        public void SetValue(String column, object value)
        {
            CheckNotDeleted();
            // Null passes CheckValue, and Save writes the column's default for it. A wrong type
            // throws before the map or the changed flag is touched.
            values.put(column, engine.CheckValue(engine.GetColumn(column), value));
            changed = true;
        }

        public String GetString(String column)
        {
            return (String)GetValue(column, typeof(String));
        }

        public int GetInt(String column)
        {
            return (int)GetValue(column, typeof(int));
        }

        public int GetPropertyInt(String column)
        {
            return GetInt(column);
        }

        public Stream GetStream(String column)
        {
            return (Stream)GetValue(column, typeof(Stream));
        }

        public double GetDouble(String column)
        {
            return (double)GetValue(column, typeof(double));
        }

        public DateTime GetDateTime(String column)
        {
            return (DateTime)GetValue(column, typeof(DateTime));
        }

        /// <summary>
        /// Writes the values changed by SetValue.
        /// </summary>
        public void Save()
        {
            CheckNotDeleted();
            if (changed)
            {
                // UpdateRow returns every column as now stored, so a Stream set for a blob comes
                // back here as its BlobFile.
                values = engine.UpdateRow(rowId, values);
                changed = false;
            }
        }

        public void Delete()
        {
            CheckNotDeleted();
            engine.DeleteRow(rowId);
            // Set only after DeleteRow succeeds, so a failed delete leaves the row usable.
            deleted = true;
        }

        private object GetValue(String column, Type type)
        {
            object value = GetValue(column);
            // A null value fails this test, so a column set to null and not yet saved throws
            // InvalidTypeException from the typed getters.
            if (!type.IsInstanceOfType(value))
            {
                throw new InvalidTypeException("Column '" + column + "' of table '" + engine.GetTableName() + "' does not hold " + type.Name + " values", column);
            }
            return value;
        }

        private void CheckNotDeleted()
        {
            if (deleted)
            {
                throw new OperationException("Row " + rowId + " of table '" + engine.GetTableName() + "' has been deleted");
            }
        }
    }
}
