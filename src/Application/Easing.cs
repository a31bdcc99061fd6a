using System;

namespace Application
{
    /// <summary>
    /// Easing curves with the EasingFunction signature (time, start, change, duration): the value at <c>time</c>
    /// of a move from <c>start</c> to <c>start + change</c> that lasts <c>duration</c>.
    /// Also linearSpaced's step (lerpAsAnlog).
    /// </summary>
    public static class Easing
    {
        public static float Linear(float time, float start, float change, float duration)
        {
            if (duration <= 0f)
            {
                return start + change;
            }
            return change * time / duration + start;
        }

        // thrown object scale/turn (ThrowObject)
        public static float A(float time, float start, float change, float duration)
        {
            return Linear(time, start, change, duration);
        }

        // quadratic ease out
        public static float EaseOut(float time, float start, float change, float duration)
        {
            if (duration <= 0f)
            {
                return start + change;
            }
            float t = time / duration;
            return -change * t * (t - 2f) + start;
        }

        // quadratic ease in
        public static float setEaseInQuad(float time, float start, float change, float duration)
        {
            if (duration <= 0f)
            {
                return start + change;
            }
            float t = time / duration;
            return change * t * t + start;
        }

        public static float SineOut(float time, float start, float change, float duration)
        {
            if (duration <= 0f)
            {
                return start + change;
            }
            return change * (float)Math.Sin(time / duration * (Math.PI / 2.0)) + start;
        }

        public static float SineInOut(float time, float start, float change, float duration)
        {
            if (duration <= 0f)
            {
                return start + change;
            }
            return -change / 2f * ((float)Math.Cos(Math.PI * time / duration) - 1f) + start;
        }

        /// <summary>
        /// The i-th of n+1 evenly spaced values from start to start + delta.
        /// </summary>
        public static float lerpAsAnlog(int i, int n, float start, float delta)
        {
            if (n == 0)
            {
                return start;
            }
            return start + delta * i / n;
        }
    }
}
