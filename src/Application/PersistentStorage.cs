using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Game;
using ni.core;
using ni.game.logic;
using ni.serialization;
using ni.ui;
using ni.utils.calc;
using ni.utils.json;
using ni.utils.str;

namespace Application
{
    /// <summary>
    /// The player profiles and their saved values (Game2.Persistence).
    ///
    /// Players: a list of named profiles, one of them the current one. The first start has none (the boot manager
    /// then opens the create-player window). createNewPlayer adds one (a name already taken, whatever its case, is
    /// refused); setProfileIndex / setCurrentPlayerIndex logs a player in (UserLoggedInEvent); deletePlayer /
    /// removeProfile removes one (PlayerProfilesChangedEvent, also fired on create). The current index is kept
    /// across starts, so a boot manager can log the last player in again with setProfileIndex(GetCurrentPlayerIndex()).
    ///
    /// Values: key -> bool / int / float / string / JSON object, kept per player (the logged-in one). Callers put the
    /// gameplay mode in the key ("newbie_STARS_LEVEL_3"). Before any player is logged in, values go to the
    /// application's own store. A value reads back under any type that fits (a bool as 0/1, an int as a float...);
    /// a missing or unfitting value gives the default.
    ///
    /// Files, in Game2.DataPath() (UTF-8 JSON):
    ///   profiles.txt   { "current": 0, "players": [ {"name": "Anna", "file": "profile_1.txt"}, ... ],
    ///                    "application": { values kept while no player is logged in } }
    ///   profile_N.txt  { the values of one player }
    /// They are read on first use and written by save / Save / Flush (and at once when players are created, deleted
    /// or logged in). Writing the logged-in player's profile first fires SaveApplicationProfileEvent so that
    /// listeners can store their state in it. A profile file that cannot be read makes setProfileIndex throw
    /// StateException (the boot manager then tells the player and removes the profile).
    ///
    /// Safe to use from several threads (AchieveManager saves on Game2.Scheduler).
    /// </summary>
    public class PersistentStorage
    {
        public const string ProfilesFileName = "profiles.txt";
        private const string ProfileFilePrefix = "profile_";
        private const string ProfileFileExtension = ".txt";

        private class PlayerProfile
        {
            public string Name;
            public string FileName;
            public JsonSerializer Values;
        }

        private readonly object myLock = new object();
        private readonly List<PlayerProfile> myPlayers = new List<PlayerProfile>();
        private JsonSerializer myApplicationValues = new JsonSerializer();
        private string myDirectory;
        private bool myLoaded;
        private bool myLoggedIn;
        private int myCurrentIndex = -1;
        private bool myDirty;

        public PersistentStorage()
        {
        }

        // ---------------------------------------------------------------- players

        public int getProfilesCount()
        {
            lock (myLock)
            {
                ensureLoaded();
                return myPlayers.Count;
            }
        }

        public int GetPlayersCount() { return getProfilesCount(); }

        public int getPlayersCount() { return getProfilesCount(); }

        /// <summary>The index of the current player (the last one logged in, also from an earlier start); -1 when none.</summary>
        public int GetCurrentPlayerIndex()
        {
            lock (myLock)
            {
                ensureLoaded();
                return myCurrentIndex;
            }
        }

        /// <summary>The name of the player at the index; "" when there is none.</summary>
        public string getPlayerName(int index)
        {
            lock (myLock)
            {
                ensureLoaded();
                return index >= 0 && index < myPlayers.Count ? myPlayers[index].Name : string.Empty;
            }
        }

        public string GetPlayerName(int index) { return getPlayerName(index); }

        /// <summary>Whether a player is logged in (setProfileIndex was called since the start).</summary>
        public bool isLoggedIn()
        {
            lock (myLock)
            {
                ensureLoaded();
                return myLoggedIn;
            }
        }

        /// <summary>The logged-in player's name; "" when nobody is logged in.</summary>
        public string getUserName()
        {
            lock (myLock)
            {
                ensureLoaded();
                return myLoggedIn ? myPlayers[myCurrentIndex].Name : string.Empty;
            }
        }

        /// <summary>The logged-in player's name (the {0} of the dialog texts).</summary>
        public string a() { return getUserName(); }

        /// <summary>
        /// Adds a player at the end of the list and writes it. Refuses (false) an empty name and a name that another
        /// player has (compared without case and surrounding spaces). Does not log the new player in.
        /// </summary>
        public bool createNewPlayer(string name)
        {
            lock (myLock)
            {
                ensureLoaded();
                if (string.IsNullOrEmpty(name) || name.Trim().Length == 0 || findPlayer(name) >= 0)
                {
                    return false;
                }

                PlayerProfile player = new PlayerProfile();
                player.Name = name;
                player.FileName = newProfileFileName();
                player.Values = new JsonSerializer();
                myPlayers.Add(player);
                writeProfile(player);
                writeIndex();
            }

            Game2.Events.fireEvent(new PlayerProfilesChangedEvent());
            return true;
        }

        /// <summary>
        /// Logs in the player at the index (the one left is saved first) and fires UserLoggedInEvent.
        /// Throws StateException when there is no such player or its profile file cannot be read.
        /// </summary>
        public void setProfileIndex(int index)
        {
            bool leaving;
            lock (myLock)
            {
                ensureLoaded();
                leaving = myLoggedIn && myCurrentIndex != index;
            }
            if (leaving)
            {
                save(false);
            }

            lock (myLock)
            {
                if (index < 0 || index >= myPlayers.Count)
                {
                    throw new StateException("There is no player profile " + index + " (" + myPlayers.Count + " profiles)");
                }

                PlayerProfile player = myPlayers[index];
                if (player.Values == null)
                {
                    player.Values = readProfile(player);
                }
                myCurrentIndex = index;
                myLoggedIn = true;
                writeIndex();
            }

            Game2.Events.fireEvent(new UserLoggedInEvent());
        }

        public void setCurrentPlayerIndex(int index) { setProfileIndex(index); }

        /// <summary>
        /// Removes the player at the index and its file (nothing when there is none) and fires
        /// PlayerProfilesChangedEvent. Removing the logged-in player leaves nobody logged in.
        /// </summary>
        public void removeProfile(int index)
        {
            lock (myLock)
            {
                ensureLoaded();
                if (index < 0 || index >= myPlayers.Count)
                {
                    return;
                }

                PlayerProfile player = myPlayers[index];
                myPlayers.RemoveAt(index);
                if (index == myCurrentIndex)
                {
                    myCurrentIndex = -1;
                    myLoggedIn = false;
                }
                else if (index < myCurrentIndex)
                {
                    myCurrentIndex--;
                }

                try
                {
                    File.Delete(Path.Combine(getDirectory(), player.FileName));
                }
                catch (IOException e)
                {
                    UnityEngine.Debug.LogWarning("PersistentStorage: cannot delete " + player.FileName + ": " + e.Message);
                }
                catch (UnauthorizedAccessException e)
                {
                    UnityEngine.Debug.LogWarning("PersistentStorage: cannot delete " + player.FileName + ": " + e.Message);
                }
                writeIndex();
            }

            Game2.Events.fireEvent(new PlayerProfilesChangedEvent());
        }

        public void deletePlayer(int index) { removeProfile(index); }

        /// <summary>Whether a player is logged in, so that its saved preferences apply.</summary>
        public bool containsPreference() { return isLoggedIn(); }

        /// <summary>The values of the logged-in player (of the application before anybody logs in).</summary>
        public JsonSerializer getProfile()
        {
            lock (myLock)
            {
                ensureLoaded();
                return currentValues();
            }
        }

        // ---------------------------------------------------------------- reading values

        public bool getBool(string key, bool defaultValue = false) { return asBool(getNode(key), defaultValue); }

        public bool GetBool(string key, bool defaultValue = false) { return getBool(key, defaultValue); }

        public bool readBool(string key, bool defaultValue = false) { return getBool(key, defaultValue); }

        public bool c(string key) { return getBool(key, false); }

        public int getInt(string key, int defaultValue = 0) { return asInt(getNode(key), defaultValue); }

        public int GetInt(string key, int defaultValue = 0) { return getInt(key, defaultValue); }

        public int readInt(string key, int defaultValue = 0) { return getInt(key, defaultValue); }

        public int a(string key) { return getInt(key, 0); }

        public int getProfileField(string key) { return getInt(key, 0); }

        public float GetFloat(string key, float defaultValue = 0f) { return asFloat(getNode(key), defaultValue); }

        public float b(string key) { return GetFloat(key, 0f); }

        /// <summary>A float of the given values (getProfile()); the default when they are null or lack it.</summary>
        public float getFloat(JsonSerializer profile, string key, float defaultValue)
        {
            if (profile == null || key == null)
            {
                return defaultValue;
            }
            lock (myLock)
            {
                return asFloat(profile.getJSONNode(key), defaultValue);
            }
        }

        /// <summary>A text value; Str.Empty when missing.</summary>
        public Str getString(string key)
        {
            JSONNode node = getNode(key);
            if (node == null || node is JSONObject || node is JSONArray)
            {
                return Str.Empty;
            }
            return Str.create(node.Value);
        }

        public Str getProperty(string key) { return getString(key); }

        /// <summary>A JSON object value (setObject / SetValue with a JsonSerializer); null when missing.</summary>
        public JsonSerializer getObject(string key)
        {
            JSONObject node = getNode(key) as JSONObject;
            return node == null ? null : new JsonSerializer(node);
        }

        // ---------------------------------------------------------------- writing values

        /// <summary>
        /// Sets a value: bool, a number, string, Str, a JsonSerializer (a JSON object) or an ISerializable (stored as
        /// the object it serializes to); null removes the key. Written by the next save.
        /// </summary>
        public void SetValue(string key, object value)
        {
            lock (myLock)
            {
                ensureLoaded();
                JsonSerializer values = currentValues();
                if (value == null)
                {
                    values.remove(key);
                }
                else if (value is bool)
                {
                    values.add(key, (bool)value);
                }
                else if (value is int)
                {
                    values.add(key, (int)value);
                }
                else if (value is long)
                {
                    values.add(key, (long)value);
                }
                else if (value is float)
                {
                    values.add(key, (float)value);
                }
                else if (value is double)
                {
                    values.add(key, (double)value);
                }
                else if (value is string)
                {
                    values.add(key, (string)value);
                }
                else if (value is Str)
                {
                    values.add(key, ((Str)value).String);
                }
                else if (value is JsonSerializer)
                {
                    values.addObject(key, (JsonSerializer)value);
                }
                else if (value is ISerializable)
                {
                    JsonSerializer json = new JsonSerializer();
                    ((ISerializable)value).serialize(json);
                    values.addObject(key, json);
                }
                else if (value is Enum)
                {
                    values.add(key, value.ToString());
                }
                else if (value is IConvertible)
                {
                    values.add(key, Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    throw new ArgumentException("PersistentStorage cannot keep a " + value.GetType().FullName + " (key " + key + ")");
                }
                myDirty = true;
            }
        }

        public void setObject(string key, JsonSerializer value) { SetValue(key, value); }

        public void setBool(string key, bool value) { SetValue(key, value); }

        public void SetBool(string key, bool value) { SetValue(key, value); }

        public void A(string key, bool value) { SetValue(key, value); }

        public void A(string key, int value) { SetValue(key, value); }

        public void SetFloat(string key, float value) { SetValue(key, value); }

        public void A(string key, float value) { SetValue(key, value); }

        // ---------------------------------------------------------------- saving

        /// <summary>
        /// Writes what changed since the last write (everything when force is true): the profile list and the
        /// logged-in player's values, after firing SaveApplicationProfileEvent.
        /// </summary>
        public void save(bool force)
        {
            if (isLoggedIn())
            {
                Game2.Events.fireEvent(new SaveApplicationProfileEvent());
            }

            lock (myLock)
            {
                ensureLoaded();
                if (!force && !myDirty)
                {
                    return;
                }
                if (myLoggedIn)
                {
                    writeProfile(myPlayers[myCurrentIndex]);
                }
                writeIndex();
                myDirty = false;
            }
        }

        public void Save(bool force) { save(force); }

        public void Flush(bool force) { save(force); }

        // ---------------------------------------------------------------- other

        /// <summary>Sets whether a tutorial is playing (the MainLogic variable isTutorialActive).</summary>
        public void setTutorialPlaying(bool playing)
        {
            CalcVarBase variable = Game2.MainLogic.getVariable(SystemStrings.str_IsTutorialActive);
            if (variable != null)
            {
                variable.setValue(playing ? 1 : 0);
            }
        }

        /// <summary>
        /// Goes to a map: the extra map when extraMap is true; otherwise the map last entered (LAST_MAP_ENTERED, as
        /// the pause window's Map button does), or the standard map when none is recorded.
        /// </summary>
        public void showMap(bool extraMap)
        {
            Str map = extraMap ? BaseBootManager.str_DataWindows_mapExtra : getString(SystemStrings.str_lastMapEntered.String);
            if (Str.isNullOrEmpty(map))
            {
                map = BaseBootManager.str_DataWindows_map;
            }
            Game2.Levels.loadLevelOrWindow(map, 0);
        }

        // ---------------------------------------------------------------- inside

        private JsonSerializer currentValues()
        {
            return myLoggedIn ? myPlayers[myCurrentIndex].Values : myApplicationValues;
        }

        private JSONNode getNode(string key)
        {
            if (key == null)
            {
                return null;
            }
            lock (myLock)
            {
                ensureLoaded();
                return currentValues().getJSONNode(key);
            }
        }

        private static bool asBool(JSONNode node, bool defaultValue)
        {
            if (node == null)
            {
                return defaultValue;
            }
            try
            {
                return (bool)node;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        private static int asInt(JSONNode node, int defaultValue)
        {
            if (node == null)
            {
                return defaultValue;
            }
            try
            {
                return (int)node;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        private static float asFloat(JSONNode node, float defaultValue)
        {
            if (node == null)
            {
                return defaultValue;
            }
            try
            {
                return (float)node;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }

        private int findPlayer(string name)
        {
            string wanted = name.Trim();
            for (int i = 0; i < myPlayers.Count; i++)
            {
                if (string.Equals(myPlayers[i].Name.Trim(), wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private string newProfileFileName()
        {
            for (int id = 1; ; id++)
            {
                string fileName = ProfileFilePrefix + id + ProfileFileExtension;
                bool used = File.Exists(Path.Combine(getDirectory(), fileName));
                for (int i = 0; i < myPlayers.Count && !used; i++)
                {
                    used = string.Equals(myPlayers[i].FileName, fileName, StringComparison.OrdinalIgnoreCase);
                }
                if (!used)
                {
                    return fileName;
                }
            }
        }

        private string getDirectory()
        {
            if (myDirectory == null)
            {
                myDirectory = Game2.DataPath();
            }
            return myDirectory;
        }

        // reads profiles.txt once; the first start has none
        private void ensureLoaded()
        {
            if (myLoaded)
            {
                return;
            }
            myLoaded = true;

            string path = Path.Combine(getDirectory(), ProfilesFileName);
            if (!File.Exists(path))
            {
                return;
            }

            JsonSerializer index = readJson(path);
            if (index == null)
            {
                UnityEngine.Debug.LogWarning("PersistentStorage: " + path + " cannot be read; starting with no player profiles");
                return;
            }

            JsonSerializer.Array players = index.getArray("players");
            for (int i = 0; players != null && i < players.size(); i++)
            {
                if (!(players.getNode(i) is JSONObject))
                {
                    continue;
                }
                JsonSerializer item = players.getItem(i);
                string name = item.getString("name", string.Empty);
                string fileName = item.getString("file", string.Empty);
                if (name.Length == 0 || fileName.Length == 0)
                {
                    continue;
                }
                PlayerProfile player = new PlayerProfile();
                player.Name = name;
                player.FileName = fileName;
                myPlayers.Add(player);
            }

            JsonSerializer application = index.getJSONNode("application") is JSONObject ? index.getObject("application") : null;
            if (application != null)
            {
                myApplicationValues = application;
            }

            JSONNode current = index.getJSONNode("current");
            int currentIndex = asInt(current, -1);
            myCurrentIndex = currentIndex >= 0 && currentIndex < myPlayers.Count ? currentIndex : -1;
        }

        private JsonSerializer readProfile(PlayerProfile player)
        {
            string path = Path.Combine(getDirectory(), player.FileName);
            if (!File.Exists(path))
            {
                return new JsonSerializer();
            }
            JsonSerializer values = readJson(path);
            if (values == null)
            {
                throw new StateException("The profile of player \"" + player.Name + "\" cannot be read: " + path);
            }
            return values;
        }

        private static JsonSerializer readJson(string path)
        {
            try
            {
                JSONObject root = JSON.Parse(File.ReadAllText(path, Encoding.UTF8)) as JSONObject;
                return root == null ? null : new JsonSerializer(root);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        private void writeIndex()
        {
            JsonSerializer index = new JsonSerializer();
            index.add("current", myCurrentIndex);
            JsonSerializer.Array players = index.addArray("players");
            foreach (PlayerProfile player in myPlayers)
            {
                JsonSerializer item = players.addItem();
                item.add("name", player.Name);
                item.add("file", player.FileName);
            }
            index.addObject("application", myApplicationValues);
            writeText(ProfilesFileName, index.serialize());
        }

        private void writeProfile(PlayerProfile player)
        {
            if (player.Values != null)
            {
                writeText(player.FileName, player.Values.serialize());
            }
        }

        // writes through a temporary file, so a failed write leaves the old file whole
        private void writeText(string fileName, string text)
        {
            string directory = getDirectory();
            string path = Path.Combine(directory, fileName);
            string temporary = path + ".tmp";
            try
            {
                Directory.CreateDirectory(directory);
                File.WriteAllText(temporary, text, new UTF8Encoding(false));
                File.Move(temporary, path, true);
            }
            catch (IOException e)
            {
                UnityEngine.Debug.LogError("PersistentStorage: cannot write " + path + ": " + e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                UnityEngine.Debug.LogError("PersistentStorage: cannot write " + path + ": " + e.Message);
            }
        }
    }
}
