// Stand-in for UnityEngine.PlayerPrefs: key/value settings kept in PlayerHost.DataPath/playerprefs.json (written on Save and when a value changes).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";

        // values by key: int, float or string, as Unity keeps them
        private static Dictionary<string, object> s_Values;
        private static string s_LoadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(PlayerHost.DataPath ?? ".", FileName); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_LoadedFrom != path)
                {
                    s_Values = Read(path);
                    s_LoadedFrom = path;
                }
                return s_Values;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return key != null && Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void Save()
        {
            string path = FilePath;
            Dictionary<string, object> values = Values;
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        writer.WriteStartObject(pair.Key);
                        if (pair.Value is int)
                        {
                            writer.WriteNumber("int", (int)pair.Value);
                        }
                        else if (pair.Value is float)
                        {
                            writer.WriteString("float", ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            writer.WriteString("string", (string)pair.Value);
                        }
                        writer.WriteEndObject();
                    }
                    writer.WriteEndObject();
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllBytes(path, stream.ToArray());
            }
        }

        private static void Set(string key, object value)
        {
            if (key == null)
            {
                throw new System.ArgumentNullException("key");
            }
            Values[key] = value;
            // Every SetInt therefore rewrites the whole file at once, where Unity keeps changes in
            // memory until Save or application quit.
            Save();
        }

        private static Dictionary<string, object> Read(string path)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return values;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path, Encoding.UTF8)))
                {
                    foreach (JsonProperty entry in document.RootElement.EnumerateObject())
                    {
                        foreach (JsonProperty typed in entry.Value.EnumerateObject())
                        {
                            if (typed.Name == "int")
                            {
                                values[entry.Name] = typed.Value.GetInt32();
                            }
                            else if (typed.Name == "float")
                            {
                                values[entry.Name] = float.Parse(typed.Value.GetString(), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                values[entry.Name] = typed.Value.GetString();
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message);
            }
            return values;
        }

        // forgets the values read; the next call reads the file again
        internal static void ResetCache()
        {
            s_Values = null;
            s_LoadedFrom = null;
        }
    }
}
