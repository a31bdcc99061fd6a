using System.IO;
using System.Text.Json;
using Application;
using Tests.Game;

namespace Tests.Menu
{
    // What the booted game saved on disk for its players (Game2.DataPath: the profiles list and a file per player).
    internal static class MenuSaves
    {
        public static string ProfilesText()
        {
            // The profiles list, read from BootedGame.DataFolder under
            // PersistentStorage.ProfilesFileName.
            return File.ReadAllText(Path.Combine(BootedGame.DataFolder, PersistentStorage.ProfilesFileName));
        }

        // the file of the player of that name, null when the list has no such player
        public static string ProfileFile(string name)
        {
            // JsonDocument is disposed to return its pooled buffers. GetProperty throws if
            // players, name or file is missing, and names compare case-sensitively.
            using (JsonDocument profiles = JsonDocument.Parse(ProfilesText()))
            {
                foreach (JsonElement player in profiles.RootElement.GetProperty("players").EnumerateArray())
                {
                    if (player.GetProperty("name").GetString() == name)
                    {
                        // The file entry is taken relative to the data folder.
                        return Path.Combine(BootedGame.DataFolder, player.GetProperty("file").GetString());
                    }
                }
            }
            return null;
        }

        public static string CurrentProfileText()
        {
            // With no list entry for the logged-in player, ProfileFile gives null and ReadAllText
            // throws.
            return File.ReadAllText(ProfileFile(Game2.Persistence.getUserName()));
        }
    }
}
