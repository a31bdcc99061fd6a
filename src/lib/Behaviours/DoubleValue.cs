/*
 * Wraps a double as an index key. Any instance can act as the factory for new DoubleValue keys
 * through CreateFrom and CreateEmpty.
 */
using System;
using Resources;

namespace Behaviours
{
    class DoubleValue : Value
    {
        private Double number;

        override public Value CreateFrom(Object value)
        {
            return new DoubleValue(value);
        }

        override public Value CreateEmpty()
        {
            return new DoubleValue();
        }

        public DoubleValue(Object value)
        {
            number = (Double)value;
        }

        public DoubleValue()
        {
        }

        override public Object GetValue()
        {
            return number;
        }

        override public void SetValue(Object value)
        {
            number = (Double)value;
        }

        override public int CompareTo(Object other)
        {
            double otherNumber = ((DoubleValue)other).number;
            // The comparison uses < and >. A NaN on either side fails both tests, so it compares
            // as 0 with anything. The other object must be a DoubleValue.
            if (number < otherNumber)
            {
                return -1;
            }
            if (number > otherNumber)
            {
                return 1;
            }
            return 0;
        }
    }
}
