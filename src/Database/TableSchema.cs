/*
 * Holds one table's definition in memory: it is built either by AddColumn and AddCompoundIndex or
 * by the reading constructor, which expects fields in the exact order Save writes them (name,
 * column count, columns, compound index count, column pairs). Reading applies the same name,
 * duplicate-column and kind rules as adding, and turns a truncated stream into
 * CorruptFileException. Attach opens the table's StorageEngine through the host and keeps it.
 * While that engine reports open, CheckClosed refuses any schema change. GetIndexNames derives the
 * index names that NeedsRebuild turns into file paths.
 */
using System;
using System.Collections;
using System.IO;

namespace Database
{
    /// <summary>
    /// The definition of one table of a DataStore: its columns (each maybe
    /// indexed) and its compound indexes over pairs of columns. It is saved in
    /// the store's structure file; Attach opens the table in a pager.
    /// </summary>
    public class TableSchema
    {
        /// <summary>
        /// AddColumn and the reader both enforce this cap on columns. The reader also caps compound
        /// indexes at its square, 65025.
        /// </summary>
        private const int MaxColumns = 255;

        private String name;
        private DataStore store;
        /// <summary>
        /// ColumnDefinition entries in the order they were added. Save writes them in this order
        /// and GetIndexNames lists them in this order.
        /// </summary>
        private ArrayList columns = new ArrayList();
        /// <summary>
        /// Each entry is a String[2] of {first, second}. Lookups compare by position, so (a,b) and
        /// (b,a) are different indexes.
        /// </summary>
        private ArrayList compoundIndexes = new ArrayList();
        /// <summary>
        /// Null until Attach. While it is null, CheckClosed allows schema changes.
        /// </summary>
        private StorageEngine engine;

        internal TableSchema(String name, DataStore store)
        {
            CheckName(name, "tableName");
            this.name = name;
            this.store = store;
        }

        /// <summary>
        /// Reads the table as Save wrote it.
        /// </summary>
        internal TableSchema(BinaryReader reader, DataStore store)
        {
            this.store = store;
            try
            {
                // If the stream ends before the name is read, name is still null, and the catch
                // message concatenates it as an empty string.
                name = reader.ReadString();
                if (!IsValidName(name))
                {
                    throw new CorruptFileException("The structure file holds an invalid table name");
                }
                int count = reader.ReadInt32();
                // Rejects negative or oversized counts read from damaged bytes before any loop
                // runs.
                if (count < 0 || count > MaxColumns)
                {
                    throw new CorruptFileException("The structure file holds " + count + " columns for table '" + name + "'");
                }
                for (int i = 0; i < count; i++)
                {
                    ColumnDefinition column = new ColumnDefinition(reader);
                    // FindColumn sees only the columns added earlier in this loop, so a repeated
                    // name is caught at its second occurrence.
                    if (!IsValidName(column.GetName()) || FindColumn(column.GetName()) != null || !IsSupported(column.GetKind()))
                    {
                        throw new CorruptFileException("The structure file holds an invalid column of table '" + name + "'");
                    }
                    columns.Add(column);
                }
                count = reader.ReadInt32();
                if (count < 0 || count > MaxColumns * MaxColumns)
                {
                    throw new CorruptFileException("The structure file holds " + count + " compound indexes for table '" + name + "'");
                }
                for (int i = 0; i < count; i++)
                {
                    String first = reader.ReadString();
                    String second = reader.ReadString();
                    // Pairs can be checked only because the columns were read first. This is why
                    // Save writes the columns before the pairs.
                    if (FindColumn(first) == null || FindColumn(second) == null)
                    {
                        throw new CorruptFileException("The structure file holds an invalid compound index of table '" + name + "'");
                    }
                    compoundIndexes.Add(new String[] { first, second });
                }
            }
            catch (IOException)
            {
                // BinaryReader throws EndOfStreamException, an IOException, when the stream ends
                // early. A truncated file therefore surfaces as CorruptFileException.
                throw new CorruptFileException("The structure file ends inside table '" + name + "'");
            }
        }

        /// <summary>
        /// The field order here must stay in step with the reading constructor, or saved files will
        /// not read back.
        /// </summary>
        internal void Save(BinaryWriter writer)
        {
            writer.Write(name);
            writer.Write(columns.Count);
            foreach (ColumnDefinition column in columns)
            {
                column.Save(writer);
            }
            writer.Write(compoundIndexes.Count);
            foreach (String[] pair in compoundIndexes)
            {
                writer.Write(pair[0]);
                writer.Write(pair[1]);
            }
        }

        public String GetName()
        {
            return name;
        }

        /// <summary>
        /// Adds a column. Names are letters, digits and '_'. Integer, Text,
        /// Double, DateTime and Blob columns are supported; Blob columns cannot
        /// be indexed. Rows written before the column existed read its default.
        /// </summary>
        public void AddColumn(String columnName, ColumnKind kind, bool indexed)
        {
            // Argument checks (name, duplicate, kind, Blob indexing) come before the open-table
            // and count checks, so a bad argument is reported even while the table is open.
            CheckName(columnName, "columnName");
            if (FindColumn(columnName) != null)
            {
                throw new InvalidNameException("Column with this name already exists", columnName);
            }
            if (!IsSupported(kind))
            {
                throw new InvalidTypeException("'" + kind + "' columns are not supported", "kind");
            }
            if (indexed && kind == ColumnKind.Blob)
            {
                throw new InvalidTypeException("Blob columns cannot be indexed", columnName);
            }
            CheckClosed();
            // An equality test is enough, because every addition passes here and the reader never
            // loads more than MaxColumns.
            if (columns.Count == MaxColumns)
            {
                throw new OperationException("Table '" + name + "' already has " + MaxColumns + " columns");
            }
            columns.Add(new ColumnDefinition(columnName, kind, indexed));
        }

        /// <summary>
        /// Adds an index over the values of two columns, which the queries on
        /// a first column value and a second column value or range use.
        /// </summary>
        public void AddCompoundIndex(String firstColumn, String secondColumn)
        {
            // GetColumnKind throws KeyLookupException for an unknown column, so both columns must
            // exist before the other checks run.
            ColumnKind firstKind = GetColumnKind(firstColumn);
            ColumnKind secondKind = GetColumnKind(secondColumn);
            if (firstKind == ColumnKind.Blob || secondKind == ColumnKind.Blob)
            {
                throw new InvalidTypeException("Blob columns cannot be indexed", firstKind == ColumnKind.Blob ? firstColumn : secondColumn);
            }
            // The duplicate test is positional. An existing (a,b) does not block adding (b,a).
            if (firstColumn == secondColumn || FindCompoundIndex(firstColumn, secondColumn) != null)
            {
                throw new InvalidNameException("Invalid or repeated compound index", firstColumn + "#" + secondColumn);
            }
            CheckClosed();
            compoundIndexes.Add(new String[] { firstColumn, secondColumn });
        }

        /// <summary>
        /// Whether the table has records but some of its index files are
        /// missing, so that DataStore.Rebuild must build them again.
        /// </summary>
        public bool NeedsRebuild()
        {
            String folder = store.GetFolder();
            String storeName = store.GetName();
            FileInfo records = new FileInfo(DatabaseFiles.BuildTablePath(folder, storeName, name));
            // A missing record file, or one no longer than the engine header, holds no records, so
            // missing index files need no rebuild.
            if (!records.Exists || records.Length <= StorageEngine.HeaderSize)
            {
                return false;
            }
            // Returns true at the first index whose file is absent. The rest are not checked.
            foreach (String indexName in GetIndexNames())
            {
                if (!File.Exists(DatabaseFiles.BuildIndexPath(folder, storeName, name, indexName)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the table in the pager. Throws StructureException when its
        /// indexes do not match its records; the table then stays closed to
        /// queries until DataStore.Rebuild.
        /// </summary>
        internal void Attach(IPageHost host)
        {
            // The cast throws InvalidCastException if the host returns anything other than a
            // StorageEngine. The engine is stored before the rebuild check, so after a
            // StructureException CheckClosed still sees it and refuses changes while it reports
            // open.
            engine = (StorageEngine)host.OpenHost(name, host.GetOptions());
            if (engine.NeedsRebuild())
            {
                throw new StructureException("The indexes of table '" + name + "' must be rebuilt");
            }
        }

        internal ArrayList GetColumns()
        {
            // Returns the live list, not a copy. Changes made through it change the schema.
            return columns;
        }

        /// <summary>
        /// The column pairs of the compound indexes, as String[2].
        /// </summary>
        internal ArrayList GetCompoundIndexes()
        {
            return compoundIndexes;
        }

        /// <summary>
        /// The names of the indexes: the indexed column names, then
        /// "first#second" for each compound index.
        /// </summary>
        internal ArrayList GetIndexNames()
        {
            // Example: columns id (indexed), name and email (indexed) with compound index
            // (name,email) give ["id", "email", "name#email"]. Since '#' is never valid in a name,
            // compound names cannot clash with column names.
            ArrayList names = new ArrayList();
            foreach (ColumnDefinition column in columns)
            {
                if (column.IsIndexed())
                {
                    names.Add(column.GetName());
                }
            }
            foreach (String[] pair in compoundIndexes)
            {
                names.Add(pair[0] + "#" + pair[1]);
            }
            return names;
        }

        private ColumnDefinition FindColumn(String columnName)
        {
            foreach (ColumnDefinition column in columns)
            {
                // String == is an ordinal, case-sensitive comparison, so "Id" and "id" are
                // different columns.
                if (column.GetName() == columnName)
                {
                    return column;
                }
            }
            return null;
        }

        private String[] FindCompoundIndex(String first, String second)
        {
            foreach (String[] pair in compoundIndexes)
            {
                if (pair[0] == first && pair[1] == second)
                {
                    return pair;
                }
            }
            return null;
        }

        private ColumnKind GetColumnKind(String columnName)
        {
            ColumnDefinition column = FindColumn(columnName);
            if (column == null)
            {
                throw new KeyLookupException("Table '" + name + "' has no column '" + columnName + "'");
            }
            return column.GetKind();
        }

        private void CheckClosed()
        {
            // The table may be changed before Attach and again once the engine reports it closed.
            if (engine != null && engine.IsOpen())
            {
                throw new OperationException("Table '" + name + "' is open: close the store before changing it");
            }
        }

        private static bool IsSupported(ColumnKind kind)
        {
            // Any other ColumnKind value, including an out-of-range integer read from a file,
            // counts as unsupported.
            switch (kind)
            {
                case ColumnKind.Integer:
                case ColumnKind.Text:
                case ColumnKind.Double:
                case ColumnKind.DateTime:
                case ColumnKind.Blob:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsValidName(String value)
        {
            // Null and empty names are both rejected.
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }
            foreach (char c in value)
            {
                // Char.IsLetterOrDigit accepts Unicode letters and digits as well as ASCII, so
                // "größe" is valid while "a-b" and "a b" are not.
                if (!Char.IsLetterOrDigit(c) && c != '_')
                {
                    return false;
                }
            }
            return true;
        }

        private static void CheckName(String value, String paramName)
        {
            if (!IsValidName(value))
            {
                // The message quotes the rejected value. A null value appears as empty quotes.
                throw new InvalidNameException("'" + value + "' is not a valid name: use letters, digits and '_'", paramName);
            }
        }
    }
}
