/*
 * Writes an int as 4 bytes and reads it back as an IntValue.
 */
using System;
using System.IO;
using Database;
using Behaviours;

namespace Resources
{
	class IntSerializer : ValueSerializer
	{
		public IntSerializer()
		{
		}

		public override Value Read(BinaryReader reader)
		{
			return new IntValue(reader.ReadInt32());
		}

		public override void Write(BinaryWriter writer, Object value)
		{
			writer.Write((int)value);
		}
	}
}
