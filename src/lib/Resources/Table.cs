/*
 * In-memory sorted index over one column, held in a RankedTree whose keys are Value objects. Each
 * Value carries the row ids that share its key. AddRow and RemoveRow maintain the tree and a
 * running row count, and Find, IndexOf, GetValueAt and the Collect methods query it by key or by
 * rank. Save writes the whole tree to an index file and Load reads it back, each opening buffered
 * streams for that call alone and closing them afterwards. The keyFactory argument builds new
 * entries and also supplies the reusable keyProbe.
 */
using System;
using System.Collections;
using System.IO;
using Database;
using App.Trees;

namespace Resources
{
    class Table : ITable, IPersistable
    {
        private RankedTree tree;
        private String fileName;
        private ValueSerializer serializer;
        private IDatabaseHost host;
        private FileStream fileStream;
        private BufferedStream bufferedStream;
        private BinaryWriter writer;
        private BinaryReader reader;
        private int rowCount;
        /// <summary>
        /// AddRow overwrites keyProbe on every call, using it as the search key. lowerValue and
        /// upperValue stay null when their factory is null.
        /// </summary>
        private Value keyProbe, lowerValue, upperValue;
        private String tableName, columnName;
        private FieldFactory factory;
        /// <summary>
        /// Host version captured at construction. Load uses it to choose the file layout.
        /// </summary>
        private int version;

        internal Table(IDatabaseHost owner, String indexName, ValueSerializer valueSerializer, FieldFactory keyFactory, FieldFactory lowerFactory, FieldFactory upperFactory)
        {
            factory = keyFactory;
            keyProbe = factory.CreateEmpty();
            if (lowerFactory != null)
            {
                lowerValue = lowerFactory.CreateEmpty();
            }
            if (upperFactory != null)
            {
                upperValue = upperFactory.CreateEmpty();
            }
            Init(owner, indexName, valueSerializer);
            // Example: "orders#date" gives table "orders" and column "date". A name that does not
            // split into exactly two parts leaves both null.
            String[] parts = indexName.Split('#');
            if (parts.Length == 2)
            {
                tableName = parts[0];
                columnName = parts[1];
            }
            // Must come after Init, because Init is what assigns host.
            version = host.GetVersion();
        }

        public int GetVersion()
        {
            return version;
        }

        public Value GetKeyProbe()
        {
            return keyProbe;
        }

        public Value GetLowerValue()
        {
            return lowerValue;
        }

        public Value GetUpperValue()
        {
            return upperValue;
        }

        private void Init(IDatabaseHost owner, String indexName, ValueSerializer valueSerializer)
        {
            serializer = valueSerializer;
            fileName = indexName;
            host = owner;
            tree = new RankedTree();
        }

        /// <summary>
        /// Clears the tree and row count in memory only. The file is unchanged until the next Save.
        /// </summary>
        public void Reset()
        {
            rowCount = 0;
            tree = new RankedTree();
        }

        public String GetTableName()
        {
            return tableName;
        }

        public String GetColumnName()
        {
            return columnName;
        }

        public String GetFileName()
        {
            return fileName;
        }

        /// <summary>
        /// Each close is wrapped on its own, so a failure is logged and the remaining streams still
        /// get closed. Reader and writer are closed only when the buffered stream was open. The
        /// fields are nulled for the next OpenStreams.
        /// </summary>
        private void CloseStreams()
        {
            if (bufferedStream != null)
            {
                try
                {
                    bufferedStream.Flush();
                }
                catch (Exception ex)
                {
                    Application.Game2.Errors.registerException(ex, "");
                }
                try
                {
                    bufferedStream.Close();
                }
                catch (Exception ex)
                {
                    Application.Game2.Errors.registerException(ex, "");
                }
                bufferedStream = null;
                try
                {
                    writer.Close();
                }
                catch (Exception ex)
                {
                    Application.Game2.Errors.registerException(ex, "");
                }
                writer = null;
                try
                {
                    reader.Close();
                }
                catch (Exception ex)
                {
                    Application.Game2.Errors.registerException(ex, "");
                }
                reader = null;
            }
            if (fileStream != null)
            {
                try
                {
                    fileStream.Close();
                }
                catch (Exception ex)
                {
                    Application.Game2.Errors.registerException(ex, "");
                }
                fileStream = null;
            }
        }

        private void OpenStreams(IDatabaseHost owner, FileMode mode)
        {
            // The index file path comes from the store's folder and name, the host's table name,
            // and this table's fileName. Reader and writer share the one buffered stream.
            DatabaseFiles.OpenBuffered(DatabaseFiles.BuildIndexPath(owner.GetStore().GetFolder(), owner.GetStore().GetName(), owner.GetTableName(), fileName), mode,
                out fileStream, out bufferedStream);
            reader = new BinaryReader(bufferedStream);
            writer = new BinaryWriter(bufferedStream);
        }

        public void Save()
        {
            try
            {
                // Truncate needs the file to exist and empties it. The layout written is the row
                // count, the entry count, then each entry as WriteNode writes it.
                OpenStreams(host, FileMode.Truncate);
                writer.Write(rowCount);
                writer.Write(tree.Count);
                tree.Walk(this);
                // Flushing inside the try lets write errors become a StructureException. The flush
                // in CloseStreams only logs its failures.
                bufferedStream.Flush();
            }
            catch (Exception ex)
            {
                Application.Game2.Errors.registerException(ex, "");
                // Any failure is logged and replaced by StructureException, so callers see a
                // single exception type.
                throw new StructureException("Cannot save structure");
            }
            finally
            {
                CloseStreams();
            }
        }

        public void Load()
        {
            try
            {
                // OpenOrCreate makes an empty file on first use. A zero-length file, or a host
                // mode equal to the enum's zero value, leaves the tree untouched.
                OpenStreams(host, FileMode.OpenOrCreate);
                if (fileStream.Length != 0 && (int)host.GetMode() != 0)
                {
                    rowCount = reader.ReadInt32();
                    // Layouts older than version 3 carry one more int after the row count; it is
                    // read and discarded.
                    if (GetVersion() < 3)
                    {
                        reader.ReadInt32();
                    }
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        // Each entry is its serialized key, then the id count, then that many ids,
                        // the order WriteNode uses.
                        Value entry = serializer.Read(reader);
                        tree.Add(entry);
                        int idCount = reader.ReadInt32();
                        for (int k = 0; k < idCount; k++)
                        {
                            entry.AddRowId(reader.ReadInt32());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Game2.Errors.registerException(ex, "");
                throw new StructureException("Cannot load structure");
            }
            finally
            {
                CloseStreams();
            }
        }

        public void Commit()
        {
            // Commit and Rollback both write the current in-memory tree. Neither restores an
            // earlier state.
            Save();
        }

        public void Rollback()
        {
            Save();
        }

        /// <summary>
        /// rowCount counts rows added minus rows removed, while GetCount counts distinct keys. Two
        /// rows with the same key add 2 here and 1 to GetCount.
        /// </summary>
        public int GetRowCount()
        {
            return rowCount;
        }

        public int GetCount()
        {
            return tree.Count;
        }

        /// <summary>
        /// Returns the stored entry equal to probe, together with its row ids, or null when there
        /// is none.
        /// </summary>
        public Value Find(Value probe)
        {
            RankNode node = tree.FindNode(probe);
            if (node != null)
            {
                return (Value)node.Key;
            }
            return null;
        }

        /// <summary>
        /// Visits every entry by rank, in key order, and adds each entry's row ids.
        /// </summary>
        public void CollectAll(IdCollection collector)
        {
            int count = GetCount();
            int index = 0;
            while (index < count)
            {
                Value entry = GetValueAt(index);
                index++;
                collector.AddRange(entry.GetRowIds());
            }
        }

        /// <summary>
        /// Collects the rows whose key has the same first part as the probe's key. A negative
        /// IndexOf result is read as the complement of a start position. The scan stops at the
        /// first entry whose first part differs. Example: keys (1,a),(2,a),(2,c),(3,a) and probe
        /// (2,a) found at index 1. The ids of (2,a) and (2,c) are added, and the scan stops at
        /// (3,a).
        /// </summary>
        public void CollectEqual(IdCollection collector, Value probe, IComparer comparer)
        {
            Object wanted = ((RecordKey)probe.GetValue()).first.GetValue();
            int index = IndexOf(probe);
            if (index < 0)
            {
                index = ~index;
            }
            {
                for (int count = GetCount(); index < count; index++)
                {
                    Value entry = GetValueAt(index);
                    if (((IComparable)((RecordKey)entry.GetValue()).first.GetValue()).CompareTo(wanted) != 0)
                    {
                        break;
                    }
                    collector.AddRange(entry.GetRowIds());
                }
            }
        }

        /// <summary>
        /// Collects the ids of entries from lower to upper, with each bound included when present.
        /// A negative IndexOf result is taken as the complement of an insertion point. When both
        /// results are -1, which is ~0, both bounds fall before the first entry and nothing is
        /// collected.
        /// </summary>
        public void CollectRange(IdCollection collector, Value lower, Value upper)
        {
            int start = IndexOf(lower);
            int end = IndexOf(upper);
            if (start == -1 && end == -1)
            {
                return;
            }
            bool startMissing = false;
            if (start < 0)
            {
                startMissing = true;
                start = ~start;
            }
            bool endMissing = false;
            if (end < 0)
            {
                endMissing = true;
                end = ~end;
            }
            // Bounds given in reverse are swapped, and the end then takes on the start's missing
            // flag.
            if (start > end)
            {
                endMissing = startMissing;
                int swap = start;
                start = end;
                end = swap;
            }
            // A missing upper bound points at the first entry above it, so the end steps back by
            // one. Example: keys 10,20,30,40, lower 15 and upper 35. If IndexOf returns ~1 and ~3,
            // start is 1, end goes from 3 to 2, and the ids of 20 and 30 are collected.
            if (endMissing)
            {
                end--;
            }
            int count = GetCount();
            // A start past the last entry means nothing lies in range. An end past it is clamped
            // to the last index.
            if (start >= count)
            {
                return;
            }
            if (end >= count)
            {
                end = count - 1;
            }
            for (int i = start; i <= end; i++)
            {
                collector.AddRange(GetValueAt(i).GetRowIds());
            }
        }

        public int IndexOf(Value probe)
        {
            return tree.IndexOf(probe);
        }

        public void Compact()
        {
        }

        public Value GetValueAt(int index)
        {
            return ((Value)tree.KeyAt(index));
        }

        /// <summary>
        /// Removes one row id from the matching entry and removes the entry once it has no ids
        /// left. rowCount falls only when the key was found.
        /// </summary>
        public void RemoveRow(Value key, int rowId)
        {
            RankNode node = tree.FindNode(key);
            if (node != null)
            {
                Value entry = ((Value)node.Key);
                entry.RemoveRowId(rowId);
                if (entry.GetRowCount() <= 0)
                {
                    tree.RemoveKey(entry);
                }
                rowCount--;
            }
        }

        public int AddRow(Object value, int rowId)
        {
            // rowCount grows on every call, including for a key that already exists.
            rowCount++;
            keyProbe.SetValue(value);
            RankNode node;
            // When TryFind reports no match, the node it hands back receives a new entry built
            // from value by the factory. The tree thus keeps one entry per distinct key, holding
            // all of that key's row ids. The method returns 0 in both cases.
            if (tree.TryFind(keyProbe, out node))
            {
                ((Value)node.Key).AddRowId(rowId);
                return 0;
            }
            Value entry = factory.CreateFrom(value);
            entry.AddRowId(rowId);
            node.Key = entry;
            return 0;
        }

        /// <summary>
        /// Writes one entry in the layout Load reads: the serialized key, the id count, then each
        /// id.
        /// </summary>
        public void WriteNode(RankNode node)
        {
            Value entry = (Value)node.Key;
            serializer.Write(writer, entry.GetValue());
            ICollection ids = entry.GetRowIds();
            writer.Write(ids.Count);
            foreach (int id in entry.GetRowIds())
            {
                writer.Write(id);
            }
        }
    }
}
