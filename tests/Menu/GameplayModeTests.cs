using Application;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.utils.str;
using taltedex.ui;
using Tests.Game;
using Xunit;

namespace Tests.Menu
{
    // The gameplay mode switch of the main menu (the arrows and the mode buttons) and what a mode carries: the player's
    // saved mode and the gameplay coefficients of each mode.
    public class GameplayModeTests
    {
        /// <summary>
        /// The mode must agree in three places: the logic, the menu's label and the player's
        /// profile file. The Contains needs the profile written with a space after the colon.
        /// </summary>
        private static void assertMode(MainMenuWindow menu, string mode, string shown)
        {
            Assert.Equal(mode, Game2.GetCurrentModeName().String);
            Assert.Equal(shown, menu.getChildByName<TextObjectTMP>("GameplayModeText").getTextMesh().text);
            // saved in the player's profile at once
            Assert.Contains("\"gameplayMode\": \"" + mode + "\"", MenuSaves.CurrentProfileText());
        }

        [Fact]
        public void ArrowsCycleTheModesAndAModeButtonSetsItThenLocksTheModeButtons()
        {
            MainMenuWindow menu = BootedGame.BackToMainMenu();
            BootedGame.TakeErrors();
            // NewbieModeButton comes first, so the test starts from a known mode whatever earlier
            // tests left.
            BootedGame.Click("NewbieModeButton");
            BootedGame.Frames(5);
            assertMode(menu, "newbie", "Newbie");
            // the pointer over the mode: its description in the menu's tooltip
            BootedGame.MoveTo(menu.getChildByName<TextObjectTMP>("GameplayModeText").transform.position);
            // 60 frames for the tooltip to appear; its first text is the description.
            BootedGame.Frames(60);
            Assert.Equal("Newbie mode: more time to earn three stars.", BootedGame.Find<LobbyInfoPopup>().GetComponentsInChildren<TMPro.TMP_Text>()[0].text);
            BootedGame.MoveTo(new UnityEngine.Vector3(0f, -4.5f, 0f));
            // a mode button is used once: the three are off, the arrows stay on
            foreach (string name in new[] { "NewbieModeButton", "ExpertModeButton", "RelaxModeButton" })
            {
                Assert.False(menu.getChildByName<NIButtonMesh>(name).isEnabled(), name);
            }

            // the right arrow goes to the next mode and from the last back to the first, the left arrow the other way
            BootedGame.Click("ChangeGameplayModeButton1");
            BootedGame.Frames(5);
            assertMode(menu, "expert", "Expert");
            BootedGame.Click("ChangeGameplayModeButton1");
            BootedGame.Frames(5);
            assertMode(menu, "relax", "Relax");
            BootedGame.Click("ChangeGameplayModeButton1");
            BootedGame.Frames(5);
            assertMode(menu, "newbie", "Newbie");
            BootedGame.Click("ChangeGameplayModeButton0");
            BootedGame.Frames(5);
            assertMode(menu, "relax", "Relax");
            // the relax mode is untimed, the others timed
            Assert.False(Game2.IsCurrentModeEnabled());
            BootedGame.Click("ChangeGameplayModeButton0");
            BootedGame.Frames(5);
            assertMode(menu, "expert", "Expert");
            Assert.True(Game2.IsCurrentModeEnabled());

            // the menu made again shows the saved mode, its mode buttons on again
            menu = BootedGame.BackToMainMenu();
            Assert.Equal("Expert", menu.getChildByName<TextObjectTMP>("GameplayModeText").getTextMesh().text);
            Assert.True(menu.getChildByName<NIButtonMesh>("NewbieModeButton").isEnabled());
            BootedGame.Click("NewbieModeButton");
            BootedGame.Frames(5);
            assertMode(menu, "newbie", "Newbie");
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void EachModeKeepsItsOwnGameplayCoefficients()
        {
            // Coefficients are set while in newbie, so that mode's set is the one checked on the
            // way back.
            MainMenuWindow menu = BootedGame.BackToMainMenu();
            BootedGame.Click("NewbieModeButton");
            BootedGame.Frames(5);
            Str mill = Str.create("mill");
            // a level's object selector modifier sets a coefficient for the mode being played
            GameplayCoefficientsManager.setCoefficientWithType(Str.create("cost"), mill, 0.5f);

            // another mode starts from its own (none saved yet: all 1), the one left is saved with the player
            BootedGame.Click("ChangeGameplayModeButton1");
            BootedGame.Frames(5);
            Assert.Equal("expert", Game2.GetCurrentModeName().String);
            Assert.Equal(1f, GameplayCoefficientsManager.getCostCoefficient(mill));
            // The newbie set was written to the profile when that mode was left.
            Assert.Contains("\"newbieGameplayCoefficients\"", MenuSaves.CurrentProfileText());
            GameplayCoefficientsManager.setCoefficientWithType(Str.create("productionTime"), mill, 2f);

            // back to the first mode: its coefficient again, and not the other mode's
            BootedGame.Click("ChangeGameplayModeButton0");
            BootedGame.Frames(5);
            Assert.Equal("newbie", Game2.GetCurrentModeName().String);
            Assert.Equal(0.5f, GameplayCoefficientsManager.getCostCoefficient(mill));
            Assert.Equal(1f, GameplayCoefficientsManager.getProductionTimeCoefficient(mill));
            BootedGame.Click("ChangeGameplayModeButton1");
            BootedGame.Frames(5);
            // Expert kept the 2 set in it and sees none of newbie's 0.5.
            Assert.Equal(2f, GameplayCoefficientsManager.getProductionTimeCoefficient(mill));
            Assert.Equal(1f, GameplayCoefficientsManager.getCostCoefficient(mill));

            // Ends in newbie, then calls reset for the coefficients set here, so later tests do
            // not start from this test's values.
            BootedGame.Click("ChangeGameplayModeButton0");
            BootedGame.Frames(5);
            GameplayCoefficientsManager.reset();
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
