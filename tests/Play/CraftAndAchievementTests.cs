using Application;
using ni.game.achievements;
using ni.game.based.text;
using taltedex.ui;
using Tests.Game;
using Xunit;

namespace Tests.Play
{
    // Crafting: the workshop menu's "checkCraft" action takes its recipe's cost and gives its result when the
    // resources are there, and the craft window (Data/Windows/craftComplete) shows the result's icon and texts with the
    // game paused until OK, the result then in the level's craft panel; without the resources nothing happens.
    // Achievements: each variable's increases are counted for the player (userprofile.*), a refund taken off its
    // resource's counter (userprofile.global.*.incremented.counter); an achievement's trigger on a counter
    // (Config/Achievements) finds it once, and the achievement window (Data/Windows/achieveFound) shows it over the
    // paused level until OK.
    public class CraftAndAchievementTests
    {
        /// <summary>
        /// The component passed in must be a BaseObject with a child of that name; otherwise this
        /// throws.
        /// </summary>
        private static string text(UnityEngine.Component window, string name)
        {
            return ((ni.game.based.BaseObject)window).getChildByName<TextObjectTMP>(name).getTextMesh().text;
        }

        [Fact]
        public void AnAxeIsCraftedOnlyFromItsRecipeAndTheCraftWindowShowsIt()
        {
            PlaySession.StartLevelTwo();
            // Wood alone, with no tools, leaves the recipe unpaid.
            PlaySession.SetVar("wood", 1);
            MenuTests.OpenWorkshopMenu();
            MenuTests.ClickMenuButton("axemenuico");
            PlaySession.Seconds(0.5f);
            // Nothing is crafted and nothing is taken, and no window opens.
            Assert.Equal(0, PlaySession.Var("axe"));
            Assert.Equal(1, PlaySession.Var("wood"));
            Assert.Null(BootedGame.Find<CraftCompleteWindow>());

            // Now both parts of the cost are present: one tools and one wood, which are both gone
            // after the craft.
            PlaySession.SetVar("tools", 1);
            MenuTests.OpenWorkshopMenu();
            MenuTests.ClickMenuButton("axemenuico");
            BootedGame.Frames(5);
            Assert.Equal(1, PlaySession.Var("axe"));
            Assert.Equal(0, PlaySession.Var("tools"));
            Assert.Equal(0, PlaySession.Var("wood"));
            CraftCompleteWindow window = BootedGame.Find<CraftCompleteWindow>();
            Assert.Equal("Axe crafted!", text(window, "TitleText"));
            // the crafted axe (tagged special.resource) in the craft panel
            Assert.Equal("1", text(BootedGame.Find<SpecialResourceComponent>(), "SpecialResourceCount"));
            // The game stays paused while the craft window is shown, and resumes on OK.
            Assert.True(GameTime.IsPaused());

            BootedGame.Click("OkButton");
            BootedGame.Frames(5);
            Assert.Null(BootedGame.Find<CraftCompleteWindow>());
            Assert.False(GameTime.IsPaused());
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void AnAchievementIsFoundOnceWhenItsCounterIsReached()
        {
            PlaySession.StartLevelTwo();
            // Achievement id 1 is the one shown below as "Woodcutter".
            Achieve woodcutter = AchieveManager.getAchieve(1);
            Assert.False(woodcutter.getCompleted());
            // spent wood does not count down, refunded wood does not count: 2 gathered, two tools orders cancelled,
            // 2 spent, 4 more
            PlaySession.SetVar("wood", 2);
            // Each order spends 2 wood and its right click refunds them. The 30 frames let the
            // order get underway before it is cancelled, as in WorkQueueTests.
            for (int order = 0; order < 2; order++)
            {
                MenuTests.OpenWorkshopMenu();
                MenuTests.ClickMenuButton("toolsmenuico");
                BootedGame.Frames(30);
                PlaySession.RightClick("workshop");
            }
            // Both refunds came back, so the wood is at 2 again.
            Assert.Equal(2, PlaySession.Var("wood"));
            // Dropping to 0 is a decrease and adds nothing to the counter.
            PlaySession.SetVar("wood", 0);
            PlaySession.Seconds(3);
            // Three seconds on, the spending and refunds have still not completed it.
            Assert.False(woodcutter.getCompleted());
            PlaySession.SetVar("wood", 4);
            BootedGame.Frames(2);
            // An increase of 4 completes it within two frames.
            Assert.True(woodcutter.getCompleted());

            Assert.True(PlaySession.WaitUntil(() => BootedGame.Find<AchieveFoundWindow>() != null, 3));
            AchieveFoundWindow window = BootedGame.Find<AchieveFoundWindow>();
            Assert.Equal("Woodcutter", text(window, "AchieveName"));
            Assert.True(GameTime.IsPaused());
            BootedGame.Click("OkButton");
            BootedGame.Frames(5);
            Assert.Null(BootedGame.Find<AchieveFoundWindow>());
            Assert.False(GameTime.IsPaused());

            // found once: more wood shows nothing more; the found one is kept for the player
            PlaySession.SetVar("wood", 9);
            PlaySession.Seconds(3);
            Assert.Null(BootedGame.Find<AchieveFoundWindow>());
            // (saved by the background scheduler's thread)
            AchieveManager.save("achieve");
            Assert.True(PlaySession.WaitUntil(() => Game2.Persistence.getBool("achieve_ACHIEVE_COMPLETED_1", false), 5));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
