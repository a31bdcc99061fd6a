using System.Globalization;
using System.Text;

namespace ni.utils.json
{
    /// <summary>
    /// A JSON number that is not an integer (integers are JSONLong). It is written in invariant culture,
    /// in the shortest text that reads back to the same float/double, and always with a '.' or an
    /// exponent ("2.0", "0.1", "1E+20"), so that it reads back as a JSONNumber.
    /// NaN and infinities have no JSON form: they are written as the strings "NaN", "Infinity", "-Infinity",
    /// which the casts read back.
    /// </summary>
    public class JSONNumber : JSONNode
    {
        private static readonly char[] FractionMarks = { '.', 'E', 'e' };

        private readonly double myValue;
        private readonly bool myIsSingle;

        public JSONNumber(float value)
        {
            myValue = value;
            myIsSingle = true;
        }

        public JSONNumber(double value)
        {
            myValue = value;
            myIsSingle = false;
        }

        public override string Value
        {
            get
            {
                var text = myIsSingle
                    ? ((float)myValue).ToString("R", CultureInfo.InvariantCulture)
                    : myValue.ToString("R", CultureInfo.InvariantCulture);
                if (isFinite() && text.IndexOfAny(FractionMarks) < 0)
                {
                    text += ".0";
                }

                return text;
            }
        }

        protected override double asDouble()
        {
            return myValue;
        }

        protected override long asLong()
        {
            return (long)myValue;
        }

        protected override bool asBool()
        {
            return myValue != 0.0;
        }

        private bool isFinite()
        {
            return !double.IsNaN(myValue) && !double.IsInfinity(myValue);
        }

        internal override void write(StringBuilder sb, string indent, int depth)
        {
            if (isFinite())
            {
                sb.Append(Value);
            }
            else
            {
                JSONString.writeQuoted(sb, Value);
            }
        }
    }
}
