using System.Text;

namespace ni.utils.json
{
    /// <summary>A JSON true/false. Its Value is "true" or "false"; as a number it is 1 or 0.</summary>
    public class JSONBool : JSONNode
    {
        private readonly bool myValue;

        public JSONBool(bool value)
        {
            myValue = value;
        }

        public override string Value
        {
            get { return myValue ? "true" : "false"; }
        }

        protected override double asDouble()
        {
            return myValue ? 1.0 : 0.0;
        }

        protected override long asLong()
        {
            return myValue ? 1L : 0L;
        }

        protected override bool asBool()
        {
            return myValue;
        }

        internal override void write(StringBuilder sb, string indent, int depth)
        {
            sb.Append(Value);
        }
    }
}
