// Stand-in for UnityEngine.Material: keeps its shader, properties and keywords in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int s_ColorId = Shader.PropertyToID("_Color");
        private static readonly int s_MainTexId = Shader.PropertyToID("_MainTex");

        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
        private readonly Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Vector2> m_TextureOffsets = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> m_TextureScales = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector4[]> m_VectorArrays = new Dictionary<int, Vector4[]>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        /// <summary>
        /// An unchanged material reads -1 here, whereas Unity reports the shader's own queue while
        /// the material uses it.
        /// </summary>
        public int renderQueue { get; set; } = -1;

        public Color color
        {
            get => GetColor(s_ColorId);
            set => SetColor(s_ColorId, value);
        }

        public Texture mainTexture
        {
            get => GetTexture(s_MainTexId);
            set => SetTexture(s_MainTexId, value);
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;

        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => m_Ints[nameID] = value;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public Color GetColor(int nameID)
        {
            if (m_Colors.TryGetValue(nameID, out Color value))
            {
                return value;
            }
            if (m_Vectors.TryGetValue(nameID, out Vector4 v))
            {
                return new Color(v.x, v.y, v.z, v.w);
            }
            // Shaders give their main colour a white default; other unset colours read as clear.
            return nameID == s_ColorId ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f);
        }

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Vectors[nameID] = value;

        public void SetTexture(int nameID, Texture value) => m_Textures[nameID] = value;
        public Texture GetTexture(int nameID) => m_Textures.TryGetValue(nameID, out Texture value) ? value : null;

        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);
        /// <summary>
        /// Each call stores a copy of whatever length is given, whereas Unity fixes the array
        /// length on the first set for a property and caps longer arrays set later.
        /// </summary>
        public void SetVectorArray(int nameID, Vector4[] values) => m_VectorArrays[nameID] = values == null ? null : (Vector4[])values.Clone();

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            CopyInto(mat.m_Floats, m_Floats);
            CopyInto(mat.m_Ints, m_Ints);
            CopyInto(mat.m_Colors, m_Colors);
            CopyInto(mat.m_Vectors, m_Vectors);
            CopyInto(mat.m_Textures, m_Textures);
            CopyInto(mat.m_TextureOffsets, m_TextureOffsets);
            CopyInto(mat.m_TextureScales, m_TextureScales);
            foreach (KeyValuePair<int, Vector4[]> pair in mat.m_VectorArrays)
            {
                m_VectorArrays[pair.Key] = pair.Value == null ? null : (Vector4[])pair.Value.Clone();
            }
            m_Keywords.Clear();
            m_Keywords.UnionWith(mat.m_Keywords);
        }

        private static void CopyInto<T>(Dictionary<int, T> from, Dictionary<int, T> to)
        {
            foreach (KeyValuePair<int, T> pair in from)
            {
                to[pair.Key] = pair.Value;
            }
        }
    }
}
