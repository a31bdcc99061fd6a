/*
 * Both tests use LevelSession to bring the booted game to a playing level 1. They then work the
 * pause window with clicks on named buttons and fixed frame waits, and check the level time, the
 * berries, which windows exist and which buttons are enabled. The game is shared between tests, so
 * each test starts with StartLevelOne, which resets progress and reloads level 1, and empties the
 * errors with TakeErrors so that its final empty check covers only its own steps.
 */
using Application;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using taltedex;
using taltedex.ui;
using Tests.Game;
using Xunit;

namespace Tests.Level
{
    // The pause menu (the HUD's PauseButton → openPauseMenu → Data/Windows/pause as TaltedexPauseWindow): it stops the
    // game's time and takes the clicks; Continue gives both back; Restart replays the level, Map leaves it, both after
    // a confirmation; Options and Map (answered No) can be used again.
    public class PauseTests
    {
        [Fact]
        public void PauseStopsTheGameTimeAndContinueRestartsIt()
        {
            LevelSession.StartLevelOne();
            BootedGame.TakeErrors();
            // Taken before the pause so the same HUD button can be checked while the window is up
            // and again after Continue.
            NIButtonMesh pauseButton = TaltedexBootManager.myLevelMainUIWindow.getChildByName<NIButtonMesh>("PauseButton");
            BootedGame.Click("PauseButton");
            BootedGame.Frames(60);
            TaltedexPauseWindow pause = BootedGame.Find<TaltedexPauseWindow>();
            Assert.True(pause.isActiveDeeply());
            Assert.True(GameTime.PausedByPauseWindow());
            Assert.False(pauseButton.isEnabled());
            // While the menu is up, the pause window holds the time, not the level logic, and
            // LevelManager.InLevel reads false.
            Assert.False(LevelManager.InLevel);

            // the time stands, and the bushes beside the modal window take no click
            float stopped = Game2.GetLevelTime();
            // Bush 2 is the rightmost, since Bushes sorts by x.
            LevelSession.ClickBush(2);
            BootedGame.Frames(60);
            Assert.Equal(stopped, Game2.GetLevelTime());
            // Progress was reset, so any berry here would mean the click went through the modal
            // window.
            Assert.Equal(0, LevelSession.Berries());

            BootedGame.Click("ContinueButton");
            BootedGame.Frames(30);
            Assert.False(pause.isActiveDeeply());
            Assert.False(GameTime.IsPaused());
            Assert.True(pauseButton.isEnabled());
            float resumed = Game2.GetLevelTime();
            BootedGame.Frames(60);
            // The same 900 to 1100 window that the level-start test expects from 60 running
            // frames.
            Assert.InRange(Game2.GetLevelTime() - resumed, 900f, 1100f);
            LevelSession.ClickBush(0);
            // ClickBush waits its own two frames, and one click on a bush gives one berry.
            Assert.Equal(1, LevelSession.Berries());
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void PauseRestartReplaysTheLevelAndMapLeavesIt()
        {
            TaltedexLevel first = LevelSession.StartLevelOne();
            // One berry before the replay, so the replay's zero shows that the count starts over.
            LevelSession.ClickBush(0);
            BootedGame.TakeErrors();

            BootedGame.Click("PauseButton");
            BootedGame.Frames(60);
            // Options (twice) and Map answered No leave their buttons usable
            for (int use = 0; use < 2; use++)
            {
                BootedGame.Click("OptionsButton");
                BootedGame.Frames(60);
                Assert.NotNull(BootedGame.Find<OptionsWindow>());
                BootedGame.Click("BackButton");
                BootedGame.Frames(60);
                Assert.Null(BootedGame.Find<OptionsWindow>());
            }
            BootedGame.Click("MapButton");
            BootedGame.Frames(60);
            // The confirmation's No: the pause window must stay and its buttons must work again.
            BootedGame.Click("Cancel_button");
            BootedGame.Frames(60);
            TaltedexPauseWindow pause = BootedGame.Find<TaltedexPauseWindow>();
            Assert.True(pause.getChildByName<NIButtonMesh>("MapButton").isEnabled());
            Assert.True(pause.getChildByName<NIButtonMesh>("OptionsButton").isEnabled());
            BootedGame.Click("ReplayButton");
            BootedGame.Frames(60);
            // The confirmation's Yes; 200 frames is the wait PlayFromMap uses for a level load.
            BootedGame.Click("Action_button");
            BootedGame.Frames(200);
            TaltedexLevel replayed = LevelObject.getLevelObject() as TaltedexLevel;
            // A fresh level object, not the old one resumed.
            Assert.NotSame(first, replayed);
            Assert.Equal(1, replayed.getLevelNum());
            Assert.Equal(0, LevelSession.Berries());
            Assert.True(BootedGame.Find<LevelStartWindow>().isActiveDeeply());
            Assert.Null(BootedGame.Find<TaltedexPauseWindow>());

            // The replayed level waits on its start window again, so it is started before the
            // pause button is used.
            LevelSession.Start();
            BootedGame.Click("PauseButton");
            BootedGame.Frames(60);
            BootedGame.Click("MapButton");
            BootedGame.Frames(60);
            BootedGame.Click("Action_button");
            // Map with Yes: the level is unloaded, its HUD hidden and the pause window's hold on
            // time lifted.
            BootedGame.Frames(120);
            Assert.NotNull(BootedGame.Find<TaltedexMapWindow>());
            Assert.Null(LevelObject.getLevelObject() as TaltedexLevel);
            Assert.False(TaltedexBootManager.myLevelMainUIWindow.isActiveDeeply());
            Assert.False(GameTime.PausedByPauseWindow());
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
