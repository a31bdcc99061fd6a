using ni.utils.str;

namespace ni.utils.calc
{
    /// <summary>A variable that keeps a float value.</summary>
    public class CalcVarFloat : CalcVarBase
    {
        private float myValue;
        private readonly float myDefaultValue;

        public CalcVarFloat(Str name, float value) : this(name, value, value, string.Empty)
        {
        }

        public CalcVarFloat(Str name, float value, float defaultValue, string range) : base(name, range)
        {
            myValue = value;
            myDefaultValue = defaultValue;
        }

        public CalcVarFloat(Str name, float value, float defaultValue, Str range)
            : this(name, value, defaultValue, range == null ? string.Empty : range.String)
        {
        }

        public override float getValue()
        {
            return myValue;
        }

        public override float getDefaultValue()
        {
            return myDefaultValue;
        }

        public override void setValue(float value)
        {
            float oldValue = myValue;
            if (oldValue == value)
            {
                return;
            }

            myValue = value;
            notifyValueChanged(oldValue, value);
        }

        public override void setValue(int value)
        {
            setValue((float)value);
        }

        public override void setDefaultValue()
        {
            setValue(myDefaultValue);
        }
    }
}
