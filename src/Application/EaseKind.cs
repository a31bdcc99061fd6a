/*
 * Collects easing curves that share the (time, start, change, duration) signature; most forward to
 * Easing, while the in-out and out-in curves are built here from two half-length quadratic halves.
 * Each curve returns the end value start + change when duration is zero or negative.
 */
namespace Application
{
    /// <summary>
    /// Easing curves (EasingFunction signature). EaseIn/EaseOut/EaseInOut/EaseOutIn are the quadratic family
    /// ("EaseQuadratic.*" in action data).
    /// </summary>
    public static class EaseKind
    {
        public static float EaseLinear(float time, float start, float change, float duration)
        {
            return Easing.Linear(time, start, change, duration);
        }

        public static float Linear(float time, float start, float change, float duration)
        {
            return Easing.Linear(time, start, change, duration);
        }

        public static float EaseIn(float time, float start, float change, float duration)
        {
            return Easing.setEaseInQuad(time, start, change, duration);
        }

        public static float EaseOut(float time, float start, float change, float duration)
        {
            return Easing.EaseOut(time, start, change, duration);
        }

        public static float EaseInOut(float time, float start, float change, float duration)
        {
            if (duration <= 0f)
            {
                return start + change;
            }
            // Each half covers half the duration and half the change, so the halves meet at start
            // + change / 2; e.g. start 0, change 10, duration 2 gives 5 at time 1.
            float half = duration / 2f;
            if (time < half)
            {
                // Trace: time 0.5 of duration 2 gives EaseIn(0.5, 0, 5, 1) = 5 * 0.25 = 1.25.
                return EaseIn(time, start, change / 2f, half);
            }
            return EaseOut(time - half, start + change / 2f, change / 2f, half);
        }

        public static float EaseInOutQuad(float time, float start, float change, float duration)
        {
            return EaseInOut(time, start, change, duration);
        }

        public static float EaseOutIn(float time, float start, float change, float duration)
        {
            if (duration <= 0f)
            {
                return start + change;
            }
            float half = duration / 2f;
            if (time < half)
            {
                // The reverse order of EaseInOut: it is fast at the start and end and slow around
                // the midpoint.
                return EaseOut(time, start, change / 2f, half);
            }
            return EaseIn(time - half, start + change / 2f, change / 2f, half);
        }

        public static float easeInCubic(float time, float start, float change, float duration)
        {
            if (duration <= 0f)
            {
                return start + change;
            }
            // The time is not clamped, so a time past the duration goes beyond start + change;
            // e.g. time 0.5, change 8 and duration 1 give 8 * 0.125 = 1.
            float t = time / duration;
            return change * t * t * t + start;
        }

        // progress bar fade in (FeatureBase)
        public static float A(float time, float start, float change, float duration)
        {
            return EaseOut(time, start, change, duration);
        }

        // progress bar fade out (FeatureBase)
        public static float a(float time, float start, float change, float duration)
        {
            return EaseIn(time, start, change, duration);
        }
    }
}
