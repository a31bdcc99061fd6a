using System;
using Application;
using ni.game.based;
using ni.game.logic;
using ni.game.tutorial;
using ni.ui;
using taltedex;
using taltedex.ui;
using Tests.Game;
using Tests.Level;
using Tests.Play;
using UnityEngine;

namespace Tests.Story
{
    // The way a player comes to the story level (level 3, "The rainy valley": three berry bushes, a pond with a frog,
    // rain) in the booted game: levels 1 and 2 passed, the map's PlayLevelButton3, the briefing (its comics, then its
    // dialog), the level's start dialog, the start window, the first click on the ground; then the tutorial script
    // (Config/scenarios "3"): Hermes' face box, the tutorial box over a bush, a speech box, each until a click.
    internal static class StorySession
    {
        // A timed gameplay mode, levels 1 and 2 passed, level 3 never played and the tips shown: the map opens level 3.
        public static void Prepare()
        {
            // The tips are on, so the tutorial runs.
            Prepare(true);
        }

        public static void Prepare(bool tips)
        {
            // Progress is reset first, so what earlier tests played does not change which level
            // the map opens.
            LevelSession.ResetProgress();
            string mode = LevelSession.Mode;
            // Every progress key carries the gameplay mode as its prefix.
            Game2.Persistence.SetValue(mode + "_COMPLETED_LEVEL_1", true);
            Game2.Persistence.SetValue(mode + "_COMPLETED_LEVEL_2", true);
            Game2.Persistence.SetValue(mode + "_LAST_PLAYED_LEVEL", 2);
            Game2.Persistence.SetValue(mode + "_WAS_LAST_PLAYED_LEVEL_COMPLETED", true);
            // This flag decides whether level 3's tutorial runs.
            Game2.Persistence.SetBool("CURRENT_HINT_CHECKBOX_STATE", tips);
        }

        // the map's level 3 (as prepared): the briefing window and its comics
        public static ComicsWindow OpenBriefing()
        {
            Prepare();
            return OpenPreparedBriefing();
        }

        public static ComicsWindow OpenPreparedBriefing()
        {
            LevelSession.OpenMap();
            BootedGame.Click("PlayLevelButton3");
            // Failing here with a message keeps a missing window from showing up later as a null.
            if (!PlaySession.WaitUntil(() => BootedGame.Find<ComicsWindow>() != null, 3))
            {
                throw new InvalidOperationException("the map's level 3 showed no comics");
            }
            // Two frames before the comics takes clicks.
            BootedGame.Frames(2);
            return BootedGame.Find<ComicsWindow>();
        }

        // the comics' two pictures (Next, Next), then the dialog's two lines (a click each): level 3 loads
        public static TaltedexLevel PlayBriefing()
        {
            OpenBriefing();
            return PlayOpenBriefing();
        }

        public static TaltedexLevel PlayOpenBriefing()
        {
            BootedGame.Click("NextComicsButton");
            BootedGame.Frames(2);
            BootedGame.Click("NextComicsButton");
            BootedGame.Frames(2);
            ClickThroughDialog(2);
            return WaitForLevel();
        }

        // a click on the open dialog window, the given number of times
        public static void ClickThroughDialog(int lines)
        {
            for (int i = 0; i < lines; i++)
            {
                // The next dialog may open some frames later, so each click first waits for the
                // window.
                if (!PlaySession.WaitUntil(() => BootedGame.Find<TaltedexDialogWindow>() != null, 3))
                {
                    throw new InvalidOperationException("no dialog window");
                }
                // (a click while the text box slides to the speaker is not taken)
                BootedGame.Frames(30);
                // The point all dialog clicks use.
                BootedGame.Click(new Vector3(0f, 1.5f, 0f));
                BootedGame.Frames(2);
            }
        }

        public static TaltedexLevel WaitForLevel()
        {
            // Both type and number are checked: only level 3 counts as loaded.
            if (!PlaySession.WaitUntil(() => LevelObject.getLevelObject() is TaltedexLevel && LevelObject.getLevelObject().getLevelNum() == 3, 5))
            {
                throw new InvalidOperationException("level 3 did not load");
            }
            return (TaltedexLevel)LevelObject.getLevelObject();
        }

        // the level's start dialog (one line), the start window's Start, the first click on the ground: the level plays
        public static TaltedexLevel StartLevel()
        {
            PlayBriefing();
            return StartLoadedLevel();
        }

        public static TaltedexLevel StartLoadedLevel()
        {
            TaltedexLevel level = WaitForLevel();
            // The level's start dialog has one line.
            ClickThroughDialog(1);
            if (!PlaySession.WaitUntil(() => BootedGame.Find<LevelStartWindow>() != null && BootedGame.Find<LevelStartWindow>().isActiveDeeply(), 3))
            {
                throw new InvalidOperationException("level 3 showed no start window");
            }
            LevelSession.Start();
            return level;
        }

        // the tutorial's three boxes, a click each, and the speech box's time: the level plays on
        public static TaltedexLevel PlayTutorial()
        {
            TaltedexLevel level = StartLevel();
            if (!PlaySession.WaitUntil(() => BootedGame.Find<FaceTutorialBox>() != null, 3))
            {
                throw new InvalidOperationException("the tutorial showed no face box");
            }
            // One click each for the face box and the tutorial box.
            for (int i = 0; i < 2; i++)
            {
                BootedGame.Click(LevelSession.Ground);
                BootedGame.Frames(5);
            }
            BootedGame.Click(LevelSession.Ground);
            // The speech box needs no click; the fog closes when endTutorial runs after its time.
            if (!PlaySession.WaitUntil(() => !TutorialManager.isFogScreenOpened(), 3))
            {
                throw new InvalidOperationException("the tutorial did not end");
            }
            BootedGame.Frames(2);
            return level;
        }

        // the win popup stays over the next level when a test leaves a won level without its buttons
        private static void hideWinPopup()
        {
            LevelWinPopup popup = BootedGame.Find<LevelWinPopup>();
            // Nothing is done when no popup is found or it is already hidden.
            if (popup != null && popup.isActive())
            {
                popup.hideNow();
            }
        }

        // what a failed test may have left of the tutorial (its fog) goes, and the tips are on again
        public static void Leave()
        {
            TutorialManager.closeFogScreen();
            hideWinPopup();
            // Set back to on, as Prepare(false) may have turned the tips off.
            Game2.Persistence.SetBool("CURRENT_HINT_CHECKBOX_STATE", true);
            LogicHelper.setTutorialsPermissions();
            // (the menu as GOTO_MENU loads it; a win popup may still be over the level)
            PlayerHost.SetMouseButton(0, false);
            Game2.Levels.loadLevelOrWindow(Configuration.GetStartLevel(), 0);
            // Sixty frames for the menu to load.
            BootedGame.Frames(60);
        }
    }
}
