using System;
using System.IO;
using Application;
using Gameplay;
using ni.animation;
using ni.game.based;
using ni.ui;
using ni.utils.str;
using Tests.Game;
using UnityEngine;

namespace Tests.UI
{
    // The UI as the game runs it: the booted game (tests/Game/BootedGame.cs), the test meshes (tests/UI/Data) in the
    // animator registry, and a window of the window manager holding the controls, over the main menu.
    internal sealed class UiScene : IDisposable
    {
        private static readonly string Data = Path.Combine(TestSetup.RepositoryRoot, "tests", "UI", "Data");

        public readonly UIWindowBaseObject Window;

        public UiScene()
        {
            // the game booted as the player starts it (the main camera, the ViewUpdateSystem the boot adds, which calls
            // BaseObject._update, the per-frame raycast and mouse handling, for every object registered for updates)
            BootedGame.Ensure();

            // The resources path is switched first, then assets are unloaded, then the registry is
            // reloaded, so the registry reads the test meshes. Dispose runs the same steps back to
            // the game's resources for later tests.
            PlayerHost.ResourcesPath = Data;
            UnityEngine.Resources.UnloadUnusedAssets();
            AnimatorRegistry.loadRegistry();
            AnimatorRegistry.loadObjectsData();

            // opened as the game opens its windows (the file has no "name": a named window asks the boot manager's data
            // model for its scripts); on the top layer, so that a modal window another test left open does not take the events
            Window = Game2.Windows.openWindow<UIWindowBaseObject>(Str.create("Data/Windows/uitest"), WindowType.SystemTopNoModal);
            // One frame runs after opening so the window is in place before the first mouse event.
            Frame();
        }

        public void Dispose()
        {
            Window.destroy();
            // The mouse is reset before the closing frame, so no press or position carries over
            // into the next scene.
            PlayerHost.SetMouseButton(0, false);
            PlayerHost.SetMousePosition(0f, 0f);
            Frame();
            PlayerHost.ResourcesPath = TestSetup.GameResources;
            UnityEngine.Resources.UnloadUnusedAssets();
            AnimatorRegistry.loadRegistry();
            AnimatorRegistry.loadObjectsData();
        }

        public T Child<T>(string name) where T : BaseObject
        {
            return Window.getChildByName<T>(name);
        }

        // One player frame: the boot manager's Update runs the game's tick (Game2.Tick: the window manager's raycast,
        // the job loops, the entity systems), then the global tweens.
        public static void Frame()
        {
            BootedGame.Frames(1);
        }

        public static Vector2 ScreenPoint(Vector3 world)
        {
            // The screen depth is dropped. The mouse takes only x and y.
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            return new Vector2(screen.x, screen.y);
        }

        public static void MoveTo(Vector2 point)
        {
            PlayerHost.SetMousePosition(point.x, point.y);
            Frame();
        }

        // left button down on one frame, up on the next, then a frame for the click job of the job loop
        public static void Click(Vector2 point)
        {
            PlayerHost.SetMousePosition(point.x, point.y);
            PlayerHost.SetMouseButton(0, true);
            Frame();
            PlayerHost.SetMouseButton(0, false);
            Frame();
            // The extra frame lets the job loop run the click job queued by the release.
            Frame();
        }
    }
}
