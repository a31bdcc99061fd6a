// Stand-in for UnityEngine.Shader: one named instance per name, stable property ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly List<string> s_PropertyNames = new List<string>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        // Every name gives a shader (nothing is compiled here); the same name always gives the same instance.
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            lock (s_ByName)
            {
                if (!s_ByName.TryGetValue(name, out Shader shader))
                {
                    shader = new Shader(name);
                    s_ByName[name] = shader;
                }
                return shader;
            }
        }

        // Ids are handed out in order of first use and never change during the run.
        public static int PropertyToID(string name)
        {
            if (name == null)
            {
                name = string.Empty;
            }
            lock (s_PropertyIds)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id))
                {
                    id = s_PropertyNames.Count;
                    s_PropertyNames.Add(name);
                    s_PropertyIds[name] = id;
                }
                return id;
            }
        }
    }
}
