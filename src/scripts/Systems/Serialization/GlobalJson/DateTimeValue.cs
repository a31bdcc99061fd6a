/*
 * A SerializedField holding a DateTime, stored in binary as its 64-bit tick count. Read turns a
 * tick value that DateTime rejects into a ValueException. Value(object) maps null to
 * DateTime.MinValue and casts anything else, so a non-DateTime argument throws
 * InvalidCastException.
 */
using System;
using System.IO;
using Database;
using Resources;

namespace EditorEvents
{
	internal class DateTimeValue : SerializedField
	{
		private DateTime dateTime;

		internal DateTimeValue(StorageEngine engine, string name, int order) : base(engine, name, order)
		{
		}

		public override void Read(BinaryReader reader)
		{
			try
			{
				dateTime = new DateTime(reader.ReadInt64());
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new ValueException("Invalid DateTime ticks value");
			}
		}

		public override object Write(BinaryWriter writer)
		{
			writer.Write(dateTime.Ticks);
			return dateTime;
		}

		public override ValueSerializer CreateDescriptor()
		{
			return new DateTimeSerializer();
		}

		public override FieldFactory CreateFactory()
		{
			return new Behaviours.DateTimeValue();
		}

		public override object Value()
		{
			return dateTime;
		}

		public override void Value(object value)
		{
			if (value == null)
			{
				value = DateTime.MinValue;
			}
			dateTime = (DateTime)value;
		}

		public override ColumnKind Kind()
		{
			return ColumnKind.a;
		}
	}
}
