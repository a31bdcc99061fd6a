using ni.game.based.text;
using ni.game.based.ui;
using ni.ui;
using taltedex.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Menu
{
    // The main menu's Exit: a confirmation first; No keeps the game. (Yes ends the process: BaseBootManager.quit.)
    public class ExitTests
    {
        /// <summary>
        /// Opens the confirmation and fails the test at once if none appears.
        /// </summary>
        private static ConfirmationWindowMesh askToExit()
        {
            BootedGame.Click("ExitButton");
            BootedGame.Frames(60);
            ConfirmationWindowMesh confirmation = BootedGame.Find<ConfirmationWindowMesh>();
            Assert.NotNull(confirmation);
            return confirmation;
        }

        [Fact]
        public void ExitAsksFirstAndNoKeepsTheGame()
        {
            MainMenuWindow menu = BootedGame.BackToMainMenu();
            BootedGame.TakeErrors();
            ConfirmationWindowMesh confirmation = askToExit();
            Assert.Equal("Exit the game?", confirmation.getChildByName<TextObjectTMP>("FirstText").getTextMesh().text);
            Assert.Equal("Yes", confirmation.getChildByName<TextObjectTMP>("ActionButtonText").getTextMesh().text);
            Assert.Equal("No", confirmation.getChildByName<TextObjectTMP>("CancelButtonText").getTextMesh().text);
            // modal, over the fog: once the fog is in, the menu under it is stopped
            Assert.False(menu.isActiveDeeply());

            // Cancel_button is the No button. Yes is never clicked here, as it would end the
            // process running the tests.
            BootedGame.Click("Cancel_button");
            BootedGame.Frames(60);
            Assert.Null(BootedGame.Find<ConfirmationWindowMesh>());
            // The menu is active again once the confirmation is gone.
            Assert.True(menu.isActiveDeeply());

            // asked again: the Exit button stays on
            askToExit();
            BootedGame.Click("Cancel_button");
            BootedGame.Frames(60);
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
