/*
 * Describes one table column by its name, its kind and whether it is indexed, stored as a short
 * binary record. The reader constructor and Save use the same field order. CreateColumnOfType
 * turns a kind into the matching SerializedField that holds values of that kind for a row.
 */
using System;
using System.IO;
using Resources;

namespace Database
{
    public class ColumnDefinition
    {
        private String name;
        private ColumnKind kind;
        private bool indexed;

        internal ColumnDefinition(BinaryReader reader)
        {
            // Reads the name, the kind byte and the indexed flag in exactly the order Save writes
            // them.
            name = reader.ReadString();
            kind = (ColumnKind)reader.ReadByte();
            if (reader.ReadBoolean())
            {
                MarkIndexed();
            }
        }

        public ColumnDefinition(String name, ColumnKind kind, bool indexed)
        {
            this.name = name;
            this.kind = kind;
            if (indexed)
            {
                MarkIndexed();
            }
        }

        public String GetName()
        {
            return name;
        }

        public ColumnKind GetKind()
        {
            return kind;
        }

        public bool IsIndexed()
        {
            return indexed;
        }

        public void MarkIndexed()
        {
            indexed = true;
        }

        public void ClearIndex()
        {
            indexed = false;
        }

        internal void Save(BinaryWriter writer)
        {
            writer.Write(name);
            // The kind is cast to and stored as a single byte.
            writer.Write((byte)kind);
            writer.Write(indexed);
        }

        internal SerializedField CreateColumn(StorageEngine engine, String fieldName)
        {
            return CreateColumnOfType(engine, kind, fieldName);
        }

        /// <summary>
        /// Each field is created with the engine's current version. Example: ColumnKind.Integer
        /// gives an IntColumn. A kind with no case throws NotSupportedException.
        /// </summary>
        internal static SerializedField CreateColumnOfType(StorageEngine engine, ColumnKind columnKind, String fieldName)
        {
            switch (columnKind)
            {
                case ColumnKind.Text:
                    return new global::EditorEvents.StringColumn(engine, fieldName, engine.GetVersion());
                case ColumnKind.DateTime:
                    return new global::EditorEvents.DateTimeValue(engine, fieldName, engine.GetVersion());
                case ColumnKind.Integer:
                    return new global::Resources.IntColumn(engine, fieldName, engine.GetVersion());
                case ColumnKind.Double:
                    return new global::EditorEvents.DoubleColumn(engine, fieldName, engine.GetVersion());
                case ColumnKind.Blob:
                    return new global::Resources.BlobColumn(engine, fieldName, engine.GetVersion());
                default:
                    throw new NotSupportedException("'" + columnKind + "' column type does not supported");
            }
        }
    }
}
