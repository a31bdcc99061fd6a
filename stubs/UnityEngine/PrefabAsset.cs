// Stand-in for a prefab asset (a GameObject tree saved as a file): read by Resources from a plain "<name>.prefab" file.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    // The file is JSON: { "name": "...", "components": [ "ParticleSystem", "ni.ui.ClickAction", ... ], "children": [ { ... } ] }.
    // A component is named by its UnityEngine type name or by its full type name. The tree stands outside every scene
    // (as an asset does): it is not found, updated or sent messages; Object.Instantiate makes the scene's copies.
    internal static class PrefabAsset
    {
        public static GameObject Read(string json, string name)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                GameObject root = Build(document.RootElement, name);
                PlayerLoop.TakeOutOfScene(root);
                return root;
            }
        }

        private static GameObject Build(JsonElement element, string defaultName)
        {
            string name = defaultName;
            JsonElement value;
            if (element.TryGetProperty("name", out value) && value.ValueKind == JsonValueKind.String)
            {
                name = value.GetString();
            }
            GameObject go = new GameObject(name, true);
            if (element.TryGetProperty("components", out value) && value.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement component in value.EnumerateArray())
                {
                    string typeName = component.GetString();
                    Type type = FindType(typeName);
                    if (type == null)
                    {
                        throw new InvalidOperationException("Prefab " + defaultName + ": no component type " + typeName);
                    }
                    go.AddComponent(type);
                }
            }
            if (element.TryGetProperty("children", out value) && value.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement child in value.EnumerateArray())
                {
                    GameObject childObject = Build(child, "GameObject");
                    childObject.transform.SetParent(go.transform, false);
                }
            }
            return go;
        }

        private static Type FindType(string typeName)
        {
            Type type = typeof(Object).Assembly.GetType("UnityEngine." + typeName);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
