/*
 * Keeps the schema of a file-based database: a name-keyed set of TableSchema objects, written by
 * Save to one structure file and read back by Load, plus an optional Pager that the tables attach
 * to. Load decides from the stored version and from each table whether a rebuild is needed. While
 * needsRebuild is set, Load opens no pager. Rebuild runs the pager's rebuild, closes the pager and
 * clears the flag. Progress from a rebuilding pager goes through HandleProgress to OnChanged and
 * to the handlers added with AddChangeHandler.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using Callbacks;
using Resources;

namespace Database
{
    public class DataStore
    {
        /// <summary>
        /// Format version written by Save. A structure file with a lower number forces a full
        /// rebuild on Load.
        /// </summary>
        private const int CurrentVersion = 3;
        private String baseName, directory;
        /// <summary>
        /// Maps table name to TableSchema. ListDictionary keeps insertion order, which is the order
        /// tables are saved and attached.
        /// </summary>
        private ListDictionary tables = new ListDictionary();
        /// <summary>
        /// Version of the last structure file read or written. A store that was never loaded starts
        /// at CurrentVersion.
        /// </summary>
        private int fileVersion = CurrentVersion;
        /// <summary>
        /// Set by Load for an old file or a table that asks for it, and by EnsurePager when a table
        /// fails to attach. Cleared by Rebuild and Reset.
        /// </summary>
        private bool needsRebuild;
        private Pager pager;
        private String label = "undefined";
        private SyncMode mode = SyncMode.Normal;
        /// <summary>
        /// Passed to Pager.Rebuild. Only Load sets it, when the file version is below
        /// CurrentVersion.
        /// </summary>
        private bool forceRebuild;
        private ChangeHandler changeHandlers;

        public DataStore(String directory, String baseName, SyncMode mode)
        {
            this.mode = mode;
            Init(directory, baseName);
        }

        public DataStore(String directory, String baseName)
        {
            Init(directory, baseName);
        }

        private void Init(String directory, String baseName)
        {
            this.directory = directory;
            this.baseName = baseName;
        }

        public SyncMode GetMode()
        {
            return mode;
        }

        public void SetLabel(String value)
        {
            label = value;
        }

        public String GetLabel()
        {
            return label;
        }

        public void FlushPager()
        {
            pager.Flush();
        }

        public TableSchema CreateTable(String tableName)
        {
            // Names are compared with the dictionary's default equality, which for strings is
            // case-sensitive, so "Orders" and "orders" are two different tables.
            if (!tables.Contains(tableName))
            {
                TableSchema table = new TableSchema(tableName, this);
                tables.Add(tableName, table);
                return table;
            }
            throw new DuplicateTableException("Table with this name already exists", tableName);
        }

        public TableSchema GetTable(String tableName)
        {
            if (!tables.Contains(tableName))
            {
                throw new MissingTableException(String.Empty, tableName);
            }
            return (TableSchema)tables[tableName];
        }

        public void Save()
        {
            LockHelper.Enter(this);
            String path = DatabaseFiles.BuildStructurePath(directory, baseName);
            System.IO.FileStream stream = null;
            System.IO.BinaryWriter writer = null;
            try
            {
                stream = System.IO.File.Create(path);
                writer = new System.IO.BinaryWriter(stream);
                // The layout is the marker string, the version, the label, the table count, then
                // each table's record. Load reads in exactly this order.
                writer.Write("DB");
                writer.Write(CurrentVersion);
                // Records that the file on disk is now at the current format.
                fileVersion = CurrentVersion;
                writer.Write(label);
                writer.Write(tables.Count);
                IEnumerator enumerator = tables.Values.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ((TableSchema)enumerator.Current).Save(writer);
                }
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                // Releases the monitor on this instance even when writing throws.
                Monitor.Exit(this);
            }
        }

        public bool IsClean()
        {
            return !needsRebuild;
        }

        public void Rebuild()
        {
            if (pager == null)
            {
                // With no pager open, one is created just for the rebuild and every table is
                // attached to it. A table that fails to attach is skipped, and the rebuild goes
                // on.
                pager = new Pager(this, 8192);
                pager.SetProgressHandler(new Pager.ProgressHandler(HandleProgress));
                IPageHost host = pager;
                IEnumerator enumerator = tables.Values.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    try
                    {
                        ((TableSchema)enumerator.Current).Attach(host);
                    }
                    catch (StructureException)
                    {
                    }
                }
            }
            // After the rebuild the pager is closed and dropped, so a later EnsurePager opens a
            // fresh one. needsRebuild is cleared, which makes IsClean return true.
            pager.Rebuild(forceRebuild);
            pager.Close();
            pager = null;
            needsRebuild = false;
        }

        public int TableCount()
        {
            return tables.Count;
        }

        public void Open()
        {
            Load(false);
        }

        public void Load(bool skipPager)
        {
            LockHelper.Enter(this);
            // Reset closes any open pager and empties the table map first, so tables from an
            // earlier load never mix with those read here.
            Reset();
            String path = DatabaseFiles.BuildStructurePath(directory, baseName);
            System.IO.FileStream stream = null;
            System.IO.BinaryReader reader = null;
            try
            {
                stream = System.IO.File.Open(path, System.IO.FileMode.Open,
                    System.IO.FileAccess.ReadWrite);
                reader = new System.IO.BinaryReader(stream);
                if (reader.ReadString() != "DB")
                {
                    throw new CorruptFileException("'" + path + "' is not a structure file");
                }
                fileVersion = reader.ReadInt32();
                // Only files of version 1 and above carry a label. For version 0, the label
                // already held is kept.
                if (fileVersion > 0)
                {
                    label = reader.ReadString();
                }
                // Example: a version 2 file is below CurrentVersion 3, so both flags are set, and
                // Rebuild must run before a pager is opened.
                if (fileVersion < CurrentVersion)
                {
                    needsRebuild = true;
                    forceRebuild = true;
                }
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    TableSchema table = new TableSchema(reader, this);
                    if (table.NeedsRebuild())
                    {
                        needsRebuild = true;
                    }
                    tables.Add(table.GetName(), table);
                }
                // No pager is opened while a rebuild is pending or when the caller passes
                // skipPager. OpenPager or Rebuild can open one later.
                if (!(needsRebuild || (skipPager)))
                {
                    pager = EnsurePager(8192);
                }
            }
            catch (System.IO.EndOfStreamException)
            {
                // A file that ends early surfaces as CorruptFileException rather than the raw
                // end-of-stream error.
                throw new CorruptFileException("'" + path + "' ends too early");
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                Monitor.Exit(this);
            }
        }

        public int GetFileVersion()
        {
            return fileVersion;
        }

        public String GetFolder()
        {
            return directory;
        }

        public String GetName()
        {
            return baseName;
        }

        public IStorage GetPageSource()
        {
            return OpenPager(8192);
        }

        public IStorage OpenPager(int pageSize)
        {
            // Every call switches the store to SyncMode.Normal, whatever mode it was constructed
            // with.
            mode = SyncMode.Normal;
            return EnsurePager(pageSize);
        }

        private Pager EnsurePager(int pageSize)
        {
            // pageSize matters only when no pager exists yet. An open pager is returned as it is,
            // whatever its page size.
            if (pager == null)
            {
                pager = new Pager(this, pageSize);
                IPageHost host = pager;
                IEnumerator enumerator = tables.Values.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    try
                    {
                        ((TableSchema)enumerator.Current).Attach(host);
                    }
                    catch (StructureException)
                    {
                        // Unlike Rebuild, a failed attach here marks the store as needing a
                        // rebuild. The pager is still returned.
                        needsRebuild = true;
                    }
                }
            }
            return pager;
        }

        private void HandleProgress(String source, int position, int total)
        {
            OnChanged(source, position, total);
        }

        public void Reset()
        {
            // Closes the pager and clears the tables and the rebuild flag. label, mode,
            // fileVersion and forceRebuild keep their values.
            if (pager != null)
            {
                pager.Close();
                pager = null;
            }
            needsRebuild = false;
            tables.Clear();
        }

        internal void DetachPager()
        {
            // Drops the reference without closing the pager.
            pager = null;
        }

        public void Drop()
        {
            // Reset, and with it the clearing of the table map, runs only when a pager is open.
            // The folder's database files are deleted either way.
            if (pager != null)
            {
                Reset();
            }
            DatabaseFiles.DeleteAll(directory);
        }

        public void AddChangeHandler(ChangeHandler handler)
        {
            ChangeHandler previous, current;
            previous = changeHandlers;
            // Lock-free update. The handler is combined onto the delegate that was read, and the
            // result is published only if the field still holds that delegate. If another thread
            // changed it meanwhile, CompareExchange returns the newer value and the loop retries
            // on it.
            do
            {
                current = previous;
                ChangeHandler updated = (ChangeHandler)ChangeHandler.Combine(current, handler);
                previous = Interlocked.CompareExchange(ref changeHandlers, updated, current);
            }
            while (previous != current);
        }

        public void RemoveChangeHandler(ChangeHandler handler)
        {
            ChangeHandler previous, current;
            previous = changeHandlers;
            do
            {
                current = previous;
                // Uses the same retry loop as AddChangeHandler. Removing a handler that was never
                // added leaves the chain unchanged.
                ChangeHandler updated = (ChangeHandler)ChangeHandler.Remove(current, handler);
                previous = Interlocked.CompareExchange(ref changeHandlers, updated, current);
            }
            while (previous != current);
        }

        public void OnChanged(String source, int position, int total)
        {
            if (changeHandlers != null)
            {
                changeHandlers(source, position, total);
            }
        }

        /// <summary>
        /// Callback signature for progress: a source name, the current position and the total.
        /// </summary>
        public delegate void ChangeHandler(String source, int position, int total);
    }
}
