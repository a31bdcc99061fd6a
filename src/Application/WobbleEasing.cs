using System;

namespace Application
{
    /// <summary>
    /// Wobble easing factory.
    /// </summary>
    public static class WobbleEasing
    {
        /// <summary>
        /// An easing that goes linearly from start to start + change while swinging around that line:
        /// a sine of the given period (in the tween's time units) whose swing starts at amplitude - 1
        /// (1.2 = 20 % over and under) and dies out linearly by the end. Works when change is 0 (a wobble in place).
        /// </summary>
        public static EasingFunction create(float amplitude, float period)
        {
            return delegate (float time, float start, float change, float duration)
            {
                // Past the end, or with no duration, return the exact end value so the wobble
                // never leaves the tween off target.
                if (duration <= 0f || time >= duration)
                {
                    return start + change;
                }
                float progress = time / duration;
                float swing = period > 0f ? (float)Math.Sin(2.0 * Math.PI * time / period) : 0f;
                // Example: amplitude 1.2, halfway through (progress 0.5), sine at its peak: the
                // value sits 0.2 × 0.5 = 0.1 above the straight line.
                return start + change * progress + (amplitude - 1f) * (1f - progress) * swing;
            };
        }
    }
}
