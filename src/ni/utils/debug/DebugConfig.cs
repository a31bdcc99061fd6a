using UnityEngine;

namespace ni.utils.debug
{
    /// <summary>
    /// Debug switches (ShowComicsAndDialogs, ShowSpotsInPlayMode, EnableLogs, ...) kept in PlayerPrefs,
    /// so that they survive a restart when set with save.
    /// </summary>
    public static class DebugConfig
    {
        private const string KeyPrefix = "DebugConfig.";

        public static bool getBool(string key, bool defaultValue)
        {
            return PlayerPrefs.GetInt(KeyPrefix + key, defaultValue ? 1 : 0) != 0;
        }

        /// <summary>Sets the switch; save writes the prefs to disk at once.</summary>
        public static void setBool(string key, bool value, bool save)
        {
            PlayerPrefs.SetInt(KeyPrefix + key, value ? 1 : 0);
            if (save)
            {
                PlayerPrefs.Save();
            }
        }
    }
}
