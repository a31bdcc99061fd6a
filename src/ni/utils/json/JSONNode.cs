using System;
using System.Globalization;
using System.Text;

namespace ni.utils.json
{
    /// <summary>
    /// A node of a JSON tree. A missing key or an index out of range gives a plain null node,
    /// so "node == null" tells whether a value is there. A JSON null is also stored as a null node.
    /// </summary>
    public abstract class JSONNode
    {
        /// <summary>The value under the key, or null (missing key, or this node is not an object).</summary>
        public virtual JSONNode this[string key]
        {
            get { return null; }
        }

        /// <summary>The value at the index, or null (out of range, or this node is not an array/object).</summary>
        public virtual JSONNode this[int index]
        {
            get { return null; }
        }

        /// <summary>
        /// The value as text: the string itself, a number in invariant culture ("2", "1.5"),
        /// "true"/"false", or the compact JSON text of an object or array.
        /// </summary>
        public abstract string Value { get; }

        /// <summary>Writes the node as JSON. indent == null writes compact text on one line.</summary>
        internal abstract void write(StringBuilder sb, string indent, int depth);

        /// <summary>Appends the compact JSON text (no whitespace).</summary>
        public StringBuilder ToString(StringBuilder sb)
        {
            write(sb, null, 0);
            return sb;
        }

        /// <summary>Appends the JSON text, one value per line, nested levels indented with indent.</summary>
        public StringBuilder ToString(StringBuilder sb, string indent)
        {
            write(sb, indent, 0);
            return sb;
        }

        public override string ToString()
        {
            return ToString(new StringBuilder()).ToString();
        }

        protected virtual double asDouble()
        {
            double result;
            if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            throw cannotConvert("a number");
        }

        protected virtual long asLong()
        {
            long result;
            if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            return (long)asDouble();
        }

        protected virtual bool asBool()
        {
            bool result;
            if (bool.TryParse(Value, out result))
            {
                return result;
            }

            double number;
            if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number != 0.0;
            }

            throw cannotConvert("a bool");
        }

        private InvalidCastException cannotConvert(string what)
        {
            var text = Value;
            if (text != null && text.Length > 64)
            {
                text = text.Substring(0, 64) + "...";
            }

            return new InvalidCastException("JSON value '" + text + "' cannot be read as " + what);
        }

        private static JSONNode notNull(JSONNode node, string what)
        {
            if (node == null)
            {
                throw new InvalidCastException("A null JSON node cannot be read as " + what);
            }

            return node;
        }

        public static explicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }

        public static explicit operator double(JSONNode node)
        {
            return notNull(node, "double").asDouble();
        }

        public static explicit operator float(JSONNode node)
        {
            return (float)notNull(node, "float").asDouble();
        }

        public static explicit operator long(JSONNode node)
        {
            return notNull(node, "long").asLong();
        }

        public static explicit operator int(JSONNode node)
        {
            return (int)notNull(node, "int").asLong();
        }

        public static explicit operator bool(JSONNode node)
        {
            return notNull(node, "bool").asBool();
        }

        internal static void writeNewLine(StringBuilder sb, string indent, int depth)
        {
            sb.Append('\n');
            for (var i = 0; i < depth; i++)
            {
                sb.Append(indent);
            }
        }

        internal static void writeNode(StringBuilder sb, JSONNode node, string indent, int depth)
        {
            if (node == null)
            {
                sb.Append("null");
            }
            else
            {
                node.write(sb, indent, depth);
            }
        }
    }
}
