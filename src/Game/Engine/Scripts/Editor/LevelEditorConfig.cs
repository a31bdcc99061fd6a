/*
 * A static key-value store for level editor settings, backed by one JSON text file. The serializer
 * is created and loaded on the first get or set through getConfigSerializer. A missing file is
 * read as an empty object. Setters put the value into the in-memory JSON and by default rewrite
 * the whole file; passing false batches changes until SaveConfig is called. Getters return the
 * given default when the key is absent, and the numeric ones also return it when the value does
 * not parse.
 */
using System;
using ni.serialization;
using ni.utils.json;
using ni.utils.math;
using ni.utils.str;
using Application;

namespace Game
{
  public static class LevelEditorConfig
  {
    public static void LoadConfig()
    {
      Game2.GetCoreLogger(LogCategories.Core)?.Log("blue", "Load level editor config: " + configFileName);
      TextFile configFile = new TextFile(configFileName.String);

      string configText;
      if (!configFile.Exists())
      {
        // With no file, the store starts empty and every getter returns its default.
        configText = "{}";
      }
      else
      {
        configText = configFile.ReadAll().Trim();
      }

      // An existing serializer is reused, so calling LoadConfig again re-parses the file into the
      // same instance.
      if (configSerializer == null)
      {
        configSerializer = new JsonSerializer();
      }

      // Any failure here, including the validate failure thrown inside the try, is caught,
      // registered with Game2.Errors, and rethrown as a new StateException.
      try
      {
        configSerializer.unSerialize(configText);
        if (!configSerializer.validate())
        {
          throw new StateException("Error while unserializing level editor config");
        }
      }
      catch (Exception exception)
      {
        Game2.Errors.registerException(exception, "");
        throw new StateException("Error while unserializing level editor config");
      }
    }

    /// <summary>
    /// Writes the entire serialized store over the file. It uses the serializer field directly
    /// rather than loading it first.
    /// </summary>
    public static void SaveConfig()
    {
      TextFile configFile = new TextFile(configFileName.String);

      configFile.WriteAll(configSerializer.serialize());
    }

    private static JsonSerializer getConfigSerializer()
    {
      if (configSerializer == null)
      {
        LoadConfig();
      }

      return configSerializer;
    }

    public static bool GetBool(string name, bool defaultValue = false)
    {
      JSONNode node = getConfigSerializer().getJSONNode(name);
      if (node != null)
      {
        // Unlike the numeric getters, a stored value that is not true or false makes bool.Parse
        // throw instead of returning the default.
        return bool.Parse(node.Value.ToLower());
      }
      else { return defaultValue; }
    }

    public static void SetBool(string name, bool value, bool saveChanges = true)
    {
      getConfigSerializer().add(name, value);
      if (saveChanges) { SaveConfig(); }
    }

    public static string GetString(string name, string defaultValue = "")
    {
      JSONNode node = getConfigSerializer().getJSONNode(name);
      if (node != null)
      {
        return node.Value;
      }
      else { return defaultValue; }
    }

    public static void SetString(string name, string value, bool saveChanges = true)
    {
      getConfigSerializer().add(name, value);
      if (saveChanges) { SaveConfig(); }
    }

    public static int GetInt(string name, int defaultValue = 0)
    {
      JSONNode node = getConfigSerializer().getJSONNode(name);
      // The value is parsed as a long and then narrowed to int.
      if (node != null && NIMathUtils.TryParse(node.Value, out long value))
      {
        return (int)value;
      }
      else { return defaultValue; }
    }

    public static void SetInt(string name, int value, bool saveChanges = true)
    {
      getConfigSerializer().add(name, value);
      if (saveChanges) { SaveConfig(); }
    }

    public static long GetLong(string name, int defaultValue = 0)
    {
      JSONNode node = getConfigSerializer().getJSONNode(name);
      if (node != null && NIMathUtils.TryParse(node.Value, out long value))
      {
        return value;
      }
      else { return defaultValue; }
    }

    public static void SetLong(string name, long value, bool saveChanges = true)
    {
      getConfigSerializer().add(name, value);
      if (saveChanges) { SaveConfig(); }
    }

    public static float GetFloat(string name, float defaultValue = 0)
    {
      JSONNode node = getConfigSerializer().getJSONNode(name);
      if (node != null && NIMathUtils.TryParse(node.Value, out float value))
      {
        return value;
      }
      else { return defaultValue; }
    }

    public static void SetFloat(string name, float value, bool saveChanges = true)
    {
      getConfigSerializer().add(name, value);
      if (saveChanges) { SaveConfig(); }
    }

    /// <summary>
    /// Load and save both use this one path, so all settings share a single file.
    /// </summary>
    private static readonly Str configFileName = Str.create("Assets/DontCommit/Resources/Common/Config/levelEditorConfig.txt");
    /// <summary>
    /// Stays null until the first access or an explicit LoadConfig.
    /// </summary>
    static JsonSerializer configSerializer = null;
  }
}
