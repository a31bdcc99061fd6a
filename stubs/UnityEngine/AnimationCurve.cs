// Stand-in for UnityEngine.AnimationCurve, Keyframe, WrapMode and WeightedMode: keyframes kept in time order (no curve is evaluated here).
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
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;
        private float m_InWeight;
        private float m_OutWeight;
        private WeightedMode m_WeightedMode;

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
            m_InWeight = inWeight;
            m_OutWeight = outWeight;
            // Weighted mode stays None here, unlike Unity, whose six-argument Keyframe constructor
            // sets it to Both.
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
