/*
 * Holds one double for a row. Read and Write move it through a binary stream, and CreateDescriptor
 * and CreateFactory supply the matching serializer and key type for an index on it.
 */
using System;
using System.IO;
using Database;
using Behaviours;
using Resources;

namespace EditorEvents
{
	class DoubleColumn : SerializedField
	{
		private double number;

		internal DoubleColumn(StorageEngine engine, String name, int version) : base(engine, name, version)
		{
		}

		override public Object Value()
		{
			return number;
		}

		override public void Value(Object value)
		{
			// Null becomes 0.0. Any other value must be a boxed double, because unboxing a boxed
			// int throws.
			if (value == null)
			{
				value = 0.0;
			}
			number = (double)value;
		}

		override public void Read(BinaryReader reader)
		{
			number = reader.ReadDouble();
		}

		/// <summary>
		/// Writes 8 bytes and returns the value just written.
		/// </summary>
		override public Object Write(BinaryWriter writer)
		{
			writer.Write(number);
			return number;
		}

		override public ValueSerializer CreateDescriptor()
		{
			return new DoubleSerializer();
		}

		override public FieldFactory CreateFactory()
		{
			return new DoubleValue();
		}

		override public ColumnKind Kind()
		{
			return ColumnKind.Double;
		}
	}
}
