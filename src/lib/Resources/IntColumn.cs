/*
 * Holds one Int32 for a row. Read and Write move it through a binary stream, and the descriptor
 * and factory methods supply IntSerializer and IntValue so an index on the column stores and
 * orders the same values.
 */
using System;
using System.IO;
using Database;
using Behaviours;

namespace Resources
{
    class IntColumn : SerializedField
    {
        private Int32 number;

        internal IntColumn(StorageEngine engine, String name, int version) : base(engine, name, version)
        {
        }

        override public Object Value()
        {
            return number;
        }

        override public void Value(Object value)
        {
            // Null becomes 0. Any other value must be a boxed Int32, or the unboxing cast throws.
            if (value == null)
            {
                value = 0;
            }
            number = (Int32)value;
        }

        override public void Read(BinaryReader reader)
        {
            number = reader.ReadInt32();
        }

        /// <summary>
        /// Writes 4 bytes, the form ReadInt32 in Read expects, and returns the value written.
        /// </summary>
        override public Object Write(BinaryWriter writer)
        {
            writer.Write(number);
            return number;
        }

        override public ValueSerializer CreateDescriptor()
        {
            return new IntSerializer();
        }

        override public FieldFactory CreateFactory()
        {
            return new IntValue();
        }

        override public ColumnKind Kind()
        {
            return ColumnKind.Integer;
        }
    }
}
