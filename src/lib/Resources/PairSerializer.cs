/*
 * Serializes a two-part RecordKey by handing each part to its own serializer, in a fixed order.
 */
using System;
using System.IO;
using Database;
using Behaviours;

namespace Resources
{
    class PairSerializer : ValueSerializer
    {
        private ValueSerializer firstSerializer;
        private ValueSerializer secondSerializer;

        public PairSerializer(ValueSerializer first, ValueSerializer second)
        {
            firstSerializer = first;
            secondSerializer = second;
        }

        public override Value Read(BinaryReader reader)
        {
            // Parts are read in the order Write emits them, first then second, and wrapped as a
            // RecordValue.
            Value first = (firstSerializer.Read(reader));
            Value second = (secondSerializer.Read(reader));
            return new RecordValue(new RecordKey(first, second));
        }

        public override void Write(BinaryWriter writer, Object value)
        {
            // value must be a RecordKey. Each part's raw value is taken with GetValue before it is
            // written.
            firstSerializer.Write(writer, ((RecordKey)value).first.GetValue());
            secondSerializer.Write(writer, ((RecordKey)value).second.GetValue());
        }
    }
}
