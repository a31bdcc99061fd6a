/*
 * Generates pseudo-random numbers by an xorshift step over four 32-bit state words; the float and
 * range helpers draw from getNextInt and so advance the same sequence.
 */
using System;
using UnityEngine;

namespace ni.utils.math
{
    public class FastRandom
    {
        private uint x;
        private uint y;
        private uint z;
        private uint w;

        public FastRandom()
        {
            // Instances created within the same tick get identical sequences.
            setSeed(Environment.TickCount);
        }

        public Int32 getNextInt()
        {
            uint t;
            t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            // The mask clears the sign bit, so results are never negative.
            return (Int32)(0x7FFFFFFF & (w = w ^ (w >> 19) ^ (t ^ (t >> 8))));
        }

        private const float REAL_UNIT_INT = 4.656613e-10f;

        public float getNextFloat()
        {
            return REAL_UNIT_INT * getNextInt();
        }

        public int randomNormal(Int32 min, Int32 max)
        {
            int r = max - min;

            if (r == 0)
            {
                return min;
            }

            // For min 2 and max 5 this yields 2, 3 or 4; max itself is excluded.
            return min + this.getNextInt() % (max - min);
        }

        public void setSeed(Int32 seed)
        {
            this.x = (UInt32)(seed * 1431655781 + seed * 1183186591 + seed * 622729787 + seed * 338294347);
            this.y = (UInt32)842502087;
            this.z = (UInt32)3579807591;
            this.w = (UInt32)273326509;
        }
    }
}
