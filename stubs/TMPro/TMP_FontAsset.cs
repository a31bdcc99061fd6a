// Stand-in for TMPro.TMP_FontAsset: a named font with one shared material; every printable character is present.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
        private static TMP_FontAsset s_DefaultFontAsset;

        private Material m_Material;

        // The material every text using this font shares until it is given its own.
        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(Shader.Find("TextMeshPro/Distance Field"));
                    m_Material.name = name + " Material";
                }
                return m_Material;
            }
            set { m_Material = value; }
        }

        public bool HasCharacter(char character)
        {
            return !char.IsControl(character) && !char.IsSurrogate(character);
        }

        // What TMP falls back to when a text has no font (TMP_Settings.defaultFontAsset).
        internal static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (s_DefaultFontAsset == null)
                {
                    s_DefaultFontAsset = new TMP_FontAsset();
                    s_DefaultFontAsset.name = "LiberationSans SDF";
                }
                return s_DefaultFontAsset;
            }
        }
    }
}
