/*
 * Runs one table: its rows live in an append-only record file, and its indexes are Table objects
 * kept in memory. Open builds the fields, factories and indexes from the schema, then scans the
 * file so that offsets maps each live row id to the position of its current record, and then loads
 * the indexes. Every write appends or marks records through the one shared buffer, updates offsets
 * and the indexes, and flushes. Queries turn index entries into row ids and hand them to a
 * RecordSet, which reads each row back through LoadRow. CheckReady gates every access: the table
 * must be open and its indexes must not need a rebuild. The public methods lock on the engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using App.Trees;
using Behaviours;
using Resources;

namespace Database
{
    /// <summary>
    /// The open form of one table.
    /// The rows live in the table's record file (&lt;name&gt;.&lt;table&gt;.table.nidb):
    /// a header, then one record per row version: row id, live flag, field
    /// count, then the fields in column order (a field missing at the end
    /// reads as its default). An update appends the new version and marks the
    /// old one dead, a delete marks it dead, and PurgeDeleted drops the dead
    /// records. Every index (an indexed column, or a compound index over two
    /// columns) is a Table kept in memory and saved to its index file by Flush
    /// and Close.
    /// As an IStorageAccessor: SetValue fills a new row and Commit inserts it;
    /// the queries return the matching rows, which can be changed (SetValue,
    /// Save) or deleted.
    /// </summary>
    internal class StorageEngine : IDatabaseHost, IStorageAccessor
    {
        /// <summary>
        /// The header is two Int32 values, the magic number and the record format.
        /// </summary>
        internal const int HeaderSize = 8;
        private const int Magic = 0x4244494E;
        private const int RecordFormat = 1;
        /// <summary>
        /// The state byte that follows a record's row id. MarkDead overwrites it in place.
        /// </summary>
        private const byte DeadRecord = 0;
        private const byte LiveRecord = 1;
        /// <summary>
        /// RebuildIndexes reports progress every this many rows, and once more at the end.
        /// </summary>
        private const int ProgressStep = 1000;

        private Pager pager;
        private TableSchema schema;
        private DataStore store;
        private StorageOptions options;
        /// <summary>
        /// The fields in column order, which is also the order of the fields inside each record.
        /// factories uses the same indexes.
        /// </summary>
        private ArrayList fields = new ArrayList();
        private FieldFactory[] factories;
        /// <summary>
        /// Every index by name: a column index under the column's name, a compound index under
        /// "first#second". Column indexes are also reached through their field's Metadata, and
        /// compound ones through compoundIndexes.
        /// </summary>
        private Hashtable indexes = new Hashtable();
        private ArrayList compoundIndexes = new ArrayList();
        /// <summary>
        /// reader and writer both work on buffer, so every read or write sets buffer.Position
        /// first.
        /// </summary>
        private FileStream file;
        private BufferedStream buffer;
        private BinaryReader reader;
        private BinaryWriter writer;
        /// <summary>
        /// Only live rows are here, each mapped to the start of its current record; Count is its
        /// size. A dead record or an older version is absent.
        /// </summary>
        private Dictionary<int, long> offsets = new Dictionary<int, long>();
        /// <summary>
        /// Row ids start at 1. ReadRecords raises this past every id in the file, dead records
        /// included, so an id is never handed out twice.
        /// </summary>
        private int nextRowId = 1;
        /// <summary>
        /// Counts the dead record versions in the file. PurgeDeleted drops them and does nothing
        /// while this is zero.
        /// </summary>
        private int deadRecords;
        /// <summary>
        /// The values of the row being built by SetValue. Commit inserts them and Rollback clears
        /// them.
        /// </summary>
        private KeyValueMap<String, Object> pending = new KeyValueMap<String, Object>();
        /// <summary>
        /// Streams opened on each blob, keyed by blob id, so that ReleaseBlob and Close can close
        /// them.
        /// </summary>
        private Dictionary<String, List<Stream>> blobStreams = new Dictionary<String, List<Stream>>();
        private bool open;
        private bool needsRebuild;

        internal StorageEngine(Pager pager, TableSchema schema, StorageOptions options)
        {
            this.pager = pager;
            this.schema = schema;
            this.options = options;
            store = pager.GetStore();
        }

#region Opening and closing

        /// <summary>
        /// Creates the columns and the indexes, reads the record file and
        /// loads the indexes. Indexes that cannot be loaded, or do not hold
        /// every row, mark the table for a rebuild (in Immediate mode they are
        /// always rebuilt here, since that mode does not read them).
        /// </summary>
        internal void Open()
        {
            // On any failure the table is left closed and the record file released before the
            // exception propagates.
            try
            {
                foreach (ColumnDefinition column in schema.GetColumns())
                {
                    AddField(column.CreateColumn(this, column.GetName()));
                }
                // Built only after every column has been added, so the factories stay parallel to
                // the final fields list.
                factories = new FieldFactory[fields.Count];
                for (int i = 0; i < fields.Count; i++)
                {
                    factories[i] = ((SerializedField)fields[i]).CreateFactory();
                }
                foreach (ColumnDefinition column in schema.GetColumns())
                {
                    if (column.IsIndexed())
                    {
                        SerializedField field = GetField(column.GetName());
                        FieldFactory factory = field.CreateFactory();
                        // One factory from the column's own field serves the index for all three
                        // of its factory roles.
                        RegisterTable(column.GetName(), new Table(this, column.GetName(), field.CreateDescriptor(), factory, factory, factory));
                    }
                }
                foreach (String[] pair in schema.GetCompoundIndexes())
                {
                    ValueSerializer serializer = new PairSerializer(GetField(pair[0]).CreateDescriptor(), GetField(pair[1]).CreateDescriptor());
                    // The "#" name is the one GetCompoundIndex looks up, so only the column order
                    // given by the schema finds it.
                    String indexName = pair[0] + "#" + pair[1];
                    RegisterTable(indexName, new Table(this, indexName, serializer, new RecordValue(), new RecordValue(), new RecordValue()));
                }
                // The records are read before the indexes are checked, because offsets.Count is
                // the number of rows each index must hold.
                OpenRecords();
                ReadRecords();
                foreach (Table index in indexes.Values)
                {
                    try
                    {
                        index.Load();
                    }
                    catch (StructureException)
                    {
                        // An index that fails to load is still compared by row count below. In
                        // either case it is kept, and the table is flagged for a rebuild.
                        needsRebuild = true;
                    }
                    // An index with 9 rows over a file with 10 live rows, for example, flags a
                    // rebuild.
                    if (index.GetRowCount() != offsets.Count)
                    {
                        needsRebuild = true;
                    }
                }
                // Set before the rebuild below, because RebuildIndexes throws on a table that is
                // not open.
                open = true;
                if (store.GetMode() == SyncMode.Immediate)
                {
                    // Rebuilding clears needsRebuild, so in Immediate mode a freshly opened table
                    // is always ready.
                    RebuildIndexes(null);
                }
            }
            catch (Exception)
            {
                open = false;
                CloseRecords();
                throw;
            }
        }

        private String GetRecordPath()
        {
            return DatabaseFiles.BuildTablePath(store.GetFolder(), store.GetName(), GetTableName());
        }

        private void OpenRecords()
        {
            // OpenOrCreate: a table without a record file starts with an empty one, which gets its
            // header below.
            file = File.Open(GetRecordPath(), FileMode.OpenOrCreate, FileAccess.ReadWrite);
            buffer = new BufferedStream(file, options.GetPageSize());
            reader = new BinaryReader(buffer);
            writer = new BinaryWriter(buffer);
            // The position is left just past the header in both branches.
            if (buffer.Length == 0)
            {
                writer.Write(Magic);
                writer.Write(RecordFormat);
                buffer.Flush();
            }
            else if (buffer.Length < HeaderSize || reader.ReadInt32() != Magic || reader.ReadInt32() != RecordFormat)
            {
                throw new CorruptFileException("'" + GetRecordPath() + "' is not a record file of this version");
            }
        }

        private void CloseRecords()
        {
            if (buffer != null)
            {
                try
                {
                    // If flushing fails, the finally block still closes the streams and clears the
                    // fields.
                    buffer.Flush();
                }
                finally
                {
                    buffer.Close();
                    file.Close();
                    // Nulling buffer makes a second call a no-op, as in Close after a failed Open.
                    buffer = null;
                    file = null;
                    reader = null;
                    writer = null;
                }
            }
        }

        /// <summary>
        /// Reads the whole record file: the position of each live row and the
        /// next free row id.
        /// </summary>
        private void ReadRecords()
        {
            // Scans the file from the header to its end, one record at a time.
            long length = buffer.Length;
            long position = HeaderSize;
            // Reused for every record and then discarded: the fields are read only to find where
            // the next record starts, since records vary in length.
            object[] values = new object[fields.Count];
            try
            {
                while (position < length)
                {
                    buffer.Position = position;
                    int rowId = reader.ReadInt32();
                    byte state = reader.ReadByte();
                    ReadFields(values);
                    // Checked after the fields are read, so a bad state byte is reported at the
                    // position where its record starts.
                    if (rowId <= 0 || (state != LiveRecord && state != DeadRecord))
                    {
                        throw new CorruptFileException("Bad record at " + position + " in '" + GetRecordPath() + "'");
                    }
                    if (state == LiveRecord)
                    {
                        // A second live record of the same id: the later one in the file wins, and
                        // the earlier one counts as dead.
                        if (offsets.ContainsKey(rowId))
                        {
                            deadRecords++;
                        }
                        offsets[rowId] = position;
                    }
                    else
                    {
                        deadRecords++;
                    }
                    // Dead records count too, so the id of a deleted row is not reused.
                    if (rowId >= nextRowId)
                    {
                        nextRowId = rowId + 1;
                    }
                    position = buffer.Position;
                }
            }
            catch (IOException)
            {
                throw new CorruptFileException("'" + GetRecordPath() + "' ends inside the record at " + position);
            }
            catch (ValueException ex)
            {
                throw new CorruptFileException("Bad record at " + position + " in '" + GetRecordPath() + "': " + ex.Message);
            }
        }

        internal bool IsOpen()
        {
            return open;
        }

        internal bool NeedsRebuild()
        {
            return needsRebuild;
        }

        /// <summary>
        /// Throws unless the table can be read and written.
        /// </summary>
        internal void CheckReady()
        {
            if (!open)
            {
                throw new OperationException("Table '" + GetTableName() + "' is closed");
            }
            // Writes are refused while the indexes are stale, because they could not be kept in
            // step with the records.
            if (needsRebuild)
            {
                throw new OperationException("The indexes of table '" + GetTableName() + "' must be rebuilt (DataStore.Rebuild)");
            }
        }

        /// <summary>
        /// Fills every index again from the records, then saves them.
        /// </summary>
        internal void RebuildIndexes(Pager.ProgressHandler progress)
        {
            // Runs under the engine lock, so no write can interleave with the refill.
            lock (this)
            {
                if (!open)
                {
                    throw new OperationException("Table '" + GetTableName() + "' is closed");
                }
                foreach (Table index in indexes.Values)
                {
                    index.Reset();
                }
                // Sorted by position so the file is read from start to end.
                List<long> positions = new List<long>(offsets.Values);
                positions.Sort();
                int done = 0;
                foreach (long position in positions)
                {
                    int rowId;
                    object[] values = ReadRecordAt(position, out rowId);
                    AddToIndexes(rowId, values);
                    done++;
                    // With 2500 rows, for example, this reports 1000 and 2000, and the call after
                    // the loop reports 2500.
                    if (progress != null && done % ProgressStep == 0)
                    {
                        progress(GetTableName(), done, positions.Count);
                    }
                }
                if (progress != null)
                {
                    progress(GetTableName(), done, positions.Count);
                }
                // Cleared before saving, so the refilled indexes count as valid even if saving
                // them throws.
                needsRebuild = false;
                SaveIndexes();
            }
        }

        /// <summary>
        /// Writes the buffered records and saves the indexes.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                if (!open)
                {
                    return;
                }
                buffer.Flush();
                // Indexes that still need a rebuild are not written to their files.
                if (!needsRebuild)
                {
                    SaveIndexes();
                }
            }
        }

        private void SaveIndexes()
        {
            foreach (Table index in indexes.Values)
            {
                index.Save();
            }
        }

        internal void Close()
        {
            lock (this)
            {
                if (!open)
                {
                    return;
                }
                try
                {
                    // Flush locks the engine again, which works because the lock is reentrant. The
                    // finally block closes the blob streams and the record file even when Flush
                    // throws.
                    Flush();
                }
                finally
                {
                    open = false;
                    foreach (List<Stream> streams in blobStreams.Values)
                    {
                        foreach (Stream stream in streams)
                        {
                            stream.Close();
                        }
                    }
                    blobStreams.Clear();
                    CloseRecords();
                }
            }
        }

#endregion
#region IDatabaseHost

        public void AddField(SerializedField field)
        {
            fields.Add(field);
        }

        public SerializedField GetField(String name)
        {
            foreach (SerializedField field in fields)
            {
                if (field.FieldName == name)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds an index: a column's (named after it) or a compound one (named
        /// "first#second").
        /// </summary>
        public void RegisterTable(String name, ITable table)
        {
            // A name that matches a field makes the index that column's index through Metadata.
            // Any other name counts as a compound index.
            indexes[name] = table;
            SerializedField field = GetField(name);
            if (field != null)
            {
                field.Metadata = table;
            }
            else
            {
                compoundIndexes.Add(table);
            }
        }

        public void UnregisterTable(String name, ITable table)
        {
            indexes.Remove(name);
            SerializedField field = GetField(name);
            if (field != null)
            {
                field.Metadata = null;
            }
            // Removed from both places, since the name alone does not tell which kind the index
            // was.
            compoundIndexes.Remove(table);
        }

        public ArrayList GetFields()
        {
            // A copy, so callers cannot change the engine's column list.
            return new ArrayList(fields);
        }

        public String GetTableName()
        {
            return schema.GetName();
        }

        public IDatabase Owner
        {
            get
            {
                return pager;
            }
        }

        public int GetVersion()
        {
            return store.GetFileVersion();
        }

        public SyncMode GetMode()
        {
            return store.GetMode();
        }

        public DataStore GetStore()
        {
            return store;
        }

#endregion
#region Blobs

        /// <summary>
        /// Remembers a stream opened on a blob, to close it when the blob is
        /// deleted or the table closed.
        /// </summary>
        internal void TrackStream(String blobId, Stream stream)
        {
            // Locks the stream map rather than the engine, so blob streams can be tracked without
            // holding the table lock.
            lock (blobStreams)
            {
                List<Stream> streams;
                if (!blobStreams.TryGetValue(blobId, out streams))
                {
                    streams = new List<Stream>();
                    blobStreams[blobId] = streams;
                }
                // Streams that can no longer read are pruned first, so the list does not grow with
                // ones already closed.
                streams.RemoveAll(delegate (Stream s) { return !s.CanRead; });
                streams.Add(stream);
            }
        }

        /// <summary>
        /// Closes the streams opened on the blob.
        /// </summary>
        internal void ReleaseBlob(String blobId)
        {
            lock (blobStreams)
            {
                List<Stream> streams;
                if (blobStreams.TryGetValue(blobId, out streams))
                {
                    foreach (Stream stream in streams)
                    {
                        stream.Close();
                    }
                    blobStreams.Remove(blobId);
                }
            }
        }

#endregion
#region Records

        private void ReadFields(object[] values)
        {
            // The field count is one byte. A record with fewer fields than the table has columns
            // gets defaults for the rest.
            int count = reader.ReadByte();
            if (count > fields.Count)
            {
                throw new ValueException("The record has " + count + " fields; the table has " + fields.Count + " columns");
            }
            for (int i = 0; i < fields.Count; i++)
            {
                SerializedField field = (SerializedField)fields[i];
                if (i < count)
                {
                    // The field object serves as the read buffer: its value is copied into the
                    // array before the next record overwrites it.
                    field.Read(reader);
                    values[i] = field.Value();
                }
                else
                {
                    values[i] = DefaultValue(field.Kind());
                }
            }
        }

        private object[] ReadRecordAt(long position, out int rowId)
        {
            buffer.Position = position;
            rowId = reader.ReadInt32();
            // The state byte is skipped, so this reads dead records as well as live ones.
            reader.ReadByte();
            object[] values = new object[fields.Count];
            ReadFields(values);
            return values;
        }

        /// <summary>
        /// Writes a live record; returns the values written (the index keys).
        /// </summary>
        private object[] WriteRecord(BinaryWriter target, int rowId, object[] values)
        {
            target.Write(rowId);
            target.Write(LiveRecord);
            // A new record always has one field per current column.
            target.Write((byte)fields.Count);
            object[] written = new object[fields.Count];
            for (int i = 0; i < fields.Count; i++)
            {
                SerializedField field = (SerializedField)fields[i];
                // Each field is loaded with the value and then written. The value Write returns is
                // what the indexes are given as the row's key.
                field.Value(values[i]);
                written[i] = field.Write(target);
            }
            return written;
        }

        private long AppendRecord(int rowId, object[] values, out object[] written)
        {
            // Records are only ever appended. The start position returned here is what offsets
            // records.
            buffer.Seek(0, SeekOrigin.End);
            long position = buffer.Position;
            written = WriteRecord(writer, rowId, values);
            return position;
        }

        private void MarkDead(long position)
        {
            // The 4 skips the Int32 row id and lands on the state byte.
            buffer.Position = position + 4;
            writer.Write(DeadRecord);
            deadRecords++;
        }

        private void AfterWrite()
        {
            buffer.Flush();
            if (store.GetMode() == SyncMode.Immediate)
            {
                // In Immediate mode the data is also flushed to disk, not only to the FileStream.
                file.Flush(true);
            }
        }

        /// <summary>
        /// The values of a row to write: those of the map, else the stored
        /// ones (or none for a new row). A blob column takes a Stream, which is
        /// copied into a new blob file; a new row without one gets an empty blob.
        /// </summary>
        private object[] PrepareValues(KeyValueMap<String, Object> changes, object[] stored)
        {
            object[] values = new object[fields.Count];
            for (int i = 0; i < fields.Count; i++)
            {
                SerializedField field = (SerializedField)fields[i];
                // An update starts from the stored values, so only the columns named in the map
                // change.
                object value = stored != null ? stored[i] : null;
                if (changes.containsKey(field.FieldName))
                {
                    value = changes.get(field.FieldName);
                }
                if (field.Kind() == ColumnKind.Blob)
                {
                    if (value is Stream)
                    {
                        // The stream's content goes into a new blob. A stored BlobFile passes
                        // through unchanged.
                        value = new BlobFile(this, (Stream)value);
                    }
                    else if (value == null)
                    {
                        // A blob column always gets a blob, even when a new row sets none.
                        value = new BlobFile(this, new MemoryStream());
                    }
                }
                values[i] = value;
            }
            return values;
        }

        private long GetPosition(int rowId)
        {
            long position;
            if (!offsets.TryGetValue(rowId, out position))
            {
                throw new OperationException("Row " + rowId + " of table '" + GetTableName() + "' has been deleted");
            }
            return position;
        }

        private int InsertRow(KeyValueMap<String, Object> values)
        {
            object[] prepared = PrepareValues(values, null);
            // Post-increment: with nextRowId at 5, this row gets 5 and the next gets 6. Commit
            // holds the lock around this call.
            int rowId = nextRowId++;
            object[] written;
            offsets[rowId] = AppendRecord(rowId, prepared, out written);
            AddToIndexes(rowId, written);
            AfterWrite();
            return rowId;
        }

        /// <summary>
        /// Writes a new version of the row with the changed values; returns
        /// the row's values as now stored.
        /// </summary>
        internal KeyValueMap<String, Object> UpdateRow(int rowId, KeyValueMap<String, Object> changes)
        {
            lock (this)
            {
                CheckReady();
                long oldPosition = GetPosition(rowId);
                int storedId;
                object[] stored = ReadRecordAt(oldPosition, out storedId);
                object[] values = PrepareValues(changes, stored);
                object[] written;
                // The new version is appended before the old one is marked dead. The indexes then
                // drop the old keys and take the new ones.
                long position = AppendRecord(rowId, values, out written);
                MarkDead(oldPosition);
                offsets[rowId] = position;
                RemoveFromIndexes(rowId, stored);
                AddToIndexes(rowId, written);
                for (int i = 0; i < fields.Count; i++)
                {
                    BlobFile old = stored[i] as BlobFile;
                    // A blob is deleted only when its column now points to a different blob, which
                    // happens when a Stream was set. A blob left unchanged keeps its id.
                    if (old != null && old.GetId() != ((BlobFile)values[i]).GetId())
                    {
                        old.Delete();
                    }
                }
                AfterWrite();
                // Returned so that RecordRow.Save can replace its map with the stored values.
                return ToMap(written);
            }
        }

        internal void DeleteRow(int rowId)
        {
            lock (this)
            {
                CheckReady();
                long position = GetPosition(rowId);
                int storedId;
                object[] stored = ReadRecordAt(position, out storedId);
                MarkDead(position);
                // Once removed from offsets, the row is gone for Count and LoadRow, and
                // GetPosition throws for it.
                offsets.Remove(rowId);
                RemoveFromIndexes(rowId, stored);
                // The row's blobs go with it.
                foreach (object value in stored)
                {
                    if (value is BlobFile)
                    {
                        ((BlobFile)value).Delete();
                    }
                }
                AfterWrite();
            }
        }

        /// <summary>
        /// The row as stored now.
        /// </summary>
        internal RecordRow LoadRow(int rowId)
        {
            lock (this)
            {
                CheckReady();
                int storedId;
                object[] values = ReadRecordAt(GetPosition(rowId), out storedId);
                // Every call builds a new RecordRow from the record as it is now.
                return new RecordRow(this, rowId, ToMap(values));
            }
        }

        private KeyValueMap<String, Object> ToMap(object[] values)
        {
            KeyValueMap<String, Object> map = new KeyValueMap<String, Object>();
            for (int i = 0; i < fields.Count; i++)
            {
                map.put(((SerializedField)fields[i]).FieldName, values[i]);
            }
            return map;
        }

        /// <summary>
        /// A column index gets the column's value, and a compound index gets the pair built by
        /// MakePair.
        /// </summary>
        private void AddToIndexes(int rowId, object[] keys)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                ITable index = ((SerializedField)fields[i]).Metadata;
                if (index != null)
                {
                    index.AddRow(keys[i], rowId);
                }
            }
            foreach (ITable index in compoundIndexes)
            {
                index.AddRow(MakePair(index, keys), rowId);
            }
        }

        private void RemoveFromIndexes(int rowId, object[] keys)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                ITable index = ((SerializedField)fields[i]).Metadata;
                if (index != null)
                {
                    // Removal goes through the index's probe, set to the old key, so it reaches
                    // the entry holding this row id.
                    Value probe = index.GetKeyProbe();
                    probe.SetValue(keys[i]);
                    index.RemoveRow(probe, rowId);
                }
            }
            foreach (ITable index in compoundIndexes)
            {
                Value probe = index.GetKeyProbe();
                probe.SetValue(MakePair(index, keys));
                index.RemoveRow(probe, rowId);
            }
        }

        /// <summary>
        /// The key of a compound index (named "first#second") for the values
        /// of a row.
        /// </summary>
        private RecordKey MakePair(ITable index, object[] keys)
        {
            // The index's two names select the two columns, and the factories turn the row's
            // values into the two halves of the key.
            int first = fields.IndexOf(GetField(index.GetTableName()));
            int second = fields.IndexOf(GetField(index.GetColumnName()));
            return new RecordKey(factories[first].CreateFrom(keys[first]), factories[second].CreateFrom(keys[second]));
        }

        private static object DefaultValue(ColumnKind kind)
        {
            switch (kind)
            {
                // The value of a field that a record lacks, and the key that a null query value
                // stands for. A Blob column, and any other kind, gets null.
                case ColumnKind.Integer:
                    return 0;
                case ColumnKind.Text:
                    return String.Empty;
                case ColumnKind.Double:
                    return 0.0;
                case ColumnKind.DateTime:
                    return DateTime.MinValue;
                default:
                    return null;
            }
        }

#endregion
#region Columns and values

        /// <summary>
        /// The column; throws KeyLookupException if the table has none of that name.
        /// </summary>
        internal SerializedField GetColumn(String name)
        {
            SerializedField field = GetField(name);
            if (field == null)
            {
                // An unknown column name always throws instead of returning null, unlike GetField.
                throw new KeyLookupException("Table '" + GetTableName() + "' has no column '" + name + "'");
            }
            return field;
        }

        /// <summary>
        /// Returns the value if the column can hold it (null always can: it
        /// stands for the column's default); throws InvalidTypeException otherwise.
        /// </summary>
        internal object CheckValue(SerializedField field, object value)
        {
            if (value == null)
            {
                return null;
            }
            bool fits;
            switch (field.Kind())
            {
                case ColumnKind.Integer:
                    // The match is exact: a long or a short for an Integer column fails, as does a
                    // float for a Double column.
                    fits = value is int;
                    break;
                case ColumnKind.Text:
                    fits = value is String;
                    break;
                case ColumnKind.Double:
                    fits = value is double;
                    break;
                case ColumnKind.DateTime:
                    fits = value is DateTime;
                    break;
                case ColumnKind.Blob:
                    // A Blob column takes a new Stream, or the BlobFile of a stored row.
                    fits = value is Stream || value is BlobFile;
                    break;
                default:
                    fits = false;
                    break;
            }
            if (!fits)
            {
                throw new InvalidTypeException("Column '" + field.FieldName + "' of table '" + GetTableName() + "' cannot hold a " + value.GetType().Name, field.FieldName);
            }
            return value;
        }

        private object CheckKey(SerializedField field, object value)
        {
            value = CheckValue(field, value);
            // A null query value is turned into the column's default, so null on a Text column
            // looks up "".
            return value == null ? DefaultValue(field.Kind()) : value;
        }

        private Table GetIndex(String column)
        {
            Table index = (Table)GetColumn(column).Metadata;
            if (index == null)
            {
                // Only an index built from an indexed column of the schema can be queried here.
                // Any other column throws IndexException.
                throw new IndexException("Column '" + column + "' of table '" + GetTableName() + "' has no index");
            }
            return index;
        }

        private Table GetCompoundIndex(String column, String secondColumn)
        {
            // Both names are checked first, so an unknown column throws KeyLookupException rather
            // than IndexException.
            GetColumn(column);
            GetColumn(secondColumn);
            Table index = (Table)indexes[column + "#" + secondColumn];
            if (index == null)
            {
                throw new IndexException("Table '" + GetTableName() + "' has no compound index on '" + column + "' and '" + secondColumn + "'");
            }
            return index;
        }

#endregion
#region IStorageAccessor

        /// <summary>
        /// Sets a value of the new row that Commit inserts.
        /// </summary>
        public void SetValue(String name, object value)
        {
            lock (this)
            {
                CheckReady();
                // A value set twice for the same column keeps the later one.
                pending.put(name, CheckValue(GetColumn(name), value));
            }
        }

        /// <summary>
        /// Inserts the new row if values were set, and writes the records out.
        /// </summary>
        public void Commit()
        {
            lock (this)
            {
                CheckReady();
                if (pending.Count > 0)
                {
                    KeyValueMap<String, Object> values = pending;
                    // A fresh map is swapped in first, so pending is empty for the next row.
                    pending = new KeyValueMap<String, Object>();
                    InsertRow(values);
                }
                // Runs even when nothing was pending, so Commit always writes the buffered records
                // out.
                AfterWrite();
            }
        }

        /// <summary>
        /// Forgets the values of the new row.
        /// </summary>
        public void Rollback()
        {
            lock (this)
            {
                pending.clear();
            }
        }

        public bool IsDirty
        {
            get
            {
                return pending.Count > 0;
            }
        }

        public SyncMode SyncMode
        {
            get
            {
                return GetMode();
            }
        }

        /// <summary>
        /// The number of rows.
        /// </summary>
        public int Count
        {
            get
            {
                return offsets.Count;
            }
        }

        public ArrayList GetColumns()
        {
            ArrayList columns = new ArrayList();
            foreach (SerializedField field in fields)
            {
                columns.Add(new ColumnInfo(field.FieldName, field.Kind()));
            }
            return columns;
        }

        /// <summary>
        /// The rows whose indexed column equals the value, or (Prefix, on a
        /// Text column) starts with it. Text compares ignoring case. Equal rows
        /// come in insertion order, prefix matches by value; Descending reverses.
        /// </summary>
        public IStorageCollection Query(String column, object value, QueryMode mode, SortOrder order)
        {
            lock (this)
            {
                CheckReady();
                Table index = GetIndex(column);
                SerializedField field = GetColumn(column);
                IdCollection ids = new IdCollection();
                if (mode == QueryMode.Prefix)
                {
                    // A start of -1 tells CollectPrefix to find the start from the prefix itself.
                    CollectPrefix(index, field, value, -1, ids);
                }
                else
                {
                    Value probe = index.GetKeyProbe();
                    probe.SetValue(CheckKey(field, value));
                    Value found = index.Find(probe);
                    if (found != null)
                    {
                        ids.AddRange(found.GetRowIds());
                    }
                }
                // Only Descending reverses; any other order keeps the index order.
                return new RecordSet(this, ids, order == SortOrder.Descending);
            }
        }

        /// <summary>
        /// The rows whose indexed column lies between from and to (both
        /// included), in value order. With Prefix, on a Text column, values
        /// that start with to count as not above it.
        /// </summary>
        public IStorageCollection Query(String column, object from, object to, QueryMode mode)
        {
            lock (this)
            {
                CheckReady();
                Table index = GetIndex(column);
                SerializedField field = GetColumn(column);
                Value lower = index.GetLowerValue();
                Value upper = index.GetUpperValue();
                lower.SetValue(CheckKey(field, from));
                upper.SetValue(CheckKey(field, to));
                IdCollection ids = new IdCollection();
                index.CollectRange(ids, lower, upper);
                if (mode == QueryMode.Prefix)
                {
                    // IndexOf returns the index of an exact match, or the complement of the
                    // insertion point. The prefix scan starts just past a matching "to", which the
                    // range already holds, or at the insertion point. With "from" "a", "to" "c"
                    // and values "b", "c", "ca", "d", the range gives "b" and "c", the scan starts
                    // at 2, adds "ca", and stops at "d".
                    int after = index.IndexOf(upper);
                    CollectPrefix(index, field, to, after >= 0 ? after + 1 : ~after, ids);
                }
                return new RecordSet(this, ids, false);
            }
        }

        /// <summary>
        /// The rows whose column equals the value and whose second column lies
        /// between from and to (both included), in the order of the second
        /// column. Needs the compound index on the two columns.
        /// </summary>
        public IStorageCollection Query(String column, object value, String secondColumn, object from, object to)
        {
            lock (this)
            {
                CheckReady();
                Table index = GetCompoundIndex(column, secondColumn);
                int first = fields.IndexOf(GetField(column));
                int second = fields.IndexOf(GetField(secondColumn));
                object key = CheckKey(GetField(column), value);
                Value lower = index.GetLowerValue();
                Value upper = index.GetUpperValue();
                // Both bounds share the key of the first column, so the range covers only the
                // entries with that value, ordered by the second column.
                lower.SetValue(new RecordKey(factories[first].CreateFrom(key), factories[second].CreateFrom(CheckKey(GetField(secondColumn), from))));
                upper.SetValue(new RecordKey(factories[first].CreateFrom(key), factories[second].CreateFrom(CheckKey(GetField(secondColumn), to))));
                IdCollection ids = new IdCollection();
                index.CollectRange(ids, lower, upper);
                return new RecordSet(this, ids, false);
            }
        }

        /// <summary>
        /// Every row, in the order of the indexed column. The mode is not used.
        /// </summary>
        public IStorageCollection Query(String column, QueryMode mode)
        {
            lock (this)
            {
                CheckReady();
                IdCollection ids = new IdCollection();
                // The mode is ignored: every entry of the index is collected.
                GetIndex(column).CollectAll(ids);
                return new RecordSet(this, ids, false);
            }
        }

        /// <summary>
        /// The rows whose column equals the value and whose second column
        /// equals the second value. Needs the compound index on the two columns.
        /// </summary>
        public IStorageCollection Query(String column, object value, String secondColumn, object secondValue)
        {
            lock (this)
            {
                CheckReady();
                Table index = GetCompoundIndex(column, secondColumn);
                int first = fields.IndexOf(GetField(column));
                int second = fields.IndexOf(GetField(secondColumn));
                Value probe = index.GetKeyProbe();
                probe.SetValue(new RecordKey(factories[first].CreateFrom(CheckKey(GetField(column), value)),
                    factories[second].CreateFrom(CheckKey(GetField(secondColumn), secondValue))));
                IdCollection ids = new IdCollection();
                Value found = index.Find(probe);
                if (found != null)
                {
                    ids.AddRange(found.GetRowIds());
                }
                return new RecordSet(this, ids, false);
            }
        }

        /// <summary>
        /// The first row whose indexed column equals the value, or null.
        /// </summary>
        public IPropertyRow FindRow(String column, object value)
        {
            // Takes the lock through Query. The first row is the one inserted earliest among those
            // that match.
            IStorageCollection rows = Query(column, value, QueryMode.Equal, SortOrder.None);
            return ((ICollection)rows).Count > 0 ? rows.GetRow(0) : null;
        }

        /// <summary>
        /// Rewrites the record file without the dead records; returns how many
        /// were dropped.
        /// </summary>
        public int PurgeDeleted()
        {
            lock (this)
            {
                CheckReady();
                if (deadRecords == 0)
                {
                    return 0;
                }
                List<KeyValuePair<long, int>> rows = new List<KeyValuePair<long, int>>();
                foreach (KeyValuePair<int, long> entry in offsets)
                {
                    // Position first, so that sorting keeps the order of the file.
                    rows.Add(new KeyValuePair<long, int>(entry.Value, entry.Key));
                }
                rows.Sort(delegate (KeyValuePair<long, int> a, KeyValuePair<long, int> b) { return a.Key.CompareTo(b.Key); });
                String path = GetRecordPath();
                // The live records are first copied to a separate file. The record file is
                // replaced only after the copy is complete.
                String temporary = path + ".purge";
                Dictionary<int, long> newOffsets = new Dictionary<int, long>();
                using (FileStream target = File.Create(temporary))
                {
                    BinaryWriter targetWriter = new BinaryWriter(target);
                    targetWriter.Write(Magic);
                    targetWriter.Write(RecordFormat);
                    foreach (KeyValuePair<long, int> row in rows)
                    {
                        int rowId;
                        object[] values = ReadRecordAt(row.Key, out rowId);
                        newOffsets[row.Value] = target.Position;
                        // WriteRecord writes every record as live, with the same row id and
                        // values, including its blob references. The indexes hold row ids, not
                        // positions, so they need no change.
                        WriteRecord(targetWriter, row.Value, values);
                    }
                    targetWriter.Flush();
                }
                // Closed before the delete and move, since the shared buffer still holds the old
                // file open.
                CloseRecords();
                File.Delete(path);
                File.Move(temporary, path);
                // Reopening checks the new file's header and leaves the buffer on it.
                OpenRecords();
                offsets = newOffsets;
                int purged = deadRecords;
                deadRecords = 0;
                return purged;
            }
        }

#endregion

        /// <summary>
        /// Adds the ids of the values from position start (the probe's place
        /// when negative) on, while they begin with the prefix.
        /// </summary>
        private void CollectPrefix(Table index, SerializedField field, object prefix, int start, IdCollection ids)
        {
            // Prefix matching needs both a Text column and a string.
            if (field.Kind() != ColumnKind.Text || !(prefix is String))
            {
                throw new QueryException("Prefix queries need a Text column and a string value");
            }
            String text = (String)prefix;
            if (start < 0)
            {
                Value probe = index.GetKeyProbe();
                probe.SetValue(text);
                // A negative result is the complement of the place where the prefix would be
                // inserted.
                start = index.IndexOf(probe);
                if (start < 0)
                {
                    start = ~start;
                }
            }
            CompareInfo compare = CultureInfo.CurrentCulture.CompareInfo;
            int count = index.GetCount();
            for (int i = start; i < count; i++)
            {
                Value entry = index.GetValueAt(i);
                // The index is sorted, so the scan stops at the first value that does not begin
                // with the prefix, compared in the current culture ignoring case. With prefix "ab"
                // and values "aa", "ab", "abc", "b", the scan starts at "ab", adds "ab" and "abc",
                // and stops at "b".
                if (!compare.IsPrefix((String)entry.GetValue(), text, CompareOptions.IgnoreCase))
                {
                    break;
                }
                ids.AddRange(entry.GetRowIds());
            }
        }
    }
}
