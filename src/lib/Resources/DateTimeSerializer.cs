/*
 * Stores a DateTime as its 64-bit tick count and reads it back as a DateTimeValue.
 */
using System;
using System.IO;
using Database;
using Behaviours;

namespace Resources
{
	class DateTimeSerializer : ValueSerializer
	{
		public DateTimeSerializer()
		{
		}

		public override Value Read(BinaryReader reader)
		{
			// new DateTime(ticks) has Kind Unspecified, so the original Kind is not kept.
			return new DateTimeValue(new DateTime(reader.ReadInt64()));
		}

		public override void Write(BinaryWriter writer, Object value)
		{
			DateTime stamp = (DateTime)value;
			writer.Write(stamp.Ticks);
		}
	}
}
