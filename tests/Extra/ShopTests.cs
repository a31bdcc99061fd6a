using Application;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using taltedex;
using taltedex.logic;
using taltedex.ui;
using Tests.Game;
using Tests.Level;
using Tests.Play;
using Xunit;

namespace Tests.Extra
{
    // The shop (Config/shopRegistry, ShopManager) behind the Olympic village's upgrades: the data model gives each
    // upgrade its shop item's faith cost and time; the worker builds it; the finished upgrade's item applies its
    // modifiers to the gameplay coefficients, kept in the mode's profile. An upgrade beyond the faith saved is refused.
    public class ShopTests
    {
        /// <summary>
        /// The character whose coefficients the shop items change.
        /// </summary>
        private static readonly Str Worker = Str.create("worker");

        [Fact]
        public void AnUpgradeBoughtWithFaithAppliesItsShopItemsModifiersToTheGameplayCoefficients()
        {
            BootedGame.Ensure();
            // The coefficients are saved per mode under this key.
            string coefficientsKey = LevelSession.Mode + "GameplayCoefficients";
            try
            {
                // Coefficients left by an earlier test would change what this one reads.
                GameplayCoefficientsManager.reset();
                ExtraSession.PassLevelsBeforeTheLast();
                ExtraSession.ResetVillage(4);
                ExtraSession.OpenVillage();
                OlympicVillageUIWindow ui = BootedGame.Find<OlympicVillageUIWindow>();
                BootedGame.TakeErrors();

                // the building's menu: its upgrade (shop item questbuilding1_1: 3 faith, 2 s, worker speed 1.25)
                ExtraSession.Upgrade();
                Assert.True(PlaySession.WaitUntil(() => TaltedexBootManager.getShopBuildingLevel(ExtraSession.Building) == 1, 10f));
                // The purchase leaves 4 − 3 = 1 faith.
                Assert.Equal(1, TaltedexLogicHelper.getFaithInGodsAmount());
                Assert.Equal(1.25f, GameplayCoefficientsManager.getCharacterSpeedCoefficient(Worker));
                // The item changes the speed only; the work time stays at 1.
                Assert.Equal(1f, GameplayCoefficientsManager.getCharacterWorkTimeCoefficient(Worker));
                // 1 upgrade of 17 is 5.88%, shown as 5%.
                Assert.Equal("Upgrades made: 5%", ExtraSession.Text(ui, "OpenItemsCountText"));
                Assert.True(ui.getChildByName("olympusprogressbar").isActive());
                // the coefficients are the mode's: saved in the profile, they come back when the mode is set again
                GameplayCoefficientsManager.reset();
                GameplayCoefficientsManager.unserialize(Game2.Persistence.getObject(coefficientsKey));
                Assert.Equal(1.25f, GameplayCoefficientsManager.getCharacterSpeedCoefficient(Worker));
                PlaySession.Seconds(2f);
                Assert.Single(Game2.Descriptors.getEntitiesWithRole(Str.create("questbuilding1_1")));

                // the next upgrade costs 5 faith: with 1 it is refused, nothing changes
                ExtraSession.Upgrade();
                // 5 s is more than the first upgrade's 2 s, yet the level stays 1 and the faith
                // stays at 1.
                PlaySession.Seconds(5f);
                Assert.Equal(1, TaltedexBootManager.getShopBuildingLevel(ExtraSession.Building));
                Assert.Equal(1, TaltedexLogicHelper.getFaithInGodsAmount());
                // The refused upgrade's modifiers are not applied.
                Assert.Equal(1f, GameplayCoefficientsManager.getCharacterWorkTimeCoefficient(Worker));
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                // The saved coefficients are removed, so later tests start without them.
                Game2.Persistence.SetValue(coefficientsKey, null);
                GameplayCoefficientsManager.reset();
                ExtraSession.ResetVillage(0);
                LevelSession.ResetProgress();
            }
        }
    }
}
