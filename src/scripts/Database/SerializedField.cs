/*
 * Base for a named, ordered field that moves one value between binary streams and object form;
 * subclasses supply the value, descriptor, factory and column kind. The constructor keeps the name
 * and order but not the engine. AddValueTo puts the current value into a map under FieldName.
 */
using System.IO;
using App.Trees;
using Resources;

namespace Database
{
	internal abstract class SerializedField
	{
		protected string fieldName;

		private ITable metadata;

		protected int order;

		public abstract ValueSerializer CreateDescriptor();

		public abstract FieldFactory CreateFactory();

		public abstract object Value();

		public abstract void Value(object value);

		public abstract object Write(BinaryWriter writer);

		public abstract void Read(BinaryReader reader);

		public abstract ColumnKind Kind();

		internal SerializedField(StorageEngine engine, string name, int order)
		{
			fieldName = name;
			this.order = order;
		}

		public string FieldName
		{
			get
			{
				return fieldName;
			}
		}

		public void AddValueTo(KeyValueMap<string, object> values)
		{
			values.a(fieldName, Value());
		}

		public ITable Metadata
		{
			get
			{
				return metadata;
			}
			set
			{
				metadata = value;
			}
		}
	}
}
