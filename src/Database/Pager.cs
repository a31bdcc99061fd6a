using System;
using System.Collections;

namespace Database
{
    /// <summary>
    /// The open form of a DataStore: one StorageEngine per attached table,
    /// reached by table name through GetAccessor. Each record file is read
    /// and written through a buffer of pageSize bytes.
    /// </summary>
    internal class Pager : IPageHost, IStorage
    {
        /// <summary>
        /// Reports how far a rebuild of the indexes of table source has come.
        /// </summary>
        public delegate void ProgressHandler(String source, int position, int total);

        private DataStore store;
        private StorageOptions options;
        private ArrayList engines = new ArrayList();
        private ProgressHandler progressHandler;
        private bool closed;

        public Pager(DataStore store, int pageSize)
        {
            this.store = store;
            options = new StorageOptions(pageSize);
        }

        public void SetProgressHandler(ProgressHandler handler)
        {
            progressHandler = handler;
        }

        public StorageOptions GetOptions()
        {
            return options;
        }

        internal DataStore GetStore()
        {
            return store;
        }

        /// <summary>
        /// Opens the engine of the table. A table whose records cannot be read
        /// throws CorruptFileException and is not opened.
        /// </summary>
        public IDatabaseHost OpenHost(String name, StorageOptions options)
        {
            CheckOpen();
            if (FindEngine(name) != null)
            {
                throw new OperationException("Table '" + name + "' is already open");
            }
            StorageEngine engine = new StorageEngine(this, store.GetTable(name), options);
            engine.Open();
            engines.Add(engine);
            return engine;
        }

        public IStorageAccessor GetAccessor(String name)
        {
            CheckOpen();
            StorageEngine engine = FindEngine(name);
            if (engine == null)
            {
                throw new MissingTableException("No open table with this name", name);
            }
            engine.CheckReady();
            return engine;
        }

        public String Name
        {
            get
            {
                return store.GetName();
            }
        }

        public String Path
        {
            get
            {
                return store.GetFolder();
            }
        }

        public int Version
        {
            get
            {
                return store.GetFileVersion();
            }
        }

        /// <summary>
        /// Writes the buffered records and the indexes of every table.
        /// </summary>
        public void Flush()
        {
            CheckOpen();
            foreach (StorageEngine engine in engines)
            {
                engine.Flush();
            }
        }

        /// <summary>
        /// Builds again the indexes of the tables that need it (all of them
        /// when force is set) from their records, and saves them.
        /// </summary>
        public void Rebuild(bool force)
        {
            CheckOpen();
            foreach (StorageEngine engine in engines)
            {
                if (force || engine.NeedsRebuild())
                {
                    engine.RebuildIndexes(progressHandler);
                }
            }
        }

        /// <summary>
        /// Flushes and closes every table. The accessors stop working.
        /// </summary>
        public void Close()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            Exception failure = null;
            foreach (StorageEngine engine in engines)
            {
                try
                {
                    engine.Close();
                }
                catch (Exception ex)
                {
                    if (failure == null)
                    {
                        failure = ex;
                    }
                }
            }
            engines.Clear();
            store.DetachPager();
            if (failure != null)
            {
                throw failure;
            }
        }

        private StorageEngine FindEngine(String name)
        {
            foreach (StorageEngine engine in engines)
            {
                if (engine.GetTableName() == name)
                {
                    return engine;
                }
            }
            return null;
        }

        private void CheckOpen()
        {
            if (closed)
            {
                throw new OperationException("The store is closed");
            }
        }
    }
}
