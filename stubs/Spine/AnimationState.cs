// Stand-in for Spine.AnimationState, AnimationStateData and TrackEntry: the animation per track, its loop flag and time.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
            if (skeletonData == null)
            {
                throw new ArgumentNullException("skeletonData", "skeletonData cannot be null.");
            }
            SkeletonData = skeletonData;
        }

        internal SkeletonData SkeletonData { get; }
    }

    public class TrackEntry
    {
        internal Animation Animation;
        internal bool Loop;

        // Seconds since the animation was set; a looping animation wraps at its duration, another one stops there.
        internal float TrackTime;
    }

    public class AnimationState
    {
        private readonly AnimationStateData m_Data;
        private readonly List<TrackEntry> m_Tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "data cannot be null.");
            }
            m_Data = data;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = m_Data.SkeletonData.FindAnimation(animationName);
            if (animation == null)
            {
                throw new ArgumentException("Animation not found: " + animationName, "animationName");
            }
            while (m_Tracks.Count <= trackIndex)
            {
                m_Tracks.Add(null);
            }
            TrackEntry entry = new TrackEntry();
            entry.Animation = animation;
            entry.Loop = loop;
            m_Tracks[trackIndex] = entry;
            return entry;
        }

        internal void Update(float delta)
        {
            foreach (TrackEntry entry in m_Tracks)
            {
                if (entry == null)
                {
                    continue;
                }
                float duration = entry.Animation.Duration;
                // Unlike Spine, this stub wraps or clamps TrackTime itself. Spine lets TrackTime
                // keep growing and wraps or clamps only when it computes the animation time. Spine
                // also scales delta by the state and track time scales, which this stub does not.
                entry.TrackTime += delta;
                if (duration <= 0f)
                {
                    entry.TrackTime = 0f;
                }
                else if (entry.Loop)
                {
                    entry.TrackTime %= duration;
                }
                else if (entry.TrackTime > duration)
                {
                    entry.TrackTime = duration;
                }
            }
        }
    }
}
