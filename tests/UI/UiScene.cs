using System;
using System.IO;
using Application;
using Gameplay;
using ni.animation;
using ni.game.based;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace Tests.UI
{
    // The UI as the game runs it: a main camera as the player makes it, the ViewUpdateSystem the boot adds (it calls
    // BaseObject._update, the per-frame raycast and mouse handling, for every object registered for updates), the test
    // meshes (tests/UI/Data) in the animator registry, and a window of the window manager holding the controls.
    internal sealed class UiScene : IDisposable
    {
        private static readonly string Data = Path.Combine(TestSetup.RepositoryRoot, "tests", "UI", "Data");
        private static bool s_viewUpdateSystemAdded;

        public readonly UIWindowBaseObject Window;

        public UiScene()
        {
            // Game2 and the configuration come from the game's data, as the boot has them before it loads the registry
            Game2.Platform.setLocale(Configuration.GetLocale());
            if (Camera.main == null)
            {
                GameObject cameraObject = new GameObject("Main Camera");
                cameraObject.tag = "MainCamera";
                cameraObject.transform.localPosition = new Vector3(0f, 0f, -1000f);
                Camera camera = cameraObject.AddComponent<Camera>();
                camera.orthographic = true;
                camera.orthographicSize = 5.4f;
                camera.farClipPlane = 3000f;
            }
            // the boot's loading job adds the ViewUpdateSystem when it sets the boot manager; without a boot, add it once
            if (ReferenceEquals(Game2.GetBootManager(), null) && !s_viewUpdateSystemAdded)
            {
                Game2.Tweener.addSystem(new ViewUpdateSystem());
                s_viewUpdateSystemAdded = true;
            }

            PlayerHost.ResourcesPath = Data;
            UnityEngine.Resources.UnloadUnusedAssets();
            AnimatorRegistry.loadRegistry();
            AnimatorRegistry.loadObjectsData();

            // opened as the game opens its windows (the file has no "name": a named window asks the boot manager's data
            // model for its scripts); on the top layer, so that a modal window another test left open does not take the events
            Window = Game2.Windows.openWindow<UIWindowBaseObject>(Str.create("Data/Windows/uitest"), WindowType.SystemTopNoModal);
            Frame();
        }

        public void Dispose()
        {
            Window.destroy();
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

        // One player frame. The boot manager's Update runs the game's tick (Game2.Tick: the window manager's raycast,
        // the job loops, the entity systems), then the global tweens; without a boot manager, do what its Update does.
        public static void Frame()
        {
            PlayerHost.Frame(1f / 60f);
            // (a boot manager destroyed by the test that booted compares equal to null)
            if (Game2.GetBootManager() == null)
            {
                Game2.Tick();
                Application.TweenManager.update();
            }
        }

        public static Vector2 ScreenPoint(Vector3 world)
        {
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
            Frame();
        }
    }
}
