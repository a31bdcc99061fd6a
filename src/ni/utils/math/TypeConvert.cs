/*
 * Converts boxed numbers to int or float, unboxing by exact runtime type and then narrowing with
 * an explicit cast.
 */
using UnityEngine;

namespace ni.utils.math {
    public static class TypeConvert {
        public static int asInt(object value) {
            try {
                if (value is float) {
                    return (int)((float)value);
                }

                if (value is double) {
                    return (int)((double)value);
                }

                if (value is long) {
                    return (int)((long)value);
                }

                // Only a boxed int passes here; any other type throws InvalidCastException, which
                // the catch rethrows.
                return (int)value;
            }
            catch (System.InvalidCastException e) {
                throw e;
            }
        }

        public static float asFloat(object value) {
            if (value is int) {
                return (int)value;
            }

            if (value is long) {
                return (long)value;
            }

            if (value is double) {
                return (float)((double)value);
            }

            // Anything besides a boxed int, long, double or float throws here.
            return (float)value;
        }
    }
}
