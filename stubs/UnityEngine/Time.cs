// Stand-in for UnityEngine.Time: the clock PlayerHost.Frame advances (realtimeSinceStartup too, so runs are repeatable).
namespace UnityEngine
{
    public static class Time
    {
        private static float s_Time;
        private static float s_UnscaledTime;
        private static float s_DeltaTime;
        private static float s_Realtime;
        private static float s_LevelLoadTime;

        public static float deltaTime
        {
            get { return s_DeltaTime; }
        }

        public static float time
        {
            get { return s_Time; }
        }

        public static float unscaledTime
        {
            get { return s_UnscaledTime; }
        }

        // the sum of the frame times the host gave, not the wall clock
        public static float realtimeSinceStartup
        {
            get { return s_Realtime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return s_Time - s_LevelLoadTime; }
        }

        internal static void Advance(float unscaledDelta)
        {
            if (unscaledDelta < 0f)
            {
                unscaledDelta = 0f;
            }
            s_DeltaTime = unscaledDelta;
            // There is no timeScale here, so time advances exactly as unscaledTime does, and no
            // maximumDeltaTime cap is applied to deltaTime.
            s_Time += s_DeltaTime;
            s_UnscaledTime += unscaledDelta;
            s_Realtime += unscaledDelta;
        }

        internal static void LevelLoaded()
        {
            s_LevelLoadTime = s_Time;
        }

        internal static void Reset()
        {
            s_Time = 0f;
            s_UnscaledTime = 0f;
            s_DeltaTime = 0f;
            s_Realtime = 0f;
            s_LevelLoadTime = 0f;
        }
    }
}
