// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey and GradientMode: colour and alpha keys kept (no ramp is evaluated here).
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2,
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient : IEquatable<Gradient>
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        // A new gradient is opaque white from 0 to 1.
        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientMode mode { get; set; } = GradientMode.Blend;

        // Copies of the keys; setting sorts them by time.
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set
            {
                GradientColorKey[] k = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
                m_ColorKeys = k;
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set
            {
                GradientAlphaKey[] k = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
                m_AlphaKeys = k;
            }
        }

        /// <summary>
        /// Keeps any number of keys; Unity's Gradient allows at most eight colour and eight alpha
        /// keys.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public bool Equals(Gradient other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (mode != other.mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length)
            {
                return false;
            }
            for (int i = 0; i < m_ColorKeys.Length; i++)
            {
                if (m_ColorKeys[i].color != other.m_ColorKeys[i].color || m_ColorKeys[i].time != other.m_ColorKeys[i].time)
                {
                    return false;
                }
            }
            for (int i = 0; i < m_AlphaKeys.Length; i++)
            {
                if (m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != other.m_AlphaKeys[i].time)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object o) => Equals(o as Gradient);

        public override int GetHashCode() => m_ColorKeys.Length.GetHashCode() ^ (m_AlphaKeys.Length.GetHashCode() << 4) ^ mode.GetHashCode();
    }
}
