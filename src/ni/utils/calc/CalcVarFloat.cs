/*
 * A float variable that either holds its own value or mirrors an outside one. When RealValueGetter
 * is set, reads go through it, and when RealValueSetter is set, every accepted change is also
 * pushed out through it. setValue compares against getValue(), so with a getter set the no-change
 * check is made against the outside value, not the stored one.
 */
using ni.utils.str;

namespace ni.utils.calc
{
    /// <summary>A variable that keeps a float value, or reads and writes it through RealValueGetter/RealValueSetter when they are set.</summary>
    public class CalcVarFloat : CalcVarBase
    {
        private float myValue;
        private readonly float myDefaultValue;

        public System.Func<float> RealValueGetter;
        public System.Action<float> RealValueSetter;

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
            return RealValueGetter != null ? RealValueGetter() : myValue;
        }

        public override float getDefaultValue()
        {
            return myDefaultValue;
        }

        public override void setValue(float value)
        {
            float oldValue = getValue();
            if (oldValue == value)
            {
                return;
            }

            // The stored value is kept up to date even while a getter is set, so it is what
            // getValue() returns once RealValueGetter is cleared.
            myValue = value;
            if (RealValueSetter != null)
            {
                RealValueSetter(value);
            }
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
