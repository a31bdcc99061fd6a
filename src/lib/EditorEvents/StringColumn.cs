/*
 * Holds one string for a row. Read and Write move it through a binary stream, and the descriptor
 * and factory methods supply StringSerializer and StringValue for indexing it.
 */
using System;
using System.IO;
using Database;
using Behaviours;
using Resources;

namespace EditorEvents
{
	class StringColumn : SerializedField
	{
		private String text;

		internal StringColumn(StorageEngine engine, String name, int version) : base(engine, name, version)
		{
		}

		override public Object Value()
		{
			return text;
		}

		override public void Value(Object value)
		{
			// Null is stored as the empty string, so a value set here is never null.
			if (value == null)
			{
				value = String.Empty;
			}
			text = (String)value;
		}

		/// <summary>
		/// Uses the length-prefixed format that BinaryWriter.Write(String) produces in Write.
		/// </summary>
		override public void Read(BinaryReader reader)
		{
			text = reader.ReadString();
		}

		override public Object Write(BinaryWriter writer)
		{
			writer.Write(text);
			return text;
		}

		override public ValueSerializer CreateDescriptor()
		{
			return new StringSerializer();
		}

		override public FieldFactory CreateFactory()
		{
			return new StringValue();
		}

		override public ColumnKind Kind()
		{
			return ColumnKind.Text;
		}
	}
}
