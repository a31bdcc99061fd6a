namespace Application
{
    /// <summary>
    /// Easing curves (EasingFunction signature) used by the lightning flash.
    /// </summary>
    public static class Easing2
    {
        public static float Linear(float time, float start, float change, float duration)
        {
            return Easing.Linear(time, start, change, duration);
        }
    }
}
