/*
 * Index key that holds an Int32. CreateFrom and CreateEmpty make new instances when a table uses
 * one as its factory.
 */
using System;
using Resources;

namespace Behaviours
{
    class IntValue : Value
    {
        private Int32 number;

        override public Value CreateFrom(Object value)
        {
            return new IntValue(value);
        }

        override public Value CreateEmpty()
        {
            return new IntValue();
        }

        public IntValue(Object value)
        {
            number = (Int32)value;
        }

        public IntValue()
        {
        }

        override public Object GetValue()
        {
            return number;
        }

        override public void SetValue(Object value)
        {
            number = (Int32)value;
        }

        override public int CompareTo(Object other)
        {
            // Int32.CompareTo returns the sign without subtracting, so int.MinValue compared with
            // 1 cannot overflow.
            return number.CompareTo(((IntValue)other).number);
        }
    }
}
