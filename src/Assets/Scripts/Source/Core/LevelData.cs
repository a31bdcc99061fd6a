/*
 * Per-level settings: a three-star time fixed at construction, plus weather, lightning and
 * darkness values that can be set afterwards, on top of the variables inherited from
 * VariablesList.
 */
using ni.utils.calc;

namespace ni.core
{
    public class LevelData : VariablesList
    {
        public LevelData(int threeStarsLevelTime)
        {
            ThreeStarsLevelTime = threeStarsLevelTime;
        }

        /// <summary>
        /// The setter is private, so this value can only change inside the class.
        /// </summary>
        public int ThreeStarsLevelTime { get; private set; }
        public string Weather { get; set; }
        public string WeatherAnimator { get; set; }
        public string WeatherSequence { get; set; }
        public float WeatherStartSizeX { get; set; }
        public float WeatherStartSizeY { get; set; }

        public float WeatherParticleAngle { get; set; }
        public float WeatherAngle { get; set; }
        public float WeatherIntensity { get; set; }
        public float WeatherSpeed { get; set; }
        public bool IsLightning { get; set; }
        public bool IsDarkness { get; set; }
        public float DarknessAlpha { get; set; }
    }
}
