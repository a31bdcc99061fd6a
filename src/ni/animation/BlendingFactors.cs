using System.Collections.Generic;
using ni.utils.str;
using UnityEngine.Rendering;

namespace ni.animation
{
    /// <summary>
    /// Names of the blend factors a renderer's source and destination modes take (RendererHolder.SrcMode/DstMode
    /// hold the UnityEngine.Rendering.BlendMode value; the list index is that value).
    /// </summary>
    public static class BlendingFactors
    {
        public static readonly List<string> Factors = new List<string>
        {
            BlendMode.Zero.ToString(),
            BlendMode.One.ToString(),
            BlendMode.DstColor.ToString(),
            BlendMode.SrcColor.ToString(),
            BlendMode.OneMinusDstColor.ToString(),
            BlendMode.SrcAlpha.ToString(),
            BlendMode.OneMinusSrcColor.ToString(),
            BlendMode.DstAlpha.ToString(),
            BlendMode.OneMinusDstAlpha.ToString(),
            BlendMode.SrcAlphaSaturate.ToString(),
            BlendMode.OneMinusSrcAlpha.ToString()
        };

        /// <summary>the name of a blend mode value (the name of One for a value out of range)</summary>
        public static Str getFactorName(int factor)
        {
            if (factor < 0 || factor >= Factors.Count)
            {
                factor = (int)BlendMode.One;
            }
            return Str.create(Factors[factor]);
        }

        /// <summary>the blend mode value of a name (One for an unknown name)</summary>
        public static int getFactorIndex(Str factorName)
        {
            if (Str.isNullOrEmpty(factorName))
            {
                return (int)BlendMode.One;
            }
            int index = Factors.IndexOf(factorName.String);
            return index >= 0 ? index : (int)BlendMode.One;
        }
    }
}
