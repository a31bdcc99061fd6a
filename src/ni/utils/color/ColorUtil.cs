/*
 * Converts colours between RGB and HSV and to grey, with all channels in 0..1 as Unity's Color
 * uses them. rgb2hsv keeps alpha in w, but hsv2rgb always returns an opaque colour, so a round
 * trip through both loses alpha unless the caller puts it back.
 */
using System;
using UnityEngine;

namespace ni.utils.color
{
    public static class ColorUtil
    {
        /// <summary>The colour's grey (luminance r 0.299, g 0.587, b 0.114) in all three channels; alpha kept.</summary>
        public static Color getGrayscaleColor(Color color)
        {
            float gray = color.grayscale;
            return new Color(gray, gray, gray, color.a);
        }

        /// <summary>RGB to HSV, all in 0..1: x hue, y saturation, z value; w keeps the alpha.</summary>
        public static Vector4 rgb2hsv(Color color)
        {
            float max = Math.Max(color.r, Math.Max(color.g, color.b));
            float min = Math.Min(color.r, Math.Min(color.g, color.b));
            float delta = max - min;

            float hue = 0f;
            // Grey and black (delta 0) have no hue and get 0, which also avoids dividing by zero
            // below.
            if (delta > 0f)
            {
                if (max == color.r)
                {
                    hue = (color.g - color.b) / delta;
                    // In the red sector the hue can come out negative: (1, 0, 0.5) gives -0.5 + 6
                    // = 5.5, and 5.5 / 6 ≈ 0.917.
                    if (hue < 0f)
                    {
                        hue += 6f;
                    }
                }
                else if (max == color.g)
                {
                    hue = (color.b - color.r) / delta + 2f;
                }
                else
                {
                    hue = (color.r - color.g) / delta + 4f;
                }
                hue /= 6f;
            }

            // Black (max 0) gets saturation 0 instead of 0/0.
            float saturation = max > 0f ? delta / max : 0f;
            return new Vector4(hue, saturation, max, color.a);
        }

        /// <summary>HSV (hue, saturation, value in 0..1; hue wraps) to an opaque RGB colour.</summary>
        public static Color hsv2rgb(float hue, float saturation, float value)
        {
            // Keeps only the fractional part of the hue. Hue 1.25 maps like 0.25: h = 1.5, sector
            // 1, fraction 0.5. Hue -0.25 maps like 0.75: h = 4.5, sector 4.
            float h = (hue - (float)Math.Floor(hue)) * 6f;
            int sector = (int)h;
            float fraction = h - sector;
            // With saturation 0, p, q and t all equal value, so every sector gives a grey.
            float p = value * (1f - saturation);
            float q = value * (1f - saturation * fraction);
            float t = value * (1f - saturation * (1f - fraction));

            switch (sector)
            {
                case 0: return new Color(value, t, p, 1f);
                case 1: return new Color(q, value, p, 1f);
                case 2: return new Color(p, value, t, 1f);
                case 3: return new Color(p, q, value, 1f);
                case 4: return new Color(t, p, value, 1f);
                // Sector 5, the last sixth of the hue circle.
                default: return new Color(value, p, q, 1f);
            }
        }
    }
}
