using System.IO;
using Application;
using ni.core;
using ni.game.based.text;
using ni.game.based.ui;
using ni.ui;
using taltedex.ui;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // The start as the player runs it: the first scene (the Launcher's object holding the main camera), the boot
    // manager named in sysConfig, its loading jobs, then the start level (the main menu window) from the game's data.
    public class BootTests
    {
        private const float FrameSeconds = 1f / 60f;

        // the main menu's buttons a player can use on a first start
        private static readonly string[] MenuButtons =
        {
            "PlayButton", "OptionsButton", "ExitButton", "ChangeGameplayModeButton0", "ChangeGameplayModeButton1",
            "NewbieModeButton", "ExpertModeButton", "RelaxModeButton"
        };

        [Fact]
        public void FirstStartCreatesThePlayerThenShowsTheMainMenuForHim()
        {
            // no profile yet: the saves in a fresh folder, where the player points Game2.DataPath
            string data = TestSetup.NewFolder("start");
            Game2.DataPath(data);
            Assert.Equal(0, Game2.Persistence.getProfilesCount());

            GameObject launcher = loadFirstScene();
            try
            {
                frames(90);
                CreatePlayerWindow createPlayer = Object.FindObjectOfType<CreatePlayerWindow>();
                Assert.NotNull(createPlayer);
                Assert.False(Game2.Persistence.isLoggedIn());

                // the name field has the focus and its proposed name selected: the typed name replaces it
                PlayerHost.AddInputString("Anna");
                frames(1);
                click(createPlayer.getChildByName<NIButtonMesh>("CreatePlayer_button").getHoverCollider().bounds.center);
                frames(60);

                Assert.Null(Object.FindObjectOfType<CreatePlayerWindow>());
                Assert.True(Game2.Persistence.isLoggedIn());
                Assert.Equal("Anna", Game2.Persistence.getUserName());
                Assert.Contains("\"Anna\"", File.ReadAllText(Path.Combine(data, PersistentStorage.ProfilesFileName)));

                MainMenuWindow menu = Object.FindObjectOfType<MainMenuWindow>();
                Assert.NotNull(menu);
                Assert.Contains("Anna", menu.getChildByName<TextObjectTMP>("UserName").getTextMesh().text);
                foreach (string name in MenuButtons)
                {
                    NIButtonMesh button = menu.getChildByName<NIButtonMesh>(name);
                    Assert.True(button.isEnabled(), name + " is off");
                    // on screen: the mouse over its middle hovers it
                    Vector3 screen = Camera.main.WorldToScreenPoint(button.getHoverCollider().bounds.center);
                    Assert.InRange(screen.x, 0f, Screen.width);
                    Assert.InRange(screen.y, 0f, Screen.height);
                    PlayerHost.SetMousePosition(screen.x, screen.y);
                    frames(1);
                    Assert.Same(button.getHoverCollider(), Game2.Windows.getTopCollision().collider);
                    Assert.Equal(NIButtonStates.hover, button.getCurrentState());
                }
                // the bonus campaign stays locked for a new player of the standard edition
                Assert.False(menu.getChildByName<NIButtonMesh>("PlayButtonExtra").isEnabled());
            }
            finally
            {
                // the boot manager's Update would run the game's tick in the other tests' frames: end the start
                Game2.Levels.unloadAllScenes();
                Object.DestroyImmediate(launcher);
                PlayerHost.SetMousePosition(0f, 0f);
                frames(1);
            }
        }

        // The player's first scene: the Launcher's object with the main camera under it, then the Launcher.
        private static GameObject loadFirstScene()
        {
            // the only main camera is the scene's (the game takes Camera.main)
            foreach (Camera other in Object.FindObjectsOfType<Camera>())
            {
                if (other.CompareTag("MainCamera"))
                {
                    Object.DestroyImmediate(other.gameObject);
                }
            }
            GameObject launcher = new GameObject("Launcher");
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.transform.SetParent(launcher.transform, false);
            cameraObject.transform.localPosition = new Vector3(0f, 0f, -1000f);
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 5.4f;
            camera.farClipPlane = 3000f;
            launcher.AddComponent<Launcher>();
            return launcher;
        }

        private static void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerHost.Frame(FrameSeconds);
            }
        }

        // as the player clicks: the button down on one frame, up on the next
        private static void click(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            PlayerHost.SetMousePosition(screen.x, screen.y);
            PlayerHost.SetMouseButton(0, true);
            frames(1);
            PlayerHost.SetMouseButton(0, false);
            frames(1);
        }
    }
}
