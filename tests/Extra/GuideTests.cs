using taltedex.ui;
using taltedex.ui.extra;
using Tests.Game;
using Tests.Level;
using Xunit;

namespace Tests.Extra
{
    // The level's guide from the pause menu (TaltedexPauseWindow's GuideButton → Data/Windows/SingleGuideWindow, filled
    // by ExtraBoxWindow.showGuideForLevel): the guide of the level being played over the pause menu; Back closes it and
    // the pause menu is there again.
    public class GuideTests
    {
        [Fact]
        public void ThePauseMenusGuideShowsTheGuideOfTheLevelPlayed()
        {
            LevelSession.StartLevelOne();
            // Earlier errors are dropped, so the final assertion covers only the pause and guide
            // path.
            BootedGame.TakeErrors();
            BootedGame.Click("PauseButton");
            BootedGame.Frames(60);
            BootedGame.Click("GuideButton");
            BootedGame.Frames(60);
            SingleGuideWindow guide = BootedGame.Find<SingleGuideWindow>();
            Assert.True(guide.isActiveDeeply());
            Assert.Equal("Guide: level 1", ExtraSession.Text(guide, "subTitle"));
            // The first item of the guide's grid holds the played level's guide.
            Assert.Equal("Click the berry bushes to gather five berries.", ExtraSession.Text(ExtraSession.Items(guide)[0], "guide_txt"));

            BootedGame.Click("BackButton");
            BootedGame.Frames(30);
            Assert.Null(BootedGame.Find<SingleGuideWindow>());
            Assert.True(BootedGame.Find<TaltedexPauseWindow>().isActiveDeeply());
            // The pause menu is closed again, so the level is not left paused at the end.
            BootedGame.Click("ContinueButton");
            BootedGame.Frames(30);
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
