// Stand-in for UnityEngine.Resources: loads the files under PlayerHost.ResourcesPath (paths without extension, '/'-separated).
//
// What a load returns:
// - Text and binary data (TextAsset: .txt .json .bytes .xml .csv .html .htm .yaml .fnt) needs a file; a missing one gives null,
//   as the callers check for null (and fall back to other paths or report the missing file).
// - Art (Texture, Texture2D, Sprite, Material, Font): a file of that name gives a placeholder of its type (a PNG is decoded, so
//   sizes and alpha are real); art that no file holds still gives a blank placeholder (64x64 opaque white texture, sprite of it
//   at 100 pixels per unit, plain material, font by name) so the game runs without its art, which this repository lacks.
// - A GameObject prefab: a plain ".prefab" file naming the tree's objects and components (PrefabAsset); none gives null.
// - Anything else (audio...) cannot be built from files here and gives null.
// The same path and type give the same object until UnloadAsset / UnloadUnusedAssets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private const int PlaceholderSize = 64;

        private static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif", ".tif", ".tiff", ".exr", ".hdr" };
        private static readonly string[] s_FontExtensions = { ".ttf", ".otf" };
        private static readonly string[] s_MaterialExtensions = { ".mat" };
        private static readonly string[] s_PrefabExtensions = { ".prefab" };

        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Font> s_Builtin = new Dictionary<string, Font>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || systemTypeInstance == null)
            {
                return null;
            }
            string key = Normalize(path).ToLowerInvariant() + "|" + systemTypeInstance.FullName;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && Object.IsAlive(cached))
            {
                return cached;
            }
            Object asset = LoadAsset(Normalize(path), systemTypeInstance);
            if (asset != null)
            {
                s_Cache[key] = asset;
            }
            return asset;
        }

        // every asset of type T in the folder (and its subfolders, in name order), or the one asset at path
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> result = new List<T>();
            string relative = Normalize(path ?? string.Empty);
            string folder = ResolveDirectory(relative);
            if (folder != null)
            {
                List<string> files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                HashSet<string> seen = new HashSet<string>();
                foreach (string file in files)
                {
                    if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) || !Fits(file, typeof(T)))
                    {
                        continue;
                    }
                    string inner = Path.GetRelativePath(folder, file).Replace('\\', '/');
                    string assetPath = Combine(relative, inner.Substring(0, inner.Length - Path.GetExtension(inner).Length));
                    if (seen.Add(assetPath))
                    {
                        T asset = Load<T>(assetPath);
                        if (asset != null)
                        {
                            result.Add(asset);
                        }
                    }
                }
                return result.ToArray();
            }
            if (FindFiles(relative).Count > 0)
            {
                T single = Load<T>(relative);
                if (single != null)
                {
                    result.Add(single);
                }
            }
            return result.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (ReferenceEquals(assetToUnload, null))
            {
                return;
            }
            // Only the cache entries are dropped, so the object itself stays usable and the next
            // Load builds a new one; Unity instead frees the asset's loaded data.
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, Object> pair in s_Cache)
            {
                if (ReferenceEquals(pair.Value, assetToUnload))
                {
                    keys.Add(pair.Key);
                }
            }
            foreach (string key in keys)
            {
                s_Cache.Remove(key);
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Drops every cached asset, used or not, and finishes at once; Unity unloads only
            // assets nothing references, in the background, so there a later Load can still return
            // the same object.
            s_Cache.Clear();
            return new AsyncOperation();
        }

        // the engine's own assets: fonts by file name ("Arial.ttf"); other types as art placeholders
        public static Object GetBuiltinResource(Type type, string path)
        {
            // Any font name gives a Font of that name, and art types give a blank placeholder,
            // where Unity has only its fixed set of built-in assets.
            if (type == typeof(Font))
            {
                Font font;
                if (!s_Builtin.TryGetValue(path ?? string.Empty, out font))
                {
                    font = new Font(Path.GetFileNameWithoutExtension(path ?? string.Empty));
                    s_Builtin[path ?? string.Empty] = font;
                }
                return font;
            }
            return IsArt(type) ? Placeholder(type, Path.GetFileNameWithoutExtension(path ?? string.Empty)) : null;
        }

        internal static void ResetCache()
        {
            s_Cache.Clear();
            s_Builtin.Clear();
        }

        private static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        private static string Combine(string folder, string inner)
        {
            return folder.Length == 0 ? inner : folder + "/" + inner;
        }

        private static bool IsArt(Type type)
        {
            return type == typeof(Texture) || type == typeof(Texture2D) || type == typeof(Sprite) || type == typeof(Material) || type == typeof(Font);
        }

        private static bool HasExtension(string file, string[] extensions)
        {
            string extension = Path.GetExtension(file);
            foreach (string candidate in extensions)
            {
                if (string.Equals(extension, candidate, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // can this file give an asset of the asked type?
        private static bool Fits(string file, Type type)
        {
            if (HasExtension(file, s_TextExtensions))
            {
                return type.IsAssignableFrom(typeof(TextAsset));
            }
            if (HasExtension(file, s_ImageExtensions))
            {
                // Any image can be loaded as a Sprite here, at 100 pixels per unit, while Unity
                // returns a Sprite only for textures imported as sprites.
                return type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite);
            }
            if (HasExtension(file, s_FontExtensions))
            {
                return type.IsAssignableFrom(typeof(Font));
            }
            if (HasExtension(file, s_MaterialExtensions))
            {
                return type.IsAssignableFrom(typeof(Material));
            }
            if (HasExtension(file, s_PrefabExtensions))
            {
                return type.IsAssignableFrom(typeof(GameObject));
            }
            return false;
        }

        private static Object LoadAsset(string path, Type type)
        {
            List<string> files = FindFiles(path);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            foreach (string file in files)
            {
                if (!Fits(file, type))
                {
                    continue;
                }
                if (HasExtension(file, s_TextExtensions))
                {
                    TextAsset text = new TextAsset(File.ReadAllBytes(file));
                    text.name = name;
                    return text;
                }
                if (HasExtension(file, s_ImageExtensions))
                {
                    Texture2D texture = new Texture2D(2, 2);
                    if (!texture.LoadImage(File.ReadAllBytes(file)))
                    {
                        texture = BlankTexture();
                    }
                    texture.name = name;
                    return type == typeof(Sprite) ? MakeSprite(texture, name) : (Object)texture;
                }
                if (HasExtension(file, s_FontExtensions))
                {
                    // The font file is not read; the Font only carries the name, unlike Unity's,
                    // which holds the file's glyphs.
                    return new Font(name);
                }
                if (HasExtension(file, s_PrefabExtensions))
                {
                    return PrefabAsset.Read(File.ReadAllText(file), name);
                }
                // A .mat file's contents are ignored: it always gives a plain Standard-shader
                // material of that name, not the shader and properties Unity would load.
                return Placeholder(typeof(Material), name);
            }
            return IsArt(type) ? Placeholder(type, name) : null;
        }

        private static Object Placeholder(Type type, string name)
        {
            if (type == typeof(Font))
            {
                return new Font(name);
            }
            if (type == typeof(Material))
            {
                Material material = new Material(Shader.Find("Standard"));
                material.name = name;
                return material;
            }
            Texture2D texture = BlankTexture();
            texture.name = name;
            return type == typeof(Sprite) ? MakeSprite(texture, name) : (Object)texture;
        }

        private static Texture2D BlankTexture()
        {
            Texture2D texture = new Texture2D(PlaceholderSize, PlaceholderSize);
            Color[] pixels = new Color[PlaceholderSize * PlaceholderSize];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(1f, 1f, 1f, 1f);
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        private static Sprite MakeSprite(Texture2D texture, string name)
        {
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        // the folder under ResourcesPath for a relative path, matching names exactly or else ignoring case
        private static string ResolveDirectory(string relative)
        {
            string root = PlayerHost.ResourcesPath;
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return null;
            }
            string current = root;
            if (relative.Length == 0)
            {
                return current;
            }
            foreach (string part in relative.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                string exact = Path.Combine(current, part);
                if (Directory.Exists(exact))
                {
                    current = exact;
                    continue;
                }
                string found = null;
                foreach (string dir in Directory.GetDirectories(current))
                {
                    if (string.Equals(Path.GetFileName(dir), part, StringComparison.OrdinalIgnoreCase))
                    {
                        found = dir;
                        break;
                    }
                }
                if (found == null)
                {
                    return null;
                }
                current = found;
            }
            return current;
        }

        // the files whose name without extension is the path's last part (exact matches first)
        private static List<string> FindFiles(string path)
        {
            List<string> result = new List<string>();
            int slash = path.LastIndexOf('/');
            string folder = ResolveDirectory(slash < 0 ? string.Empty : path.Substring(0, slash));
            string name = path.Substring(slash + 1);
            if (folder == null || name.Length == 0)
            {
                return result;
            }
            string[] files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            List<string> caseless = new List<string>();
            foreach (string file in files)
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string baseName = Path.GetFileNameWithoutExtension(file);
                if (baseName == name)
                {
                    result.Add(file);
                }
                else if (string.Equals(baseName, name, StringComparison.OrdinalIgnoreCase))
                {
                    caseless.Add(file);
                }
            }
            result.AddRange(caseless);
            return result;
        }
    }
}
