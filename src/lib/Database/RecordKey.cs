/*
 * Two-part composite key that orders by its first part and breaks ties on its second.
 */
using System;
using Resources;

namespace Database
{
    class RecordKey : IComparable
    {
        /// <summary>
        /// Internal so that PairSerializer can read the parts directly.
        /// </summary>
        internal Value first, second;

        public RecordKey(Value first, Value second)
        {
            this.first = first;
            this.second = second;
        }

        public RecordKey()
        {
        }

        /// <summary>
        /// Example: (5,"a") against (5,"b"). The first parts compare as 0, so the second parts
        /// decide and the result is negative.
        /// </summary>
        public int CompareTo(Object other)
        {
            int result = first.CompareTo(((RecordKey)other).first);
            if (result != 0)
            {
                return result;
            }
            return second.CompareTo(((RecordKey)other).second);
        }

        public void SetFirst(Value value)
        {
            first = value;
        }

        public void SetSecond(Value value)
        {
            second = value;
        }
    }
}
