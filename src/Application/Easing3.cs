namespace Application
{
    /// <summary>
    /// Easing curves (EasingFunction signature, quadratic) used by the worker-base selector blink.
    /// </summary>
    public static class Easing3
    {
        public static float EaseIn(float time, float start, float change, float duration)
        {
            return Easing.setEaseInQuad(time, start, change, duration);
        }

        public static float EaseOut(float time, float start, float change, float duration)
        {
            return Easing.EaseOut(time, start, change, duration);
        }
    }
}
