// Stand-in for UnityEngine.AudioSource and AudioClip: playback state only, no sound.
namespace UnityEngine
{
    // Playback time runs on Time.unscaledTime (sound does not follow Time.timeScale): a source that does not loop
    // reports isPlaying until its clip's length has passed, as if heard to the end.
    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_PausedPosition;
        private float m_OneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// A negative pitch here runs playback forward at its absolute speed, so time and isPlaying
        /// count up as they would for a positive pitch; Unity plays the clip backwards for a
        /// negative pitch.
        /// </summary>
        private float Rate => pitch == 0f ? 0f : System.Math.Abs(pitch);

        private float Elapsed => (Time.unscaledTime - m_StartTime) * Rate;

        public bool isPlaying
        {
            get
            {
                if (Time.unscaledTime < m_OneShotEnd)
                {
                    return true;
                }
                if (!m_Playing)
                {
                    return false;
                }
                if (loop || clip == null)
                {
                    return true;
                }
                return Elapsed < clip.length;
            }
        }

        // The playback position in seconds within the clip.
        public float time
        {
            get
            {
                if (m_Paused)
                {
                    return m_PausedPosition;
                }
                if (!m_Playing || clip == null || clip.length <= 0f)
                {
                    return 0f;
                }
                float elapsed = Elapsed;
                return loop ? elapsed % clip.length : System.Math.Min(elapsed, clip.length);
            }
            set
            {
                if (m_Paused)
                {
                    m_PausedPosition = value;
                }
                else
                {
                    m_StartTime = Time.unscaledTime - (Rate > 0f ? value / Rate : 0f);
                }
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Time.unscaledTime;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (m_Playing && !m_Paused)
            {
                m_PausedPosition = time;
                m_Paused = true;
                m_Playing = false;
            }
        }

        public void UnPause()
        {
            if (m_Paused)
            {
                m_Paused = false;
                m_Playing = true;
                m_StartTime = Time.unscaledTime - (Rate > 0f ? m_PausedPosition / Rate : 0f);
            }
        }
    }

    // A clip knows its size; no sample data is kept.
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The stream argument is ignored and no sample data is kept; in Unity it chooses
            // whether the clip's data is streamed.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }
}
