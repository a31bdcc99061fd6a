/*
 * Index key that wraps a two-part RecordKey, as built by PairSerializer when it reads composite
 * keys.
 */
using System;
using Database;
using Resources;

namespace Behaviours
{
    class RecordValue : Value
    {
        private RecordKey key;

        override public Value CreateFrom(Object value)
        {
            return new RecordValue(value);
        }

        override public Value CreateEmpty()
        {
            return new RecordValue();
        }

        public RecordValue(Object value)
        {
            key = (RecordKey)value;
        }

        public RecordValue()
        {
        }

        override public Object GetValue()
        {
            return key;
        }

        override public void SetValue(Object value)
        {
            key = (RecordKey)value;
        }

        override public int CompareTo(Object other)
        {
            // A null key sorts first, returning -1 even when the other key is null as well.
            // Otherwise the order is RecordKey's first-then-second comparison.
            if (key == null)
            {
                return -1;
            }
            return key.CompareTo(((RecordValue)other).key);
        }
    }
}
