/*
 * Holds an ordered list of child nodes, where a null entry stands for a JSON null. Indexing and
 * Remove return null instead of throwing when the index is out of range. Value gives the compact
 * JSON text through ToString. write emits the array either on one line or with one item per line,
 * indented one level deeper than its brackets, and hands each item to writeNode.
 */
using System.Collections.Generic;
using System.Text;

namespace ni.utils.json
{
    /// <summary>A JSON array.</summary>
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> myItems = new List<JSONNode>();

        public JSONArray()
        {
        }

        public int Count
        {
            get { return myItems.Count; }
        }

        /// <summary>The item at the index, or null when out of range (or a JSON null).</summary>
        public override JSONNode this[int index]
        {
            get
            {
                // An out-of-range index gives the same null as a stored JSON null, so callers
                // cannot tell the two apart.
                if (index < 0 || index >= myItems.Count)
                {
                    return null;
                }

                return myItems[index];
            }
        }

        public override string Value
        {
            get { return ToString(); }
        }

        public void Add(JSONNode node)
        {
            myItems.Add(node);
        }

        /// <summary>Removes the item at the index and returns it; null when out of range.</summary>
        public JSONNode Remove(int index)
        {
            if (index < 0 || index >= myItems.Count)
            {
                return null;
            }

            var node = myItems[index];
            myItems.RemoveAt(index);
            return node;
        }

        internal override void write(StringBuilder sb, string indent, int depth)
        {
            // An empty array is written as "[]" even when indenting, so no blank line appears
            // between the brackets.
            if (myItems.Count == 0)
            {
                sb.Append("[]");
                return;
            }

            sb.Append('[');
            for (var i = 0; i < myItems.Count; i++)
            {
                // The comma goes before every item after the first, so there is never a trailing
                // comma.
                if (i > 0)
                {
                    sb.Append(',');
                }

                if (indent != null)
                {
                    writeNewLine(sb, indent, depth + 1);
                }

                // With indent "  " at depth 0, the items 1 and 2 are written as "[\n  1,\n  2\n]".
                writeNode(sb, myItems[i], indent, depth + 1);
            }

            if (indent != null)
            {
                writeNewLine(sb, indent, depth);
            }

            sb.Append(']');
        }
    }
}
