/*
 * Column that refers to a BlobFile by its id. Write stores the id string in the row, and Read
 * rebuilds a BlobFile for that id in the same engine.
 */
using System;
using System.IO;
using Database;

namespace Resources
{
    class BlobColumn : SerializedField
    {
        private BlobFile blob;
        private StorageEngine engine;
        internal BlobColumn(StorageEngine engine, String name, int version) : base(engine, name, version)
        {
            this.engine = engine;
        }

        override public Object Value()
        {
            return blob;
        }

        override public void Value(Object value)
        {
            // A null assignment is ignored, and any earlier blob stays in place.
            if (value != null)
            {
                blob = (BlobFile)value;
            }
        }

        /// <summary>
        /// Removes the blob's file and releases its id in the engine through BlobFile.Delete.
        /// </summary>
        public void FieldName()
        {
            blob.Delete();
        }

        override public void Read(BinaryReader reader)
        {
            String id = reader.ReadString();
            blob = new BlobFile(engine, id);
        }

        override public Object Write(BinaryWriter writer)
        {
            writer.Write(blob.GetId());
            return blob;
        }

        /// <summary>
        /// Returns null, as does CreateFactory: there is no serializer or key factory for blob
        /// values.
        /// </summary>
        override public ValueSerializer CreateDescriptor()
        {
            return null;
        }

        override public FieldFactory CreateFactory()
        {
            return null;
        }

        override public ColumnKind Kind()
        {
            return ColumnKind.Blob;
        }
    }
}
