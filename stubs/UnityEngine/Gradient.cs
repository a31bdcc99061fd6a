// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey and GradientMode: colour ramps over time 0..1.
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

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        // Colour from the colour keys, alpha from the alpha keys.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = FindSegment(n, k => m_ColorKeys[k].time, time);
                if (i < 0)
                {
                    c = m_ColorKeys[0].color;
                }
                else if (i >= n - 1)
                {
                    c = m_ColorKeys[n - 1].color;
                }
                else
                {
                    GradientColorKey a = m_ColorKeys[i], b = m_ColorKeys[i + 1];
                    c = mode == GradientMode.Fixed ? m_ColorKeys[FixedKey(n, k => m_ColorKeys[k].time, time)].color
                        : Color.LerpUnclamped(a.color, b.color, Fraction(a.time, b.time, time));
                }
            }
            float alpha = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int i = FindSegment(m, k => m_AlphaKeys[k].time, time);
                if (i < 0)
                {
                    alpha = m_AlphaKeys[0].alpha;
                }
                else if (i >= m - 1)
                {
                    alpha = m_AlphaKeys[m - 1].alpha;
                }
                else
                {
                    GradientAlphaKey a = m_AlphaKeys[i], b = m_AlphaKeys[i + 1];
                    alpha = mode == GradientMode.Fixed ? m_AlphaKeys[FixedKey(m, k => m_AlphaKeys[k].time, time)].alpha
                        : a.alpha + (b.alpha - a.alpha) * Fraction(a.time, b.time, time);
                }
            }
            c.a = alpha;
            return c;
        }

        // Index i of the segment [key i, key i + 1) holding time; -1 before the first key, n - 1 at or after the last.
        private static int FindSegment(int n, Func<int, float> timeOf, float time)
        {
            if (time <= timeOf(0))
            {
                return -1;
            }
            for (int i = 0; i < n - 1; i++)
            {
                if (time < timeOf(i + 1))
                {
                    return i;
                }
            }
            return n - 1;
        }

        // In Fixed mode each key's value holds from the previous key up to and including its own time.
        private static int FixedKey(int n, Func<int, float> timeOf, float time)
        {
            for (int i = 0; i < n; i++)
            {
                if (time <= timeOf(i))
                {
                    return i;
                }
            }
            return n - 1;
        }

        private static float Fraction(float t0, float t1, float time) => t1 > t0 ? (time - t0) / (t1 - t0) : 0f;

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
