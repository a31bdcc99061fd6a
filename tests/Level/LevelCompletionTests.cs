using Application;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using ni.utils.str;
using taltedex;
using taltedex.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Level
{
    // Completing a level: the "levelCompleted" trigger → TaltedexBootManager saves the result of the gameplay mode
    // (stars by time, best time, times played, passed) and shows the win popup (Data/Windows/levelWin); its Next goes
    // back to the map, which then opens the next level; its Restart replays the level, keeping the best result.
    public class LevelCompletionTests
    {
        /// <summary>
        /// Five clicks on bush 2, one berry each, reach the task's 5. The 60 frames let the
        /// levelCompleted trigger save the result and open the win popup before anything is
        /// checked.
        /// </summary>
        private static void gatherFiveBerries()
        {
            for (int i = 0; i < 5; i++)
            {
                LevelSession.ClickBush(2);
            }
            BootedGame.Frames(60);
        }

        [Fact]
        public void GatheringTheBerriesWinsSavesTheStarsAndTheMapThenOpensLevelTwo()
        {
            TaltedexLevel level = LevelSession.StartLevelOne();
            // Drains the start-up errors, so the final check covers only the win and the map.
            BootedGame.TakeErrors();
            gatherFiveBerries();

            Assert.True(level.isCompleted());
            string mode = LevelSession.Mode;
            // the time of the win (the level time when the task was done)
            int time = Game2.MainLogic.getVariableValueAsInt(SystemStrings.str_lastLevelTime);
            // The win time, in milliseconds, is at least 1 and never beyond the level time so far.
            Assert.InRange(time, 1, (int)Game2.GetLevelTime());
            Assert.Equal(3, Game2.Persistence.getInt(mode + "_STARS_LEVEL_1"));
            Assert.True(Game2.Persistence.getBool(mode + "_COMPLETED_LEVEL_1", false));
            Assert.Equal(time, Game2.Persistence.getInt(mode + "_BEST_TIME_LEVEL_1"));
            Assert.Equal(1, Game2.Persistence.getInt(mode + "_PLAY_TIMES_LEVEL_1"));
            LevelWinPopup win = BootedGame.Find<LevelWinPopup>();
            Assert.True(win.isActiveDeeply());
            // Star2 shows for this 3-star win; the replay test expects it hidden for a 2-star one.
            Assert.True(win.getChildByName("Star2").isActive());
            Assert.Equal(StringUtils.millisecondsToMMSSTimeString(time), LevelSession.Text(win, "YourTimeValue"));
            // a completed level has no pause menu
            Assert.False(Game2.GetBootManager().openPauseMenu());

            BootedGame.Click("NextButton");
            BootedGame.Frames(120);
            TaltedexMapWindow map = BootedGame.Find<TaltedexMapWindow>();
            Assert.NotNull(map);
            NIButtonMesh level2 = map.getChildByName<NIButtonMesh>("PlayLevelButton2");
            Assert.True(level2.isEnabled());
            // Level 2's button now carries mapico2, the current level's icon.
            Assert.Equal("mapico2", level2.getResName().String);
            NIButtonMesh level1 = map.getChildByName<NIButtonMesh>("PlayLevelButton1");
            Assert.True(level1.isEnabled());
            // The map's star icon shows the saved star count as its frame.
            Assert.Equal(3, level1.getChildByName<MeshAnimatorObject>("starsIcon").getFrame());
            Assert.Equal("Levels passed: 1 of 4", LevelSession.Text(map, "InfoText"));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void RestartAfterAWinReplaysTheLevelAndASlowerWinKeepsTheBestResult()
        {
            LevelSession.StartLevelOne();
            gatherFiveBerries();
            string mode = LevelSession.Mode;
            // Read after the first win, to compare with what the slower replay leaves saved.
            int bestTime = Game2.Persistence.getInt(mode + "_BEST_TIME_LEVEL_1");
            BootedGame.TakeErrors();

            BootedGame.Click("RestartButton");
            BootedGame.Frames(200);
            TaltedexLevel replayed = LevelObject.getLevelObject() as TaltedexLevel;
            Assert.False(replayed.isCompleted());
            Assert.Null(BootedGame.Find<LevelWinPopup>());
            // Restart leaves the replayed level on its start window and paused; Start clicks
            // through it so the level time runs again.
            LevelSession.Start();

            // 150 s: past the 3-star time (60 s + the newbie bonus of 60 s), within the 2-star one (1.5 x)
            PlayerHost.Frame(75f);
            PlayerHost.Frame(75f);
            gatherFiveBerries();
            Assert.True(replayed.isCompleted());
            LevelWinPopup win = BootedGame.Find<LevelWinPopup>();
            Assert.True(win.getChildByName("Star1").isActive());
            Assert.False(win.getChildByName("Star2").isActive());
            // A slower win does not lower the saved stars or the best time.
            Assert.Equal(3, Game2.Persistence.getInt(mode + "_STARS_LEVEL_1"));
            Assert.Equal(bestTime, Game2.Persistence.getInt(mode + "_BEST_TIME_LEVEL_1"));
            Assert.Equal(StringUtils.millisecondsToMMSSTimeString(bestTime), LevelSession.Text(win, "BestTimeValue"));
            // Counts both plays, the first win and this replay.
            Assert.Equal(2, Game2.Persistence.getInt(mode + "_PLAY_TIMES_LEVEL_1"));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
