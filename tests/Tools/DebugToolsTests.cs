/*
 * Drives the game's cheat and debug tools with simulated key presses and mouse clicks on the
 * shared booted game, then checks the state each tool changes: berries and workers, spot
 * visibility, target frame rate, the debug stats and FPS components, the camera filter and the
 * logs folder. Each test runs inside an EditorSession. Values that outlive a test, such as the
 * target frame rate, sysConfig's DebugMode, the hint setting and achievement saves, are put back
 * by the test itself so the later tests in the fixed order start from the same game. Every test
 * ends by asserting that BootedGame.TakeErrors returns no errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Application;
using Behaviours;
using Editor.Panels;
using EditorWindows;
using Game;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.debug;
using ni.utils.str;
using Tests.Editor;
using Tests.Game;
using Tests.Level;
using UnityEngine;
using Xunit;

namespace Tests.Tools
{
    // The cheat and debug tools as a player reaches them: cheat mode on (the "CheatMode" key of sysConfig, as
    // tests/Editor/EditorSession.cs switches it; a session also gives back the main menu and cheat mode off at its end),
    // then the keys of Config/shortcuts.txt.
    public class DebugToolsTests
    {
        // A key of the loaded sysConfig, read again as the game reads it (Configuration.LoadSettings).
        private static void setSysConfig(string key, bool on)
        {
            // The private static field "serializer" of Configuration is reached by reflection; if
            // it is renamed, GetField returns null and the cast result throws here. The key is
            // added to that loaded serializer, and LoadSettings then makes the game read its
            // settings from it again, so the switch takes effect at once.
            JsonSerializer sysConfig = (JsonSerializer)typeof(Configuration).GetField("serializer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            sysConfig.add(key, on);
            Configuration.LoadSettings();
        }

        /// <summary>
        /// Right button is index 1, as in Unity's input API.
        /// </summary>
        private static void rightClick(Vector3 world)
        {
            // The pointer is moved first so the press lands on this world point.
            BootedGame.MoveTo(world);
            PlayerHost.SetMouseButton(1, true);
            // One frame with the button down and two after its release let both the press and the
            // release be handled before the caller looks for the menu.
            BootedGame.Frames(1);
            PlayerHost.SetMouseButton(1, false);
            BootedGame.Frames(2);
        }

        [Fact]
        public void TheCheatKeysSwitchTheSpotsAndGiveResourcesAndWorkersInALevel()
        {
            // AchievementsKept is the outer using, so it is disposed after the EditorSession and
            // writes the saves back once the session has ended.
            using (new AchievementsKept())
            using (new EditorSession())
            {
                LevelSession.StartLevelOne();
                // Both counts are read before F7, so the checks are relative and hold whatever the
                // level starts with.
                int berries = LevelSession.Berries();
                int workers = UnitWorkQueue.getWorkersAtBaseCount(SystemStrings.str_worker);
                // F7 is expected to add exactly 1000 berries and 20 base workers; for example, 50
                // berries and 3 workers become 1050 and 23.
                BootedGame.Key(KeyCode.F7);
                Assert.Equal(berries + 1000, LevelSession.Berries());
                Assert.Equal(workers + 20, UnitWorkQueue.getWorkersAtBaseCount(SystemStrings.str_worker));

                // Spots are compared with their state before the key, and F6 is pressed twice so
                // the spots end as they were found.
                bool spots = SpotManager.isSpotsVisible();
                BootedGame.Key(KeyCode.F6);
                Assert.Equal(!spots, SpotManager.isSpotsVisible());
                BootedGame.Key(KeyCode.F6);
                Assert.Equal(spots, SpotManager.isSpotsVisible());
                // the thousand berries reach level 1's goal: the win popup (under the achievement the wood finds, the
                // first time); left as a player leaves it, with its Next
                BootedGame.Frames(120);
                // The 120 frames give the goal check and the popup time to appear after the
                // berries are added.
                Assert.NotNull(BootedGame.Find<taltedex.ui.LevelWinPopup>());
                // The achievement window is shown only when the achievement is newly found, so its
                // OK is clicked only if it is there, with 30 frames for it to close.
                if (BootedGame.Find<taltedex.ui.AchieveFoundWindow>() != null)
                {
                    BootedGame.Click("OkButton");
                    BootedGame.Frames(30);
                }
                BootedGame.Click("NextButton");
                BootedGame.Frames(120);
                // After Next and 120 frames, the popup must be gone.
                Assert.Null(BootedGame.Find<taltedex.ui.LevelWinPopup>());
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        // The resources cheat counts for the player's achievements (the userprofile.* counters of Config/Achievements,
        // saved with the player when the level ends): the player's saves are given back as they were before the test.
        private sealed class AchievementsKept : System.IDisposable
        {
            /// <summary>
            /// Prefix of the persistence keys the counters and completion flags use here; the same
            /// string is passed to AchieveManager.reset.
            /// </summary>
            private const string Mode = "achieve";
            /// <summary>
            /// Saved value for each counter key, or NaN when the key had no value; GetFloat's NaN
            /// default lets Dispose tell an absent key from any real value, 0 included.
            /// </summary>
            private readonly Dictionary<string, float> counters = new Dictionary<string, float>();
            /// <summary>
            /// Ids of the achievements that were not completed when the test began; only their
            /// completion flags are cleared afterwards.
            /// </summary>
            private readonly List<int> notFound = new List<int>();

            public AchievementsKept()
            {
                // The game must be booted before MainLogic's variables can be read.
                BootedGame.Ensure();
                foreach (ni.utils.calc.CalcVarBase variable in Game2.MainLogic.getVariables())
                {
                    // A variable named "berries" gives the key "achieve_userprofile.berries".
                    string key = Mode + "_userprofile." + variable.getName().String;
                    counters[key] = Game2.Persistence.GetFloat(key, float.NaN);
                }
                // Ids 1 to 100 are probed; getAchieve returning null means no achievement has that
                // id, and ids above 100 are not looked at.
                for (int id = 1; id <= 100; id++)
                {
                    ni.game.achievements.Achieve achieve = ni.game.achievements.AchieveManager.getAchieve(id);
                    if (achieve != null && !achieve.getCompleted())
                    {
                        notFound.Add(id);
                    }
                }
            }

            public void Dispose()
            {
                foreach (KeyValuePair<string, float> counter in counters)
                {
                    // A counter that had no value (NaN) is written back as null; any other value
                    // is written back as it was.
                    Game2.Persistence.SetValue(counter.Key, float.IsNaN(counter.Value) ? null : (object)counter.Value);
                }
                foreach (int id in notFound)
                {
                    // Only the achievements found during the test lose their completion flag;
                    // those already completed before it keep theirs.
                    Game2.Persistence.SetValue(Mode + "_ACHIEVE_COMPLETED_" + id, null);
                }
                // Called last, after the saved values have been written back.
                ni.game.achievements.AchieveManager.reset(Mode);
            }
        }

        [Fact]
        public void TheBotPlaysLevelOneFromTheMenuToTheNextLevelAndASecondPressStopsIt()
        {
            using (new EditorSession())
            {
                // Progress is reset first so the bot starts from level 1 and level 1's completion
                // is earned in this run.
                LevelSession.ResetProgress();
                BootedGame.BackToMainMenu();
                // The options' hint state is kept, because the bot switches the tutorials off and
                // the test sets them back at the end.
                bool hints = ni.ui.OptionsWindow.lastTutorialScriptsState;
                BootedGame.Key(KeyCode.F11);
                // every 3 s: the level loaded, its Start, the bushes clicked (the berries), the win popup's Next
                for (int i = 0; i < 60 * 60 && !(LevelObject.getLevelObject() != null && LevelObject.getLevelObject().getLevelNum() == 2); i++)
                {
                    BootedGame.Frames(1);
                }
                // Fails when the minute ran out before level 2 was reached.
                Assert.Equal(2, LevelObject.getLevelObject().getLevelNum());
                Assert.True(LevelCompletion(1));

                // stopped: nobody clicks level 2's Start any more
                BootedGame.Key(KeyCode.F11);
                // 600 frames with the bot stopped; level 2's start window still being found shows
                // that no one clicked its Start.
                BootedGame.Frames(60 * 10);
                Assert.NotNull(BootedGame.Find<taltedex.ui.LevelStartWindow>());
                // the bot switched the hints (tutorials) off for the player: back to the options' choice
                Assert.False(Game2.Persistence.getBool("CURRENT_HINT_CHECKBOX_STATE", true));
                // The key the bot wrote is set to null and the static option restored, so later
                // tests see the player's hint choice.
                Game2.Persistence.SetValue("CURRENT_HINT_CHECKBOX_STATE", null);
                ni.ui.OptionsWindow.lastTutorialScriptsState = hints;
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        /// <summary>
        /// True when level 1 is recorded as completed.
        /// </summary>
        private static bool LevelCompletion(int level)
        {
            return ni.game.logic.LogicHelper.isLevelWasCompletedFullNumber(level);
        }

        [Fact]
        public void TheDebugWindowKeyOpensTheSettingsThatSetTheFrameRateTheStatsAndTheSpots()
        {
            using (new EditorSession())
            {
                BootedGame.Key(KeyCode.F4);
                DebugWindow window = BootedGame.Find<DebugWindow>();
                Assert.NotNull(window);
                // The label text shows the window's content was built, not only the object found.
                Assert.Equal("Debug stats", window.getChildByName<ni.game.based.text.TextObjectTMP>("DebugStatsLabel").getText());

                // The frame rate is saved here and restored at the end, since it is process-wide.
                int rate = UnityEngine.Application.targetFrameRate;
                // 30 frames a second with vSyncCount at 0; Unity ignores targetFrameRate while
                // vSync is on.
                EditorSession.Click(window, "FPSCheckbox1");
                Assert.Equal(30, UnityEngine.Application.targetFrameRate);
                Assert.Equal(0, QualitySettings.vSyncCount);
                // The rate boxes act as a group: choosing 60 unchecks the 30 box.
                EditorSession.Click(window, "FPSCheckbox2");
                Assert.Equal(60, UnityEngine.Application.targetFrameRate);
                Assert.False(window.getChildByName<NICheckboxMesh>("FPSCheckbox1").isChecked());
                // a checked rate stays checked
                EditorSession.Click(window, "FPSCheckbox2");
                Assert.True(window.getChildByName<NICheckboxMesh>("FPSCheckbox2").isChecked());

                // The debug stats are a DebugStats component added to the boot manager.
                EditorSession.Click(window, "DebugStatsCheckbox");
                Assert.True(Game2.GetBootManager().isDebugStatsShown());
                Assert.NotNull(Game2.GetBootManager().GetComponent<DebugStats>());
                EditorSession.Click(window, "DebugStatsCheckbox");
                // One frame passes before the check, because Unity destroys components at the end
                // of a frame.
                BootedGame.Frames(1);
                Assert.Null(Game2.GetBootManager().GetComponent<DebugStats>());

                // Spots and the comics setting are toggled twice, so each ends as it was found.
                bool spots = SpotManager.isSpotsVisible();
                EditorSession.Click(window, "ShowSpotsCheckbox");
                Assert.Equal(!spots, SpotManager.isSpotsVisible());
                EditorSession.Click(window, "ShowSpotsCheckbox");

                // DebugConfig's default of true is used both before and after the click, so an
                // absent key reads the same on both sides.
                bool comics = DebugConfig.getBool("ShowComicsAndDialogs", true);
                EditorSession.Click(window, "ShowComicsAndDialogsCheckbox");
                Assert.Equal(!comics, DebugConfig.getBool("ShowComicsAndDialogs", true));
                EditorSession.Click(window, "ShowComicsAndDialogsCheckbox");

                // the key again closes it; the Back button too
                BootedGame.Key(KeyCode.F4);
                // Two frames let the window finish closing; F4 then opens it again so the Back
                // button can be tried.
                BootedGame.Frames(2);
                Assert.Null(BootedGame.Find<DebugWindow>());
                BootedGame.Key(KeyCode.F4);
                EditorSession.Click(BootedGame.Find<DebugWindow>(), "BackButton");
                BootedGame.Frames(2);
                Assert.Null(BootedGame.Find<DebugWindow>());
                UnityEngine.Application.targetFrameRate = rate;
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void ARightClickOutsideTheEditorOpensTheDebugMenuThatClosesOnAClickElsewhere()
        {
            using (new EditorSession())
            {
                // A point outside the editor's panels, in world units.
                Vector3 point = new Vector3(-6f, -4.5f, 0f);
                rightClick(point);
                DebugContextMenu menu = BootedGame.Find<DebugContextMenu>();
                Assert.True(menu != null && menu.isActiveDeeply());
                // The menu opens at the click: its x matches the point to two decimals.
                Assert.Equal(point.x, menu.transform.position.x, 2);
                List<string> items = new List<string>();
                foreach (TMPro.TMP_Text text in menu.GetComponentsInChildren<TMPro.TMP_Text>())
                {
                    items.Add(text.text);
                }
                // The texts in child order; a new, removed or renamed entry changes this list.
                Assert.Equal(new[] { "Max Fps", "30 Fps", "60 Fps", "Show spots", "Debug stats", "Show tutorials", "Show Comics And Dialogs", "Enable Logs", "Moving Indicators" }, items);

                int rate = UnityEngine.Application.targetFrameRate;
                // The second checkbox, which pairs with "30 Fps" when each entry has one checkbox
                // in list order.
                ni.ui.controls.CheckboxControl fps30 = menu.GetComponentsInChildren<ni.ui.controls.CheckboxControl>()[1];
                EditorSession.Click(fps30.getCollider().bounds.center);
                Assert.Equal(30, UnityEngine.Application.targetFrameRate);
                // Choosing an entry leaves the menu open.
                Assert.True(menu.isActiveDeeply());

                // A click on the other side of the screen closes it, two frames later.
                EditorSession.Click(new Vector3(6f, -4.5f, 0f));
                BootedGame.Frames(2);
                Assert.False(menu.isActiveDeeply());
                UnityEngine.Application.targetFrameRate = rate;
                Assert.Empty(BootedGame.TakeErrors());
            }
        }

        [Fact]
        public void TheOverlayKeysSwitchTheFpsCounterAndShowTheLogsFolderOnlyInDebugMode()
        {
            using (new EditorSession())
            {
                Camera camera = Game2.GameCamera();
                // F8 adds the FpsStats component to the game camera and a second press removes it.
                Assert.Null(camera.GetComponent<FpsStats>());
                BootedGame.Key(KeyCode.F8);
                Assert.NotNull(camera.GetComponent<FpsStats>());
                BootedGame.Key(KeyCode.F8);
                Assert.Null(camera.GetComponent<FpsStats>());
                // F9: the camera's colour filter (on from the boot) off, then on again
                Assert.NotNull(camera.GetComponent<HsbaEffect>());
                BootedGame.Key(KeyCode.F9);
                Assert.Null(camera.GetComponent<HsbaEffect>());
                BootedGame.Key(KeyCode.F9);
                Assert.True(camera.GetComponent<HsbaEffect>().enabled);


                string logs = Path.Combine(Game2.DataPath(), "logs");
                // Any logs folder left from before is deleted, so its absence after the first F10
                // shows that F10 did nothing.
                if (Directory.Exists(logs))
                {
                    Directory.Delete(logs, true);
                }
                BootedGame.Key(KeyCode.F10);
                // Outside debug mode, F10 creates no logs folder.
                Assert.False(Directory.Exists(logs));
                setSysConfig("DebugMode", true);
                // DebugMode is set back in finally, so a failed check does not leave debug mode on
                // for later tests.
                try
                {
                    BootedGame.Key(KeyCode.F10);
                    Assert.True(Directory.Exists(logs));
                }
                finally
                {
                    setSysConfig("DebugMode", false);
                }
                Assert.Empty(BootedGame.TakeErrors());
            }
        }
    }
}
