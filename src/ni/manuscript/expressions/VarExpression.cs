using System.Globalization;

namespace ni.manuscript.expressions
{
    /// <summary>
    /// A manuscript variable. It holds a text value (literal, or a number written invariantly) or an object value
    /// (an entity, a list of entities... found by a function). A name that was never assigned reads as its own text,
    /// so that command arguments may be either variable names or literal values.
    /// </summary>
    public class VarExpression
    {
        private string myValue;
        private object myObjectValue;

        public VarExpression(string value)
        {
            myValue = value;
        }

        /// <summary>The value as text ("" when empty; the object's text when an object is held).</summary>
        public string getValue()
        {
            if (myValue != null)
            {
                return myValue;
            }

            return myObjectValue != null ? myObjectValue.ToString() : "";
        }

        /// <summary>The object set with setObjectValue, or null when the variable holds only a text.</summary>
        public object getValueAsObject()
        {
            return myObjectValue;
        }

        /// <summary>An object holds true (or its own bool); a text is true for "true" or a non-zero number.</summary>
        public bool getValueAsBool()
        {
            if (myObjectValue != null)
            {
                return !(myObjectValue is bool) || (bool)myObjectValue;
            }

            if (string.IsNullOrEmpty(myValue))
            {
                return false;
            }

            bool boolValue;
            if (bool.TryParse(myValue, out boolValue))
            {
                return boolValue;
            }

            float number;
            if (float.TryParse(myValue, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number != 0f;
            }

            return false;
        }

        public void setValue(int value)
        {
            setValue(value.ToString(CultureInfo.InvariantCulture));
        }

        public void setValue(float value)
        {
            setValue(value.ToString(CultureInfo.InvariantCulture));
        }

        public void setValue(string value)
        {
            myValue = value;
            myObjectValue = null;
        }

        public void setObjectValue(object value)
        {
            myValue = null;
            myObjectValue = value;
        }

        /// <summary>Copies the value of another variable (text and object).</summary>
        public void setValue(VarExpression source)
        {
            myValue = source.myValue;
            myObjectValue = source.myObjectValue;
        }
    }
}
