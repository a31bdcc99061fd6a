/*
 * Supplies easing curves that take (time, start, change, duration). The linear and quadratic
 * entries forward to Easing, while the exponential ones compute 2^(10·(t/d − 1))-style curves here
 * and snap to start + change at or past the end. The in-out and out-in variants split duration in
 * half, with each half moving change/2.
 */
using System;

namespace Application
{
    /// <summary>
    /// Easing curves (EasingFunction signature). EaseIn/EaseOut/EaseInOut/EaseOutIn are the exponential family
    /// ("EaseExponential.*" in action data); the lower-case easeIn/easeOut are quadratic (ballistic arcs).
    /// </summary>
    public static class Ease
    {
        /// <summary>
        /// Linear, setLinear and Default all forward to Easing.Linear, so any of them can be passed
        /// where an easing is expected.
        /// </summary>
        public static float Linear(float time, float start, float change, float duration)
        {
            return Easing.Linear(time, start, change, duration);
        }

        public static float setLinear(float time, float start, float change, float duration)
        {
            return Easing.Linear(time, start, change, duration);
        }

        public static float Default(float time, float start, float change, float duration)
        {
            return Easing.Linear(time, start, change, duration);
        }

        public static float EaseInQuad(float time, float start, float change, float duration)
        {
            return Easing.setEaseInQuad(time, start, change, duration);
        }

        /// <summary>
        /// Quadratic like EaseInQuad, and distinct from the exponential EaseIn below despite the
        /// similar name.
        /// </summary>
        public static float easeIn(float time, float start, float change, float duration)
        {
            return Easing.setEaseInQuad(time, start, change, duration);
        }

        public static float easeOut(float time, float start, float change, float duration)
        {
            return Easing.EaseOut(time, start, change, duration);
        }

        public static float SineOut(float time, float start, float change, float duration)
        {
            return Easing.SineOut(time, start, change, duration);
        }

        public static float EaseIn(float time, float start, float change, float duration)
        {
            // A duration of 0 or less returns the end value at once, which also keeps the division
            // below from dividing by zero.
            if (duration <= 0f || time >= duration)
            {
                return start + change;
            }
            // Needed because at time 0 the formula gives start + change/1024 rather than start
            // exactly.
            if (time <= 0f)
            {
                return start;
            }
            // Halfway through, time/duration is 0.5, so the power is 2^-5 and the result is start
            // + change/32.
            return change * (float)Math.Pow(2.0, 10.0 * (time / duration - 1.0)) + start;
        }

        public static float EaseOut(float time, float start, float change, float duration)
        {
            if (duration <= 0f || time >= duration)
            {
                return start + change;
            }
            // At time 0 this gives exactly start, so no lower guard is needed. Without the guard
            // above, the end would reach only start + change·1023/1024.
            return change * (1f - (float)Math.Pow(2.0, -10.0 * time / duration)) + start;
        }

        public static float EaseInOut(float time, float start, float change, float duration)
        {
            if (duration <= 0f || time >= duration)
            {
                return start + change;
            }
            // For example, start 0, change 10 and duration 2 at time 0.5 give EaseIn(0.5, 0, 5,
            // 1), which is 5/32, about 0.16.
            float half = duration / 2f;
            if (time < half)
            {
                return EaseIn(time, start, change / 2f, half);
            }
            // At time == half this is EaseOut(0, …), which equals start + change/2, where the
            // first half ends.
            return EaseOut(time - half, start + change / 2f, change / 2f, half);
        }

        public static float EaseOutIn(float time, float start, float change, float duration)
        {
            if (duration <= 0f || time >= duration)
            {
                return start + change;
            }
            float half = duration / 2f;
            if (time < half)
            {
                return EaseOut(time, start, change / 2f, half);
            }
            // At time == half, EaseIn's time guard returns start + change/2 exactly, the midpoint
            // that the first half approaches.
            return EaseIn(time - half, start + change / 2f, change / 2f, half);
        }
    }
}
