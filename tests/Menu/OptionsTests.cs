using Application;
using ni.game.based.ui;
using ni.ui;
using taltedex.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Menu
{
    // The options window of the main menu: the sound and music sliders set and keep the volumes, the checkboxes switch
    // the full screen, the hints and the custom cursor; closed, it gives the menu back.
    public class OptionsTests
    {
        private static OptionsWindow openOptions()
        {
            BootedGame.Click("OptionsButton");
            BootedGame.Frames(60);
            OptionsWindow options = BootedGame.Find<OptionsWindow>();
            Assert.NotNull(options);
            return options;
        }

        // a click on the slider's track at that share of its length (the track is 4 wide, centred on the slider)
        private static void clickTrack(NIScrollMesh scroll, float share)
        {
            // Share 0.25 clicks at x − 1, 0.75 at x + 1, and 1 at x + 2, the track's right end.
            BootedGame.Click(scroll.transform.position + new Vector3(-2f + 4f * share, 0f, 0f));
            BootedGame.Frames(5);
        }

        private static void clickAll(string[] names)
        {
            foreach (string name in names)
            {
                BootedGame.Click(name);
                BootedGame.Frames(5);
            }
        }

        [Fact]
        public void SlidersSetTheVolumesAndCheckboxesTheSwitchesAndTheyAreKept()
        {
            MainMenuWindow menu = BootedGame.BackToMainMenu();
            BootedGame.TakeErrors();
            string[] checkboxes = { "fullscreenCheckbox", "hintsCheckbox", "cursorCheckbox" };
            OptionsWindow options = openOptions();
            Assert.False(menu.isActiveDeeply());
            NIScrollMesh sound = options.getChildByName<NIScrollMesh>("SoundScroll");
            NIScrollMesh music = options.getChildByName<NIScrollMesh>("MusicScroll");
            // The sound slider starts at the registry's volume, to 3 decimals.
            Assert.Equal(Game2.GameRegistry.getSound(), sound.getPercentage(), 3);
            Assert.True(options.getChildByName<NICheckboxMesh>("fullscreenCheckbox").isChecked());
            Assert.True(options.getChildByName<NICheckboxMesh>("hintsCheckbox").isChecked());
            Assert.True(options.getChildByName<NICheckboxMesh>("cursorCheckbox").isChecked());

            clickTrack(sound, 0.25f);
            clickTrack(music, 0.75f);
            Assert.Equal(0.25f, Game2.GameRegistry.getSound(), 2);
            Assert.Equal(0.75f, Game2.GameRegistry.getMusic(), 2);
            Assert.Equal(0.25f, sound.getChildByName<NIProgressbarMesh>("scrollProgress").getNormalizedValue(), 2);
            // The saved ints sit near 1000 times the volume; ±10 allows for a click that lands
            // slightly off.
            Assert.InRange(PlayerPrefs.GetInt(DataStore.SoundVolumeKey), 240, 260);
            Assert.InRange(PlayerPrefs.GetInt(DataStore.MusicVolumeKey), 740, 760);

            // Each checkbox is clicked once, so all three go from on to off.
            clickAll(checkboxes);
            Assert.False(Screen.fullScreen);
            Assert.False(Game2.Cursors.isCustomCursorPreffered());
            BootedGame.Click("BackButton");
            BootedGame.Frames(60);
            Assert.Null(BootedGame.Find<OptionsWindow>());
            Assert.True(menu.isActiveDeeply());
            Assert.True(menu.getChildByName<NIButtonMesh>("OptionsButton").isEnabled());
            // the hints choice is saved with the player when the window closes
            Assert.False(Game2.Persistence.getBool("CURRENT_HINT_CHECKBOX_STATE", true));
            Assert.Contains("\"CURRENT_HINT_CHECKBOX_STATE\": false", MenuSaves.CurrentProfileText());

            // a start points the stand-in at its data folder: full screen at a first start elsewhere, windowed at a restart here
            string data = PlayerHost.DataPath;
            PlayerHost.DataPath = TestSetup.NewFolder("first-start");
            Assert.True(Screen.fullScreen);
            PlayerHost.DataPath = data;

            // opened again, it shows what was set; set back
            options = openOptions();
            Assert.Equal(0.25f, options.getChildByName<NIScrollMesh>("SoundScroll").getPercentage(), 2);
            Assert.Equal(0.75f, options.getChildByName<NIScrollMesh>("MusicScroll").getPercentage(), 2);
            foreach (string name in checkboxes)
            {
                Assert.False(options.getChildByName<NICheckboxMesh>(name).isChecked(), name);
            }
            // Both volumes go back to full and the three checkboxes back on, so later tests meet
            // the starting options.
            clickTrack(options.getChildByName<NIScrollMesh>("SoundScroll"), 1f);
            clickTrack(options.getChildByName<NIScrollMesh>("MusicScroll"), 1f);
            clickAll(checkboxes);
            Assert.True(Screen.fullScreen);
            Assert.True(Game2.Cursors.isCustomCursorPreffered());
            Assert.Equal(1f, Game2.GameRegistry.getSound(), 2);
            BootedGame.Click("BackButton");
            BootedGame.Frames(60);
            // The default is false now, so true can only be the saved value.
            Assert.True(Game2.Persistence.getBool("CURRENT_HINT_CHECKBOX_STATE", false));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
