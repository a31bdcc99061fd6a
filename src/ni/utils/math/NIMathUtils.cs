using System;
using System.Globalization;
using Application;
using ni.utils.math;
using UnityEngine;

namespace ni.utils.math {
    public static class NIMathUtils {
        [NonSerialized]
        public const double TWO_PI = 2d * Math.PI;
        [NonSerialized]
        public const float TWO_PI_F = (float)(2d * Math.PI);
        [NonSerialized]
        public const double HALF_PI = Math.PI / 2;
        [NonSerialized]
        public const float HALF_PI_F = (float)Math.PI / 2;
        [NonSerialized]
        public const float TG_60 = 1.73205077648162841796875f;

        private static readonly System.Globalization.CultureInfo _cultureInfo = new System.Globalization.CultureInfo("en-us");
        private static float epsilon;
        private static double depsilon;
        private static readonly FastRandom myRnd = new FastRandom();

        /// <summary>
        /// Both ends are inclusive. When start &gt; finish the range wraps, so start 350, finish 10
        /// accepts 355 and 5 but rejects 180.
        /// </summary>
        public static bool insideCircularSegment(Int32 start, Int32 finish, Int32 point) {
            if (start <= finish) {
                return point >= start && point <= finish;
            }
            else {
                return point >= start || point <= finish;
            }
        }

        public static float[] linearSpaced(Int32 count, float start, float stop) {
            if (count <= 0) {
                throw new ArgumentOutOfRangeException("count");
            }

            // A zero or negative count is rejected here; the array overload accepts an empty
            // array.
            return linearSpaced(new float[count], start, stop);
        }

        public static float[] linearSpaced(float[] array, float start, float stop) {
            if (array.Length == 0) {
                return array;
            }

            // A single slot gets stop, and this branch keeps Length - 1 below from ever being
            // zero.
            if (array.Length == 1) {
                array[0] = stop;
                return array;
            }

            for (Int32 i = 0; i < array.Length; ++i) {
                array[i] = Easing.lerpAsAnlog(i, array.Length - 1, start, stop - start);
            }
            return array;
        }
        public static double ParseToDouble(string value) {
            // Fixed en-us culture, so '.' is the decimal separator whatever the device locale is.
            return double.Parse(value, _cultureInfo);
        }

        public static float ParseToFloat(string value) {
            return (float)double.Parse(value, _cultureInfo);
        }

        public static int ParseToInt(string value) {
            // Goes through double so "3.7" is accepted and truncated toward zero to 3.
            return (int)double.Parse(value, _cultureInfo);
        }

        /// <summary>
        /// Parse value and return default value = 0 if fail
        /// </summary>
        public static bool TryParse(string value, out double result) {
            // Null, empty and unparsable input all give false with result 0; parse exceptions are
            // swallowed.
            if (string.IsNullOrEmpty(value) == false) {
                try {
                    result = double.Parse(value, _cultureInfo);
                    return true;
                }
                catch (Exception e) {
                    
                }
            }
            result = 0;
            return false;

        }

        /// <summary>
        /// Parse value and return default value = 0 if fail
        /// </summary>
        public static bool TryParse(string value, out float result) {
            if (string.IsNullOrEmpty(value) == false) {
                try {
                    result = (float)double.Parse(value, _cultureInfo);
                    return true;
                }
                catch (Exception e) {
                    
                }
            }
            result = 0;
            return false;
        }

        /// <summary>
        /// Parse value and return default value = 0 if fail
        /// </summary>
        public static bool TryParse(string value, out long result) {
            // No empty check here, so null and empty input reach the catch and give false with
            // result 0.
            try {
                result = (long)double.Parse(value, _cultureInfo);
                return true;
            }
            catch (Exception) {
                result = 0;
                return false;
            }
        }

        /// <summary>
        /// Parse value and return default value = 0 if fail
        /// </summary>
        public static bool TryParse(string value, out int result) {
            if (string.IsNullOrEmpty(value) == false) {
                try {
                    result = (int)double.Parse(value, _cultureInfo);
                    return true;
                }
                catch (Exception e) {
                    
                }
            }
            result = 0;
            return false;
        }

        /// <summary>
        /// Parse value and return default value = false if fail
        /// </summary>
        public static bool TryParse(string value, out bool result) {
            if (string.IsNullOrEmpty(value) == false) {
                // Only "true" and "false" in any letter case are accepted; "1" or "yes" give
                // false.
                if (value.ToLower() == "true") {
                    result = true;
                    return true;
                }
                if (value.ToLower() == "false") {
                    result = false;
                    return true;
                }
            }
            result = false;
            return false;
        }
        

        public static Int32 rndInt() {
            return myRnd.getNextInt();
        }

        public static float rndFloat() {
            return myRnd.getNextFloat();
        }

        public static float randomBinomial() {
            // Difference of two uniform values, so the result lies in [-1, 1] and values near 0
            // come up more often than values near the ends.
            return UnityEngine.Random.value - UnityEngine.Random.value;
        }

        /// <summary>
        /// When max &gt; min the result lies in [min, max); when they are equal min is returned.
        /// </summary>
        public static Int32 randomNormal(Int32 min, Int32 max) {
            return myRnd.randomNormal(min, max);
        }

        public static float truncate2digits(float value) {
            // The int cast truncates toward zero: 1.239 becomes 1.23 and -1.239 becomes -1.23.
            return (float)(int)(value * 100) / 100;
        }

        /// <summary>
        /// Round value for desired floating numbers after comma
        /// </summary>
        /// <param name="value">Value to round</param>
        /// <param name="digits">Numbers after comma</param>
        /// <returns>Round value</returns>
        public static float roundXdigits(float value, Int32 digits) {
            value += 0.0000001f;
            float call;
            // Digits 1 to 10 use a literal factor. Other counts build 10^digits in the loop, and a
            // negative count leaves the factor at 1, giving a whole-number result.
            switch (digits) {
                case 0:
                    return Mathf.Round(value);
                case 1:
                    call = 10;
                    break;
                case 2:
                    call = 100;
                    break;
                case 3:
                    call = 1000;
                    break;
                case 4:
                    call = 10000;
                    break;
                case 5:
                    call = 100000;
                    break;
                case 6:
                    call = 1000000;
                    break;
                case 7:
                    call = 10000000;
                    break;
                case 8:
                    call = 100000000;
                    break;
                case 9:
                    call = 1000000000;
                    break;
                case 10:
                    call = 10000000000;
                    break;
                default:
                    call = 1;
                    for (Int32 i = 0; i < digits; i++) {
                        call *= 10;
                    }
                    break;
            }
            // Example: 1.2345 with 2 digits gives Round(123.45) / 100 = 1.23.
            return (Mathf.Round((value) * call)) / call;
        }

        /// <summary>
        /// Compares for equality, epsilon.
        /// </summary>
        /// <param name="a"> a.</param>
        /// <param name="b"> b.</param>
        public static bool equal(float a, float b) {
            float len = a - b;

            if (len < 0) {
                len = -len;
            }

            // The tolerance is absolute, not scaled to a and b, so large nearly equal values may
            // still compare unequal. Either NaN operand makes both equal and notEqual return
            // false.
            return len < epsilon;
        }

        public static bool equal(float a, float b, float customEpsilon) {
            float len = a - b;

            if (len < 0) {
                len = -len;
            }

            return len < customEpsilon;
        }

        /// <summary>
        /// Compares two double values for equality, epsilon.
        /// </summary>
        /// <param name="a"> a.</param>
        /// <param name="b"> b.</param>
        public static bool equal(double a, double b) {
            double len = a - b;

            if (len < 0) {
                len = -len;
            }

            return len < depsilon;
        }

        /// <summary>
        /// Compare two float values for not equality
        /// </summary>
        /// <param name="a"> a.</param>
        /// <param name="b"> b.</param>
        public static bool notEqual(float a, float b) {
            float len = a - b;

            if (len < 0) {
                len = -len;
            }

            return len >= epsilon;
        }

        /// <summary>
        /// Compare two double values for not equality
        /// </summary>
        /// <param name="a"> a.</param>
        /// <param name="b"> b.</param>
        public static bool notEqual(double a, double b) {
            double len = a - b;

            if (len < 0) {
                len = -len;
            }

            return len >= depsilon;
        }

        /// <summary>
        /// Checks a float value for zero with epsilon.
        /// </summary>
        /// <param name="a"> a.</param>
        public static bool zero(float a) {
            if (a < 0) {
                a = -a;
            }

            return a < epsilon;
        }

        /// <summary>
        /// Checks a double value for zero with epsilon.
        /// </summary>
        /// <param name="a"> a.</param>
        public static bool zero(double a) {
            if (a < 0) {
                a = -a;
            }

            return a < depsilon;
        }

        /// <summary>
        /// Checks a float value for notZero with epsilon.
        /// </summary>
        /// <param name="a"> a.</param>
        public static bool notZero(float a) {
            if (a < 0) {
                a = -a;
            }

            return a >= epsilon;
        }

        /// <summary>
        /// Check a double value for notZero with epsilon.
        /// </summary>
        /// <param name="a"> a.</param>
        public static bool notZero(double a) {
            if (a < 0) {
                a = -a;
            }

            return a >= depsilon;
        }

        /// <summary>
        /// Runs after the field initializers and before any comparison, so epsilon and depsilon are
        /// never read as 0.
        /// </summary>
        static NIMathUtils() {
            updateEpsilon();

            updateDEpsilon();
        }

        /// <summary>
        /// Estimate the float epsilon value relative to centre
        /// </summary>
        static void estimateEpsilon(float centre) {
            // Halves from 1 until adding the value no longer changes centre, so the result is a
            // power of two tied to the spacing of floats near centre.
            epsilon = 1f;

            while (epsilon + centre > centre) {
                epsilon /= 2f;
            }
        }

        /// <summary>
        /// Normally you won't need to call this function, Static methods and pick up the epsilon value. But it you must do this.
        /// </summary>
        /// <param name="centre"> the value to estimate the epsilon relative to.</param>
        public static void updateEpsilon(float centre = 1f) {
            // Replaces the tolerance for every caller of equal, notEqual, zero and notZero.
            estimateEpsilon(centre);
        }

        /// <summary>
        /// Estimate the double epsilon value relative to centre
        /// </summary>
        static void estimateDEpsilon(double centre) {
            depsilon = 1;

            while (depsilon + centre > centre) {
                depsilon /= 2;
            }
        }

        public static void updateDEpsilon(double centre = 1) {
            estimateDEpsilon(centre);
        }

        /// <summary>
        /// Returns the epsilon value used for comparison of floating points.
        /// </summary>
        public static float Epsilon {
            get { return NIMathUtils.epsilon; }
        }

        /// <summary>
        /// Returns the epsilon value used for comparison of doubles.
        /// </summary>
        public static double DEpsilon {
            get { return NIMathUtils.depsilon; }
        }
        
        
        // vectors 2D
        public static bool areVectorsClockwise(Vector2 v1, Vector2 v2) {
            // The sign is the negated 2D cross product. With v1 = (1, 0) and v2 = (0, -1) it is 1,
            // so true. Collinear vectors give false.
            return (-v1.x*v2.y + v1.y*v2.x) > 0;
        }
    }
}
