/*
 * Checks the player profile store (PersistentStorage) against a new folder per test: each test
 * points Game2.DataPath at the folder and then builds a storage, so every storage made after that
 * reads the profiles written there. Values set for the current player and saved come back in a
 * second storage only once that profile is selected with setProfileIndex, and loading alone logs
 * no one in. The tests expect a repeated name to be refused regardless of case or surrounding
 * spaces, a blank name to be refused, and an unparsable profile file to throw StateException when
 * selected and then be removable.
 */
using System.IO;
using Application;
using Game;
using Xunit;

namespace Tests.Services
{
    public class ProfileTests
    {
        // Profiles live under Game2.DataPath(); a new PersistentStorage reads them again, as Game2 makes its own at start.
        private static PersistentStorage startIn(string dir)
        {
            // Set before the constructor so the storage built next uses this folder.
            Game2.DataPath(dir);
            return new PersistentStorage();
        }

        [Fact]
        public void ProfileSavedAndLoadedAgainKeepsNameAndValues()
        {
            string dir = TestSetup.NewFolder("profiles");
            PersistentStorage storage = startIn(dir);
            Assert.Equal(0, storage.getProfilesCount());

            // as CreatePlayerWindow does: create, then log the new player in
            Assert.True(storage.createNewPlayer("Анна"));
            // The new player is the last one, so with one player the index is 1 - 1 = 0.
            storage.setCurrentPlayerIndex(storage.getPlayersCount() - 1);
            storage.SetValue("newbie_STARS_LEVEL_3", 3);
            storage.setBool("tutorialDone", true);
            storage.SetFloat("SoundLevel", 0.25f);
            storage.SetValue("lastMapEntered", "Data/Windows/map");
            // Writes the profile to the folder so the storage built next can read these values
            // back.
            storage.save(false);

            PersistentStorage reloaded = startIn(dir);
            Assert.Equal(1, reloaded.getProfilesCount());
            Assert.Equal("Анна", reloaded.getPlayerName(0));
            Assert.Equal(0, reloaded.GetCurrentPlayerIndex());
            // Reading the profiles selects no one; the values below are reached only after
            // setProfileIndex.
            Assert.False(reloaded.isLoggedIn());

            reloaded.setProfileIndex(reloaded.GetCurrentPlayerIndex());
            Assert.Equal("Анна", reloaded.getUserName());
            Assert.Equal(3, reloaded.getInt("newbie_STARS_LEVEL_3"));
            Assert.True(reloaded.getBool("tutorialDone"));
            Assert.Equal(0.25f, reloaded.GetFloat("SoundLevel"));
            Assert.Equal("Data/Windows/map", reloaded.getString("lastMapEntered").String);
            // A key never set gives back the default passed in.
            Assert.Equal(7, reloaded.getInt("missing", 7));
        }

        [Fact]
        public void SecondProfileWithTheSameNameIsRefused()
        {
            PersistentStorage storage = startIn(TestSetup.NewFolder("profiles"));
            Assert.True(storage.createNewPlayer("Анна"));

            Assert.False(storage.createNewPlayer("Анна"));
            // A different case with surrounding spaces is not a new name, and a blank name is
            // refused.
            Assert.False(storage.createNewPlayer(" анна "));
            Assert.False(storage.createNewPlayer("   "));
            Assert.Equal(1, storage.getProfilesCount());

            Assert.True(storage.createNewPlayer("Boris"));
            Assert.Equal("Boris", storage.getPlayerName(1));
        }

        [Fact]
        public void DamagedProfileIsRefusedAndCanBeRemoved()
        {
            string dir = TestSetup.NewFolder("profiles");
            PersistentStorage storage = startIn(dir);
            storage.createNewPlayer("Анна");
            storage.createNewPlayer("Борис");
            // Cuts the first player's file off in the middle of an object, so it cannot be parsed
            // when that profile is selected.
            File.WriteAllText(Path.Combine(dir, "profile_1.txt"), "{ \"newbie_STARS_LEVEL_3\": ");

            // BaseBootManager.tryToChangePlayer: StateException -> tell the player and remove the profile
            PersistentStorage reloaded = startIn(dir);
            Assert.Throws<StateException>(() => reloaded.setProfileIndex(0));
            Assert.False(reloaded.isLoggedIn());
            reloaded.removeProfile(0);

            PersistentStorage after = startIn(dir);
            // The removal is kept on disk: a fresh storage sees only the second player, now at
            // index 0.
            Assert.Equal(1, after.getProfilesCount());
            Assert.Equal("Борис", after.getPlayerName(0));
            after.setProfileIndex(0);
            Assert.Equal("Борис", after.getUserName());
        }
    }
}
