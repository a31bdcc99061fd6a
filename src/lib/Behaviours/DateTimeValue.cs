/*
 * Wraps a DateTime as an index key. CreateFrom and CreateEmpty let one instance serve as the
 * factory for further DateTimeValue keys.
 */
using System;
using Resources;

namespace Behaviours
{
    class DateTimeValue : Value
    {
        private DateTime stamp;

        override public Value CreateFrom(Object value)
        {
            return new DateTimeValue(value);
        }

        override public Value CreateEmpty()
        {
            return new DateTimeValue();
        }

        public DateTimeValue(Object value)
        {
            stamp = (System.DateTime)value;
        }

        public DateTimeValue()
        {
        }

        override public Object GetValue()
        {
            return stamp;
        }

        override public void SetValue(Object value)
        {
            stamp = (DateTime)value;
        }

        override public int CompareTo(Object other)
        {
            // DateTime.Compare orders by tick count alone. The other object must be a
            // DateTimeValue, or the cast throws.
            return DateTime.Compare(stamp, ((DateTimeValue)other).stamp);
        }
    }
}
