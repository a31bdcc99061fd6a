/*
 * Writes a length-prefixed string and reads it back as a StringValue.
 */
using System;
using System.IO;
using Database;
using Behaviours;

namespace Resources
{
	class StringSerializer : ValueSerializer
	{
		public StringSerializer()
		{
		}

		public override Value Read(BinaryReader reader)
		{
			return new StringValue(reader.ReadString());
		}

		public override void Write(BinaryWriter writer, Object value)
		{
			writer.Write((String)value);
		}
	}
}
