/*
 * An int-valued variable. Every float input is rounded to an int first, and the no-change check
 * and the listeners work on ints, so setValue(2.4) on a value of 2 changes nothing and calls no
 * listener.
 */
using System;
using ni.utils.str;

namespace ni.utils.calc
{
    /// <summary>
    /// A variable that keeps an int value. A float given to it (setValue, inc, dec) is rounded to the nearest
    /// int (halves away from zero).
    /// </summary>
    public class CalcVarInt : CalcVarBase
    {
        private int myValue;
        private readonly int myDefaultValue;

        public CalcVarInt(Str name, int value, int defaultValue, string range) : base(name, range)
        {
            myValue = value;
            myDefaultValue = defaultValue;
        }

        public override float getValue()
        {
            return myValue;
        }

        public override float getDefaultValue()
        {
            return myDefaultValue;
        }

        public override void setValue(int value)
        {
            int oldValue = myValue;
            if (oldValue == value)
            {
                return;
            }

            myValue = value;
            notifyValueChanged(oldValue, value);
        }

        public override void setValue(float value)
        {
            setValue(round(value));
        }

        public override void inc(float value = 1f)
        {
            // The sum is formed in double, so a large stored int is not rounded by float
            // arithmetic before the step. For example, 2 + 0.5 = 2.5 rounds to 3, while dec(0.5)
            // from 2 gives 1.5, which rounds to 2.
            setValue(round(myValue + (double)value));
        }

        public override void dec(float value = 1f)
        {
            setValue(round(myValue - (double)value));
        }

        public override void setDefaultValue()
        {
            setValue(myDefaultValue);
        }

        private static int round(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }
    }
}
