using Application;
using ni.game.based;
using taltedex;
using taltedex.ui;
using Tests.Game;
using Xunit;

namespace Tests.Level
{
    // Playing a level: the map's Play → playLevel → Data/Levels/level001 as TaltedexLevel, its objects, spots and task;
    // the start window; the level stays paused until the first click that is not on a window.
    public class LevelStartTests
    {
        [Fact]
        public void MapPlayLoadsLevelOneWhichStartsOnTheFirstClickOffTheWindows()
        {
            LevelSession.ResetProgress();
            LevelSession.OpenMap();
            // Drains the errors of reaching the map, so the final check covers the level only.
            BootedGame.TakeErrors();
            TaltedexLevel level = LevelSession.PlayFromMap();

            // the level file's objects (the bushes bound to their descriptor), spots linked along the path, the task
            Assert.Equal(1, level.getLevelNum());
            Assert.Equal(3, LevelSession.Bushes().Count);
            // At least 25 spots and node 1 with two or more children, so the spots are linked and
            // not only loaded.
            Assert.True(level.getSpotGraph().getNodesCount() >= 25);
            Assert.True(level.getSpotGraph().getNode(1).getChildren().Count >= 2);
            Assert.Equal(1, level.getTasksCount());
            // Loading the level records it as the last one played, under the mode's prefix.
            Assert.Equal(1, Game2.Persistence.getInt(LevelSession.Mode + "_LAST_PLAYED_LEVEL"));
            LevelStartWindow start = BootedGame.Find<LevelStartWindow>();
            Assert.Equal("Level 1", LevelSession.Text(start, "Title"));
            Assert.Equal("Gather 5 berries", LevelSession.Text(start, "TaskText0"));
            Assert.True(GameTime.PausedByLevelLogic());

            // Start is a click on a window: the level still waits, the "click to continue" text shows
            BootedGame.Click("StartButton");
            BootedGame.Frames(30);
            Assert.False(start.isActiveDeeply());
            // Start is a click on a window, so it does not unpause the level; the prompt to click
            // stays.
            Assert.True(BootedGame.FindByName("ClickToStartText") != null);
            Assert.True(GameTime.PausedByLevelLogic());
            float paused = Game2.GetLevelTime();
            BootedGame.Frames(30);
            // The level time stays exactly the same over 30 frames while the level logic holds it.
            Assert.Equal(paused, Game2.GetLevelTime());

            // the first click on the ground: the game plays and its time runs
            BootedGame.MoveTo(LevelSession.Ground);
            BootedGame.Click(LevelSession.Ground);
            BootedGame.Frames(30);
            Assert.False(GameTime.IsPaused());
            Assert.True(level.isReadyToStart());
            Assert.Null(BootedGame.FindByName("ClickToStartText"));
            float running = Game2.GetLevelTime();
            BootedGame.Frames(60);
            // 60 frames must add 900–1100 ms of level time: the time runs at the frames' pace,
            // neither stalled nor skipping.
            Assert.InRange(Game2.GetLevelTime() - running, 900f, 1100f);
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
