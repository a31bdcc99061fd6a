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
    // The level HUD (TaltedexBootManager.myLevelMainUIWindow, Data/Windows/levelMainUI and its panel files): the level
    // number, the time bar running down with the level time (shrinking to its left edge), the resource counters and the task list that follow the
    // player's gathering, the task struck out when done.
    public class HudTests
    {
        /// <summary>
        /// The bar's left edge in world x: the current frame's bounding-box minimum taken through
        /// the animator's transform, so it moves if the bar shrinks from the wrong side.
        /// </summary>
        private static float leftEdge(NIProgressbarMesh bar)
        {
            return bar.myMeshAnimator.transform.TransformPoint(bar.myMeshAnimator.calculateFrameAABB(false).min).x;
        }

        [Fact]
        public void HudShowsTheLevelTimeTheBerriesAndTheTaskAsThePlayerGathers()
        {
            TaltedexLevel level = LevelSession.StartLevelOne();
            // Drains the errors of the start-up, so the final Assert.Empty counts only what this
            // test does.
            BootedGame.TakeErrors();
            LevelMainUIWindow hud = TaltedexBootManager.myLevelMainUIWindow;
            Assert.True(hud.isActiveDeeply());
            Assert.Contains("1", LevelSession.Text(hud, "LevelNumberText"));
            Assert.Equal("0", LevelSession.Text(hud, "berries"));
            Assert.Equal("Gather 5 berries", LevelSession.Text(hud, "TaskText"));

            // the time bar: the level's maximum time (3-star time of the mode x the ratios) and what is left of it
            NIProgressbarMesh time = hud.getChildByName<NIProgressbarMesh>("TimeProgressBar");
            Assert.Equal(level.getLevelMaxTime() * 1.1538461f, time.getMaxValue(), 1);
            BootedGame.Frames(130);
            float left = time.getNormalizedValue() * time.getMaxValue();
            Assert.InRange(left, (time.getMaxValue() - Game2.GetLevelTime()) * 0.992f - 20f,
                (time.getMaxValue() - Game2.GetLevelTime() + 1000f) * 0.992f);
            Assert.True(left < time.getMaxValue() * 0.992f);
            // shrinking, it keeps its left edge
            float edge = leftEdge(time);
            // Two shrinks in a row, to a half and then a quarter; the edge must match the one read
            // before both, to 3 decimals.
            time.setValue(time.getMaxValue() / 2);
            time.setValue(time.getMaxValue() / 4);
            Assert.Equal(edge, leftEdge(time), 3);

            // two berries: the counter, and the task counting down what is left
            LevelSession.ClickBush(0);
            LevelSession.ClickBush(1);
            Assert.Equal(2, LevelSession.Berries());
            Assert.Equal("2", LevelSession.Text(hud, "berries"));
            Assert.Equal("Gather 3 berries", LevelSession.Text(hud, "TaskText"));
            // TaskLine only exists once the task is done, so its absence here and its presence
            // below is the strike-through.
            Assert.Null(BootedGame.FindByName("TaskLine"));

            // the last three: the task done, struck out
            LevelSession.ClickBush(2);
            // Bush 2 is clicked three times; each click must give a berry, or the task of 5 does
            // not complete.
            LevelSession.ClickBush(2);
            LevelSession.ClickBush(2);
            // Frames for the completion and its strike-through to show before the checks.
            BootedGame.Frames(60);
            Assert.True(level.getTask(0).isComplete());
            Assert.NotNull(BootedGame.FindByName("TaskLine"));
            Assert.NotNull(BootedGame.FindByName("TaskArrowApply"));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
