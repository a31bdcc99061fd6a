/*
 * Writes a double as 8 bytes and reads it back wrapped in a DoubleValue. The value written must be
 * a boxed double.
 */
using System;
using System.IO;
using Database;
using Behaviours;

namespace Resources
{
    class DoubleSerializer : ValueSerializer
    {
        public DoubleSerializer()
        {
        }

        public override Value Read(BinaryReader reader)
        {
            return new DoubleValue(reader.ReadDouble());
        }

        public override void Write(BinaryWriter writer, Object value)
        {
            writer.Write((double)value);
        }
    }
}
