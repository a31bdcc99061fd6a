/*
 * Stores text, turning null into empty text so that Value never returns null, and writes it
 * through writeQuoted. JSONObject keys and non-finite JSONNumber values are also written through
 * writeQuoted.
 */
using System.Text;

namespace ni.utils.json
{
    /// <summary>A JSON string. Casting it to a number or bool parses the text (invariant culture).</summary>
    public class JSONString : JSONNode
    {
        private readonly string myValue;

        public JSONString(string value)
        {
            // A null argument is therefore written as "" rather than as JSON null.
            myValue = value ?? string.Empty;
        }

        public override string Value
        {
            get { return myValue; }
        }

        internal override void write(StringBuilder sb, string indent, int depth)
        {
            writeQuoted(sb, myValue);
        }

        /// <summary>Appends the text as a quoted JSON string, escaping quotes, backslashes and control characters.</summary>
        internal static void writeQuoted(StringBuilder sb, string text)
        {
            sb.Append('"');
            // text must not be null, because iterating over a null string throws.
            foreach (var c in text)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }

                        break;
                }
            }

            sb.Append('"');
        }
    }
}
