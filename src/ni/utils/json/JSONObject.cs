using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ni.utils.json
{
    /// <summary>A JSON object: string keys kept in insertion order.</summary>
    public class JSONObject : JSONNode
    {
        private readonly List<string> myKeys = new List<string>();
        private readonly Dictionary<string, JSONNode> myValues = new Dictionary<string, JSONNode>();

        public JSONObject()
        {
        }

        public override JSONNode this[string key]
        {
            get { return getValue(key); }
        }

        /// <summary>The value of the index-th key (insertion order), or null when out of range.</summary>
        public override JSONNode this[int index]
        {
            get
            {
                if (index < 0 || index >= myKeys.Count)
                {
                    return null;
                }

                return myValues[myKeys[index]];
            }
        }

        public override string Value
        {
            get { return ToString(); }
        }

        /// <summary>Sets the value of the key. An existing key keeps its place and gets the new value.</summary>
        public void Add(string key, JSONNode node)
        {
            if (!myValues.ContainsKey(key))
            {
                myKeys.Add(key);
            }

            myValues[key] = node;
        }

        /// <summary>Removes the key; returns its value, or null if it was not there.</summary>
        public JSONNode Remove(string key)
        {
            JSONNode node;
            if (!myValues.TryGetValue(key, out node))
            {
                return null;
            }

            myValues.Remove(key);
            myKeys.Remove(key);
            return node;
        }

        public bool containsKey(string key)
        {
            return myValues.ContainsKey(key);
        }

        /// <summary>The value of the key, or null when the key is missing (or holds a JSON null).</summary>
        public JSONNode getValue(string key)
        {
            JSONNode node;
            if (key != null && myValues.TryGetValue(key, out node))
            {
                return node;
            }

            return null;
        }

        /// <summary>The keys (strings) in insertion order.</summary>
        public IEnumerator getKeys()
        {
            return myKeys.GetEnumerator();
        }

        internal override void write(StringBuilder sb, string indent, int depth)
        {
            if (myKeys.Count == 0)
            {
                sb.Append("{}");
                return;
            }

            sb.Append('{');
            for (var i = 0; i < myKeys.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }

                if (indent != null)
                {
                    writeNewLine(sb, indent, depth + 1);
                }

                var key = myKeys[i];
                JSONString.writeQuoted(sb, key);
                sb.Append(indent != null ? ": " : ":");
                writeNode(sb, myValues[key], indent, depth + 1);
            }

            if (indent != null)
            {
                writeNewLine(sb, indent, depth);
            }

            sb.Append('}');
        }
    }
}
