using System;
using UnityEngine;

namespace ni.utils.math
{
    /// <summary>
    /// Extension forms of the NIMathUtils / TypeConvert helpers, as callers write them
    /// (text.ParseToFloat(), value.zero(), a.equal(b), value.roundXdigits(n), v1.areVectorsClockwise(v2), ...),
    /// and small vector helpers (position.setX(x)).
    /// </summary>
    public static class NIMathExtensions
    {
        /// <summary>The text as a float (en-us number format).</summary>
        public static float ParseToFloat(this string value)
        {
            return NIMathUtils.ParseToFloat(value);
        }

        /// <summary>The text as an int (en-us number format, fraction dropped).</summary>
        public static int ParseToInt(this string value)
        {
            return NIMathUtils.ParseToInt(value);
        }

        /// <summary>True when the value is zero within the NIMathUtils epsilon.</summary>
        public static bool zero(this float value)
        {
            return NIMathUtils.zero(value);
        }

        /// <summary>True when the two values differ by less than the NIMathUtils epsilon.</summary>
        public static bool equal(this float a, float b)
        {
            return NIMathUtils.equal(a, b);
        }

        /// <summary>The value rounded to the given number of digits after the point.</summary>
        public static float roundXdigits(this float value, int digits)
        {
            return NIMathUtils.roundXdigits(value, digits);
        }

        /// <summary>True when v2 lies clockwise from v1.</summary>
        public static bool areVectorsClockwise(this Vector2 v1, Vector2 v2)
        {
            return NIMathUtils.areVectorsClockwise(v1, v2);
        }

        /// <summary>A copy of the vector with x replaced.</summary>
        public static Vector3 setX(this Vector3 vector, float x)
        {
            vector.x = x;
            return vector;
        }

        /// <summary>Same as setX (both spellings are called).</summary>
        public static Vector3 SetX(this Vector3 vector, float x)
        {
            vector.x = x;
            return vector;
        }

        /// <summary>A copy of the vector with y replaced.</summary>
        public static Vector3 setY(this Vector3 vector, float y)
        {
            vector.y = y;
            return vector;
        }

        /// <summary>A variable value (boxed int, long, float or double) as an int.</summary>
        public static int asInt(this IComparable value)
        {
            return TypeConvert.asInt(value);
        }

        /// <summary>
        /// The unsigned number written at start (the digits right after a marker such as "Up" in "roofUp2");
        /// 0 when no digit stands there.
        /// </summary>
        public static int readIntPostfix(this string text, int start)
        {
            int result = 0;
            for (int i = start; i >= 0 && i < text.Length && text[i] >= '0' && text[i] <= '9'; i++)
            {
                result = result * 10 + (text[i] - '0');
            }
            return result;
        }
    }
}
