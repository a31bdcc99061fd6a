using Application;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using taltedex.ui;
using Tests.Game;
using Tests.Level;
using Xunit;

namespace Tests.Extra
{
    // The bonus campaign (the main menu's PlayButtonExtra → GOTO_EXTRA_MAP_FROM_LOBBY → Data/Windows/mapExtra in extra
    // mode): locked in the standard edition whatever the progress; in the collector's edition it opens once the last
    // standard level is passed (the menu shows the unlocking once, saved), and the extra map's Play plays the first
    // bonus level (level LevelsNumber + 1).
    public class ExtraMapTests
    {
        [Fact]
        public void TheBonusCampaignOpensInTheCollectorsEditionAfterTheLastLevel()
        {
            BootedGame.Ensure();
            // The menu's once-only flag, kept per mode; it is cleared before and after so the
            // unlocking message shows in this test and in no later one.
            string unlockingShown = LevelSession.Mode + "_EXTRA_UNLOCKING_SHOWN";
            try
            {
                LevelSession.ResetProgress();
                Game2.Persistence.SetValue(unlockingShown, null);
                // Every standard level up to and including the last is passed, which is what the
                // collector's edition needs to open the bonus campaign.
                for (int level = 1; level <= Configuration.GetLevelsNumber(); level++)
                {
                    Game2.Persistence.SetValue(LevelSession.Mode + "_COMPLETED_LEVEL_" + level, true);
                }
                // the standard edition: locked, a click does nothing
                MainMenuWindow menu = BootedGame.BackToMainMenu();
                Assert.False(menu.getChildByName<NIButtonMesh>("PlayButtonExtra").isEnabled());
                Assert.True(menu.getChildByName("PlayButtonExtraLocker").isActive());

                // The edition is on only inside the using: Dispose switches it off even when an
                // assertion throws, and before the finally runs.
                using (ExtraSession.CollectorsEdition())
                {
                    // Errors from the standard-edition part are dropped, so the final Assert.Empty
                    // covers the collector's edition path only.
                    BootedGame.TakeErrors();
                    menu = BootedGame.BackToMainMenu();
                    // the unlocking, once: the message, then (a click) the lock fades away
                    Assert.NotNull(BootedGame.Find<AnyClickWindow>());
                    Assert.True(menu.getChildByName("PlayButtonExtraLocker").isActive());
                    // Any click closes the message window; the point is a world point.
                    BootedGame.Click(new UnityEngine.Vector3(0f, -3.6f, 0f));
                    // 240 frames of 1/60 s make 4 s, which is time for the lock's fade.
                    BootedGame.Frames(240);
                    Assert.Null(BootedGame.Find<AnyClickWindow>());
                    Assert.False(menu.getChildByName("PlayButtonExtraLocker").isActive());
                    Assert.True(menu.getChildByName<NIButtonMesh>("PlayButtonExtra").isEnabled());
                    Assert.True(Game2.Persistence.getBool(unlockingShown));
                    // On the second visit the flag is saved, so no message comes and the button
                    // stays enabled.
                    menu = BootedGame.BackToMainMenu();
                    Assert.Null(BootedGame.Find<AnyClickWindow>());
                    Assert.True(menu.getChildByName<NIButtonMesh>("PlayButtonExtra").isEnabled());

                    BootedGame.Click("PlayButtonExtra");
                    BootedGame.Frames(60);
                    TaltedexMapWindow map = BootedGame.Find<TaltedexMapWindow>();
                    Assert.True(LogicHelper.isExtraMode());
                    Assert.Equal("Data/Windows/mapExtra", Game2.Persistence.getString(SystemStrings.str_lastMapEntered.String).String);
                    Assert.Equal("Levels passed: 0 of " + Configuration.GetExtraLevelsNumber(), LevelSession.Text(map, "InfoText"));

                    // its Play plays the first bonus level, the one its map opens; its Back goes to the collector's edition menu
                    int bonus = Configuration.GetLevelsNumber() + 1;
                    Assert.Equal(bonus, LogicHelper.getLevelToPlay());
                    Assert.True(map.getChildByName<NIButtonMesh>("PlayLevelButton" + bonus).isEnabled());
                    BootedGame.Click("BackButton");
                    BootedGame.Frames(60);
                    Assert.Equal(Configuration.GetStartLevelCollectorsEdition(), Game2.Levels.getPreviousStatePath());
                    Assert.Empty(BootedGame.TakeErrors());
                }
            }
            finally
            {
                // Nothing here depends on the collector's edition, already off, so BackToMainMenu
                // loads the standard start level.
                LogicHelper.setExtraMode(false);
                Game2.Persistence.SetValue(unlockingShown, null);
                LevelSession.ResetProgress();
                BootedGame.BackToMainMenu();
            }
        }
    }
}
