using Application;
using ni.game.based;
using ni.game.logic;
using taltedex.logic;
using ni.game.based.ui;
using taltedex;
using taltedex.ui;
using Tests.Game;
using Tests.Level;
using Tests.Play;
using Xunit;

namespace Tests.Extra
{
    // The Olympic village (the map's OlympicVillageButton → GOTO_OLYMPIC_VILLAGE → Data/Levels/olympicVillage, which
    // the boot manager registers as an OlympicVillageLevel): the button opens once the levels before the last are
    // passed; the village loads with its UI (Data/Windows/olympicVillageUI), whose Map button leaves it.
    public class OlympicVillageTests
    {
        [Fact]
        public void TheMapsVillageOpensAfterTheLevelsAndShowsItsUI()
        {
            try
            {
                LevelSession.ResetProgress();
                // 4 faith is one more than the first upgrade's 3.
                ExtraSession.ResetVillage(4);
                // With the progress reset, the button is disabled.
                Assert.False(LevelSession.OpenMap().getChildByName<NIButtonMesh>("OlympicVillageButton").isEnabled());

                ExtraSession.PassLevelsBeforeTheLast();
                Assert.True(LevelSession.OpenMap().getChildByName<NIButtonMesh>("OlympicVillageButton").isEnabled());
                BootedGame.TakeErrors();
                ExtraSession.OpenVillage();
                OlympicVillageUIWindow ui = BootedGame.Find<OlympicVillageUIWindow>();
                Assert.True(ui.isActiveDeeply());
                // With no upgrade made the text reads 0% and the progress bar stays hidden.
                Assert.Equal("Upgrades made: 0%", ExtraSession.Text(ui, "OpenItemsCountText"));
                Assert.False(ui.getChildByName("olympusprogressbar").isActive());
                Assert.Equal("4", ExtraSession.Text(ui, "FaithInGodsCount"));
                // the building bound to the descriptor of its saved level
                Assert.Single(Game2.Descriptors.getEntitiesWithRole(ni.utils.str.Str.create("questbuilding1_0")));

                BootedGame.Click("MapButton");
                BootedGame.Frames(120);
                Assert.NotNull(BootedGame.Find<TaltedexMapWindow>());
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                ExtraSession.ResetVillage(0);
                LevelSession.ResetProgress();
            }
        }
        // An upgrade under way when the player leaves the village (its remaining time saved as the worker was sent)
        // goes on when he comes back, without its faith charged again.
        [Fact]
        public void AnUpgradeLeftUnfinishedResumesInTheVillageWithoutChargingAgain()
        {
            try
            {
                ExtraSession.PassLevelsBeforeTheLast();
                ExtraSession.ResetVillage(4);
                ExtraSession.OpenVillage();
                BootedGame.TakeErrors();
                // The faith is charged at once: 4 − 3 leaves 1.
                ExtraSession.Upgrade();
                Assert.Equal(1, TaltedexLogicHelper.getFaithInGodsAmount());
                BootedGame.Click("MapButton");
                BootedGame.Frames(120);
                // The level is still 0 on leaving, while the remaining time is saved above 0; the
                // -1 default makes a missing key fail this.
                Assert.Equal(0, TaltedexBootManager.getShopBuildingLevel(ExtraSession.Building));
                Assert.True(Game2.Persistence.GetFloat(LevelSession.Mode + "questbuilding1_REMAINING_TIME", -1f) > 0f);

                ExtraSession.OpenVillage();
                // The test waits up to 10 s for the saved time to run out in the village.
                Assert.True(PlaySession.WaitUntil(() => TaltedexBootManager.getShopBuildingLevel(ExtraSession.Building) == 1, 10f));
                // Still 1: the resumed upgrade charged nothing.
                Assert.Equal(1, TaltedexLogicHelper.getFaithInGodsAmount());
                // Once done, the time is negative or removed; the -1 default counts a removed key
                // as done.
                Assert.True(Game2.Persistence.GetFloat(LevelSession.Mode + "questbuilding1_REMAINING_TIME", -1f) < 0f);
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                // The finished upgrade applied its modifiers, so the coefficients go back for
                // later tests.
                GameplayCoefficientsManager.reset();
                ExtraSession.ResetVillage(0);
                LevelSession.ResetProgress();
            }
        }

        // The upgrade that makes all of them (17 in the standard edition, saved levels of all the village's buildings)
        // completes the village: the info text says so, the fireworks go off and the completion is saved, once.
        [Fact]
        public void TheLastUpgradeCompletesTheVillage()
        {
            // It stays null until set, so the finally clears the key only if it was written.
            string otherBuilding = null;
            try
            {
                ExtraSession.PassLevelsBeforeTheLast();
                // 3 faith is exactly the upgrade's cost.
                ExtraSession.ResetVillage(3);
                otherBuilding = LevelSession.Mode + "questbuilding2_LEVEL";
                // Sixteen levels of questbuilding2 plus questbuilding1's coming one make all 17:
                // 16/17 = 94.1% shows as 94%, and 17/17 as 100%.
                Game2.Persistence.SetValue(otherBuilding, 16);
                ExtraSession.OpenVillage();
                OlympicVillageUIWindow ui = BootedGame.Find<OlympicVillageUIWindow>();
                Assert.Equal("Upgrades made: 94%", ExtraSession.Text(ui, "OpenItemsCountText"));
                BootedGame.TakeErrors();

                ExtraSession.Upgrade();
                Assert.True(PlaySession.WaitUntil(() => TaltedexBootManager.getShopBuildingLevel(ExtraSession.Building) == 1, 10f));
                // Two frames pass so the UI's texts follow the new level.
                BootedGame.Frames(2);
                Assert.Equal("Upgrades made: 100%", ExtraSession.Text(ui, "OpenItemsCountText"));
                Assert.Equal("All the buildings are restored!", ExtraSession.Text(ui, "InfoText"));
                Assert.True(Game2.Persistence.getBool(LevelSession.Mode + "_OLYMP_COMPLETED"));
                // The fireworks are found as a PrefabObject.
                Assert.NotNull(BootedGame.Find<PrefabObject>());
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                if (otherBuilding != null)
                {
                    Game2.Persistence.SetValue(otherBuilding, null);
                }
                GameplayCoefficientsManager.reset();
                ExtraSession.ResetVillage(0);
                LevelSession.ResetProgress();
            }
        }
    }
}
