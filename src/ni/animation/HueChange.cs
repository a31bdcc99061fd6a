using ni.serialization;
using UnityEngine;

namespace ni.animation
{
    /// <summary>
    /// One hue replacement of a renderer: the pixels whose hue lies in a range get another hue, saturation,
    /// brightness and alpha. The renderer (RendererHolder) passes the active ones to its shader
    /// (_Ranges, _RangesColors).
    /// </summary>
    public class HueChange
    {
        /// <summary>the hue range: in shader space x = lower hue, y = upper hue, z = antialiasing width (0..1)</summary>
        public Vector4 myHueRange;

        /// <summary>what the range becomes: x = hue shift, y = saturation, z = brightness, w = alpha</summary>
        public Vector4 myHueRangeColors;

        public bool myIsActive = true;

        public HueChange()
        {
        }

        public HueChange(Vector4 hueRange, Vector4 hueRangeColors, bool isActive)
        {
            myHueRange = hueRange;
            myHueRangeColors = hueRangeColors;
            myIsActive = isActive;
        }

        public void serialize(JsonSerializer serializer)
        {
            serializer.add("rangeX", myHueRange.x);
            serializer.add("rangeY", myHueRange.y);
            serializer.add("rangeZ", myHueRange.z);
            serializer.add("rangeW", myHueRange.w);
            serializer.add("colorX", myHueRangeColors.x);
            serializer.add("colorY", myHueRangeColors.y);
            serializer.add("colorZ", myHueRangeColors.z);
            serializer.add("colorW", myHueRangeColors.w);
            if (!myIsActive)
            {
                serializer.add("active", false);
            }
        }

        public void unSerialize(JsonSerializer serializer)
        {
            myHueRange = new Vector4(serializer.getFloat("rangeX", 0f), serializer.getFloat("rangeY", 0f),
                serializer.getFloat("rangeZ", 0f), serializer.getFloat("rangeW", 0f));
            myHueRangeColors = new Vector4(serializer.getFloat("colorX", 0f), serializer.getFloat("colorY", 0f),
                serializer.getFloat("colorZ", 0f), serializer.getFloat("colorW", 0f));
            myIsActive = serializer.getBool("active", true);
        }
    }
}
