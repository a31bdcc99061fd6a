// Stand-in for UnityEngine.AnimationCurve, Keyframe, WrapMode and WeightedMode: keyframe curves with Hermite (or weighted Bezier) segments.
using System;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    public enum WeightedMode
    {
        None = 0,
        In = 1,
        Out = 2,
        Both = 3,
    }

    public struct Keyframe
    {
        // Weight meaning "unweighted": a third of the segment, which makes the Bezier equal to the Hermite curve.
        internal const float DefaultWeight = 1f / 3f;

        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;
        private float m_InWeight;
        private float m_OutWeight;
        private WeightedMode m_WeightedMode;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f, DefaultWeight, DefaultWeight)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value, inTangent, outTangent, DefaultWeight, DefaultWeight)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
            m_InWeight = inWeight;
            m_OutWeight = outWeight;
            m_WeightedMode = WeightedMode.None;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
        public float inWeight { get { return m_InWeight; } set { m_InWeight = value; } }
        public float outWeight { get { return m_OutWeight; } set { m_OutWeight = value; } }
        public WeightedMode weightedMode { get { return m_WeightedMode; } set { m_WeightedMode = value; } }
    }

    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        // Kept sorted by time.
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        // A copy of the keys; setting sorts them by time.
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                Keyframe[] k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
                m_Keys = k;
            }
        }

        public int length => m_Keys.Length;

        public Keyframe this[int index] => m_Keys[index];

        // Inserts the key in time order; returns its index, or -1 if a key already sits at that time.
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < m_Keys.Length && m_Keys[index].time < key.time)
            {
                index++;
            }
            if (index < m_Keys.Length && m_Keys[index].time == key.time)
            {
                return -1;
            }
            Keyframe[] k = new Keyframe[m_Keys.Length + 1];
            Array.Copy(m_Keys, 0, k, 0, index);
            k[index] = key;
            Array.Copy(m_Keys, index, k, index + 1, m_Keys.Length - index);
            m_Keys = k;
            return index;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1)
            {
                return m_Keys[0].value;
            }
            float start = m_Keys[0].time, end = m_Keys[n - 1].time;
            if (time < start)
            {
                time = Wrap(time, start, end, preWrapMode);
            }
            else if (time > end)
            {
                time = Wrap(time, start, end, postWrapMode);
            }
            if (time <= start)
            {
                return m_Keys[0].value;
            }
            if (time >= end)
            {
                return m_Keys[n - 1].value;
            }
            int i = 0;
            while (i < n - 2 && time >= m_Keys[i + 1].time)
            {
                i++;
            }
            return EvaluateSegment(m_Keys[i], m_Keys[i + 1], time);
        }

        private static float Wrap(float time, float start, float end, WrapMode mode)
        {
            float span = end - start;
            if (span <= 0f)
            {
                return start;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return Mathf.Clamp(time, start, end);
            }
        }

        private static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k0.value;
            }
            float m0 = k0.outTangent, m1 = k1.inTangent;
            // An infinite tangent makes a step: hold the left value until the next key.
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
            {
                return k0.value;
            }
            bool outWeighted = (k0.weightedMode & WeightedMode.Out) != 0;
            bool inWeighted = (k1.weightedMode & WeightedMode.In) != 0;
            float w0 = outWeighted ? k0.outWeight : Keyframe.DefaultWeight;
            float w1 = inWeighted ? k1.inWeight : Keyframe.DefaultWeight;
            if (!outWeighted && !inWeighted)
            {
                // Cubic Hermite with tangents scaled to the segment length.
                float t = (time - k0.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                float h00 = 2f * t3 - 3f * t2 + 1f;
                float h10 = t3 - 2f * t2 + t;
                float h01 = -2f * t3 + 3f * t2;
                float h11 = t3 - t2;
                return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
            }
            // Weighted: a 2D cubic Bezier whose handles reach weight * dt along time; solve its time for u.
            float x1 = w0, x2 = 1f - w1;
            float y0 = k0.value, y1 = k0.value + w0 * dt * m0, y2 = k1.value - w1 * dt * m1, y3 = k1.value;
            float target = (time - k0.time) / dt;
            float u = SolveBezierParameter(x1, x2, target);
            float v = 1f - u;
            return v * v * v * y0 + 3f * v * v * u * y1 + 3f * v * u * u * y2 + u * u * u * y3;
        }

        // Finds u in [0, 1] with Bx(u) = x, where Bx has control points 0, x1, x2, 1.
        private static float SolveBezierParameter(float x1, float x2, float x)
        {
            float lo = 0f, hi = 1f, u = x;
            for (int iter = 0; iter < 64; iter++)
            {
                float v = 1f - u;
                float bx = 3f * v * v * u * x1 + 3f * v * u * u * x2 + u * u * u;
                if (Math.Abs(bx - x) < 1e-7f)
                {
                    break;
                }
                if (bx < x)
                {
                    lo = u;
                }
                else
                {
                    hi = u;
                }
                u = (lo + hi) * 0.5f;
            }
            return u;
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (preWrapMode != other.preWrapMode || postWrapMode != other.postWrapMode || m_Keys.Length != other.m_Keys.Length)
            {
                return false;
            }
            for (int i = 0; i < m_Keys.Length; i++)
            {
                if (!m_Keys[i].Equals(other.m_Keys[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object o) => Equals(o as AnimationCurve);

        public override int GetHashCode() => m_Keys.Length.GetHashCode() ^ preWrapMode.GetHashCode() ^ (postWrapMode.GetHashCode() << 4);
    }
}
