// Stand-in for Spine.SkeletonData, Spine.Animation and Spine.Skeleton: animation names and lengths read from the skeleton JSON.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Spine
{
    public class Animation
    {
        internal Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        internal string Name { get; }

        // Seconds: the last key time of any timeline.
        internal float Duration { get; }
    }

    public class SkeletonData
    {
        private readonly List<Animation> m_Animations = new List<Animation>();

        internal Animation FindAnimation(string animationName)
        {
            foreach (Animation animation in m_Animations)
            {
                if (animation.Name == animationName)
                {
                    return animation;
                }
            }
            return null;
        }

        // Reads the "animations" object of a Spine JSON export; throws on text that is not JSON.
        internal static SkeletonData ReadJson(string json)
        {
            SkeletonData data = new SkeletonData();
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                if (document.RootElement.ValueKind == JsonValueKind.Object
                    && document.RootElement.TryGetProperty("animations", out JsonElement animations)
                    && animations.ValueKind == JsonValueKind.Object)
                {
                    foreach (JsonProperty animation in animations.EnumerateObject())
                    {
                        data.m_Animations.Add(new Animation(animation.Name, LastKeyTime(animation.Value)));
                    }
                }
            }
            return data;
        }

        private static float LastKeyTime(JsonElement element)
        {
            float last = 0f;
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    if (property.Name == "time" && property.Value.ValueKind == JsonValueKind.Number)
                    {
                        last = Math.Max(last, (float)property.Value.GetDouble());
                    }
                    else
                    {
                        last = Math.Max(last, LastKeyTime(property.Value));
                    }
                }
            }
            else if (element.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in element.EnumerateArray())
                {
                    last = Math.Max(last, LastKeyTime(item));
                }
            }
            return last;
        }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "data cannot be null.");
            }
        }

        // Slots hold only what is drawn (attachments, colours); nothing is drawn here, so there is no slot state to reset.
        public void SetSlotsToSetupPose()
        {
        }
    }
}
