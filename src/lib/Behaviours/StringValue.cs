/*
 * Index key that holds a string, ordered by culture-aware, case-insensitive comparison.
 */
using System;
using System.Globalization;
using Resources;

namespace Behaviours
{
    class StringValue : Value
    {
        private String text;
        /// <summary>
        /// Captured once when the type is initialised, so later changes to the current culture do
        /// not change the ordering.
        /// </summary>
        private static CompareInfo comparer =
            CultureInfo.CurrentCulture.CompareInfo;

        override public Value CreateFrom(Object value)
        {
            return new StringValue(value);
        }

        override public Value CreateEmpty()
        {
            return new StringValue();
        }

        public StringValue(Object value)
        {
            text = (string)value;
        }

        public StringValue()
        {
        }

        override public Object GetValue()
        {
            return text;
        }

        override public void SetValue(Object value)
        {
            text = (string)value;
        }

        override public int CompareTo(Object other)
        {
            // IgnoreCase makes "Apple" and "apple" compare as 0, so they land on the same index
            // entry.
            return comparer.Compare(text, ((StringValue)other).text, CompareOptions.StringSort |
                CompareOptions.IgnoreCase);
        }
    }
}
