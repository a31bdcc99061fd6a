using Application;
using Tests.Game;
using Tests.Level;
using Tests.Play;
using Xunit;

namespace Tests.Actions
{
    // The market (level 4): a trade costs 2 coins and is refused without them ("isEnoughResources"); it spends them
    // ("spendCost"), counts the visit under the name its level string gives ("traderCounter": Config/LevelsStrings
    // "trade" = "Visits+1", the variable "traderVisits") and, when the player has found all 90 hidden objects of the
    // game, counts that too ("checkCollectingAllHidden").
    public class EconomyActionsTests
    {
        [Fact]
        public void TheMarketTradesWhileTheCoinsLastCountingTheVisitsAndAllTheHiddenObjectsFound()
        {
            ActionsSession.StartLevelFour();
            // The persisted total of hidden objects found, for this mode.
            string eggs = LevelSession.Mode + "_TOTAL_EGGS_COUNT_";
            Assert.Equal(5, PlaySession.Var("coins"));
            PlaySession.Click("market");
            PlaySession.Seconds(0.3f);
            // One trade costs 2 coins: 5 to 3.
            Assert.Equal(3, PlaySession.Var("coins"));
            Assert.Equal(1, PlaySession.Var("traderVisits"));
            // Not all 90 found yet, so nothing is counted.
            Assert.Equal(0, PlaySession.Var("collectAllHiddenObjects"));

            try
            {
                // Chosen so that this and getCollectedEggsCount() add up to 90.
                Game2.Persistence.SetValue(eggs, 90 - taltedex.TaltedexBootManager.getCollectedEggsCount());
                PlaySession.Click("market");
                PlaySession.Seconds(0.3f);
                // A second trade: 3 to 1.
                Assert.Equal(1, PlaySession.Var("coins"));
                Assert.Equal(2, PlaySession.Var("traderVisits"));
                Assert.Equal(1, PlaySession.Var("collectAllHiddenObjects"));
            }
            finally
            {
                // Cleared even when an assert fails, so later tests do not start with all objects
                // found.
                Game2.Persistence.SetValue(eggs, null);
            }

            // one coin left: no trade
            PlaySession.Click("market");
            PlaySession.Seconds(0.3f);
            Assert.Equal(1, PlaySession.Var("coins"));
            Assert.Equal(2, PlaySession.Var("traderVisits"));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
