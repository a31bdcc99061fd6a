using Application;
using ni.game.based.text;
using ni.game.based.ui;
using taltedex.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // The start as the player runs it (the shared booted game, tests/Game/BootedGame.cs): the first scene, the boot
    // manager named in sysConfig, its loading jobs, the create-player window of a first start, then the main menu.
    public class BootTests
    {
        // the main menu's buttons a player can use on a first start
        private static readonly string[] MenuButtons =
        {
            "PlayButton", "OptionsButton", "ExitButton", "ChangePlayerButton", "ChangeGameplayModeButton0", "ChangeGameplayModeButton1",
            "NewbieModeButton", "ExpertModeButton", "RelaxModeButton"
        };

        [Fact]
        public void FirstStartCreatesThePlayerThenShowsTheMainMenuForHim()
        {
            // The start ran once in the shared booted game. The values below are what it recorded
            // then, whatever other tests have done since.
            BootedGame.Ensure();

            // no profile yet: the boot asked for a player, and the typed name became the saved, logged-in player
            Assert.Equal(0, BootedGame.ProfilesBeforeStart);
            Assert.True(BootedGame.CreatePlayerWindowShown);
            Assert.False(BootedGame.LoggedInBeforeCreate);
            Assert.True(BootedGame.CreatePlayerWindowClosed);
            Assert.Equal(BootedGame.PlayerName, BootedGame.UserNameAfterCreate);
            // The saved profiles file holds the typed name as a quoted string.
            Assert.Contains("\"" + BootedGame.PlayerName + "\"", BootedGame.ProfilesFileAfterCreate);
            Assert.Empty(BootedGame.BootErrors);

            // the main menu (made again, as other tests may have used it), its buttons on for the logged-in player
            MainMenuWindow menu = BootedGame.BackToMainMenu();
            Assert.Contains(Game2.Persistence.getUserName(), menu.getChildByName<TextObjectTMP>("UserName").getTextMesh().text);
            foreach (string name in MenuButtons)
            {
                NIButtonMesh button = menu.getChildByName<NIButtonMesh>(name);
                Assert.True(button.isEnabled(), name + " is off");
                // on screen: the mouse over its middle hovers it
                Vector2 screen = BootedGame.ScreenPoint(button.getHoverCollider().bounds.center);
                // Checked before the mouse moves, so a button off screen fails here rather than at
                // the hover check.
                Assert.InRange(screen.x, 0f, Screen.width);
                Assert.InRange(screen.y, 0f, Screen.height);
                BootedGame.MoveTo(button.getHoverCollider().bounds.center);
                // The top collision is the button's own collider, so nothing covers it.
                Assert.Same(button.getHoverCollider(), Game2.Windows.getTopCollision().collider);
                Assert.Equal(NIButtonStates.hover, button.getCurrentState());
            }
            // The mouse goes to the corner and a frame passes, so the last button's hover ends.
            PlayerHost.SetMousePosition(0f, 0f);
            BootedGame.Frames(1);
            // the bonus campaign stays locked for a new player of the standard edition
            Assert.False(menu.getChildByName<NIButtonMesh>("PlayButtonExtra").isEnabled());
        }
    }
}
