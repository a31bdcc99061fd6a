// FIXTURE READY
using System;
using System.Collections.Generic;
using System.IO;
using Application;
using ni.core;
using ni.ui;
using ni.game.based.ui;
using taltedex.ui;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tests.Game
{
    // The game as the player runs it, booted once per test process and kept running: the first start (Game2.DataPath at a
    // fresh folder, no profile), the Launcher's first scene, the boot, the create-player window (the name typed, Create
    // clicked), the main menu. What the first start showed is kept for Tests.Start.BootTests. The boot manager's Update
    // runs Game2.Tick and the global tweens in every PlayerHost.Frame: the helpers here only run player frames.
    internal static class BootedGame
    {
        /// <summary>
        /// 60 frames make one second: Frames(240) is 4 s of game time.
        /// </summary>
        public const float FrameSeconds = 1f / 60f;
        public const string PlayerName = "Anna";

        /// <summary>
        /// A failed boot is kept, so later Ensure calls rethrow it rather than boot again over a
        /// half-booted game.
        /// </summary>
        private static Exception s_bootFailure;

        // the folder of the saves (Game2.DataPath) of the booted game
        public static string DataFolder { get; private set; }

        // what the first start showed
        public static int ProfilesBeforeStart { get; private set; } = -1;
        public static bool CreatePlayerWindowShown { get; private set; }
        public static bool LoggedInBeforeCreate { get; private set; }
        public static bool CreatePlayerWindowClosed { get; private set; }
        public static string UserNameAfterCreate { get; private set; }
        public static string ProfilesFileAfterCreate { get; private set; }
        // the exceptions the game caught and registered during the boot
        public static List<Exception> BootErrors { get; private set; }

        // Boots the game if it is not yet; the saves go to the booted game's folder again (other tests point
        // Game2.DataPath elsewhere).
        public static void Ensure()
        {
            if (s_bootFailure != null)
            {
                throw new InvalidOperationException("the boot failed earlier in this test process", s_bootFailure);
            }
            // A set DataFolder means the game is booted; only the save path is pointed back.
            if (DataFolder != null)
            {
                Game2.DataPath(DataFolder);
                return;
            }
            try
            {
                boot();
            }
            catch (Exception e)
            {
                // The failure is recorded before it is rethrown, so this test fails too.
                s_bootFailure = e;
                throw;
            }
        }

        private static void boot()
        {
            // (what earlier tests left in Game2.Errors is theirs)
            TakeErrors();
            // A fresh folder means no profile, which makes the first start show the create-player
            // window.
            DataFolder = TestSetup.NewFolder("game");
            Game2.DataPath(DataFolder);
            // The profiles are counted before the first scene loads.
            ProfilesBeforeStart = Game2.Persistence.getProfilesCount();

            loadFirstScene();
            // 90 frames, 1.5 s, let the boot reach the create-player window.
            Frames(90);

            CreatePlayerWindow createPlayer = Object.FindObjectOfType<CreatePlayerWindow>();
            CreatePlayerWindowShown = createPlayer != null;
            // Read before Create is clicked, for BootTests.
            LoggedInBeforeCreate = Game2.Persistence.isLoggedIn();
            if (createPlayer == null)
            {
                throw new InvalidOperationException("the first start showed no create-player window");
            }

            // the name field lost its focus when the window's blur came (the window hidden and shown): clicked, it has
            // the focus and its proposed name selected, the typed name replaces it
            Click("UserNameInputField");
            Type(PlayerName);
            // The button's hover collider is used; the mouse moves onto it a frame before the
            // press.
            Vector3 create = createPlayer.getChildByName<NIButtonMesh>("CreatePlayer_button").getHoverCollider().bounds.center;
            MoveTo(create);
            Click(create);
            Frames(60);

            CreatePlayerWindowClosed = Object.FindObjectOfType<CreatePlayerWindow>() == null;
            // This stays null when Create logged no one in.
            UserNameAfterCreate = Game2.Persistence.isLoggedIn() ? Game2.Persistence.getUserName() : null;
            string profiles = Path.Combine(DataFolder, PersistentStorage.ProfilesFileName);
            // This stays null when no profiles file was written.
            ProfilesFileAfterCreate = File.Exists(profiles) ? File.ReadAllText(profiles) : null;
            if (Object.FindObjectOfType<MainMenuWindow>() == null)
            {
                throw new InvalidOperationException("the first start did not reach the main menu");
            }
            // The mouse is moved away from Create, so its last position does not carry into later
            // tests.
            PlayerHost.SetMousePosition(0f, 0f);
            Frames(1);
            // The boot's own errors are kept apart from later tests' ones.
            BootErrors = TakeErrors();
        }

        // The player's first scene: the Launcher's object with the main camera under it, then the Launcher.
        private static void loadFirstScene()
        {
            // the only main camera is the scene's (the game takes Camera.main): a camera other tests made goes
            foreach (Camera other in Object.FindObjectsOfType<Camera>())
            {
                if (other.CompareTag("MainCamera"))
                {
                    // DestroyImmediate rather than Destroy, which waits until the frame's end:
                    // Camera.main must not find the old camera while the Launcher starts.
                    Object.DestroyImmediate(other.gameObject);
                }
            }
            GameObject launcher = new GameObject("Launcher");
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.transform.SetParent(launcher.transform, false);
            // Looking along +z from -1000, with a far plane of 3000, the camera sees up to z =
            // 2000.
            cameraObject.transform.localPosition = new Vector3(0f, 0f, -1000f);
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            // The view is 2 × 5.4 = 10.8 world units high.
            camera.orthographicSize = 5.4f;
            camera.farClipPlane = 3000f;
            // The Launcher is added last: its component starts at once on an active object, and
            // the camera is already there.
            launcher.AddComponent<Launcher>();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerHost.Frame(FrameSeconds);
            }
        }

        public static Vector2 ScreenPoint(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            return new Vector2(screen.x, screen.y);
        }

        // the mouse over a world point, one frame
        public static void MoveTo(Vector3 world)
        {
            Vector2 screen = ScreenPoint(world);
            PlayerHost.SetMousePosition(screen.x, screen.y);
            Frames(1);
        }

        // as the player clicks: the button down on one frame, up on the next
        public static void Click(Vector3 world)
        {
            Vector2 screen = ScreenPoint(world);
            PlayerHost.SetMousePosition(screen.x, screen.y);
            // Down and up come on separate frames, so each change is seen in a frame of its own.
            PlayerHost.SetMouseButton(0, true);
            Frames(1);
            PlayerHost.SetMouseButton(0, false);
            Frames(1);
        }

        // as the player's "click NAME": the middle of the active object of that name that is on screen, the nearest to
        // the camera when several are (the one on the window on top)
        public static void Click(string name)
        {
            Camera camera = Camera.main;
            Vector3 best = Vector3.zero;
            float bestDistance = float.MaxValue;
            foreach (GameObject go in findAll(name))
            {
                Vector3 centre = Centre(go);
                Vector3 screen = camera.WorldToScreenPoint(centre);
                // The object must be on screen and in front of the camera (z > 0); the strict <
                // keeps the first of equally near ones.
                if (screen.x >= 0f && screen.x <= Screen.width && screen.y >= 0f && screen.y <= Screen.height && screen.z > 0f
                    && screen.z < bestDistance)
                {
                    best = centre;
                    bestDistance = screen.z;
                }
            }
            if (bestDistance == float.MaxValue)
            {
                throw new InvalidOperationException("no active object " + name + " on screen");
            }
            Click(best);
        }

        // the player types: the text is the next frame's input string
        public static void Type(string text)
        {
            // The string is consumed in the next frame.
            PlayerHost.AddInputString(text);
            Frames(1);
        }

        // a key down on one frame, up on the next
        public static void Key(KeyCode key)
        {
            PlayerHost.SetKey(key, true);
            Frames(1);
            PlayerHost.SetKey(key, false);
            Frames(1);
        }

        // The exceptions the game caught and registered (Game2.Errors: the job loops, the event dispatch...) since the
        // last call; each is a fault on the path a test took.
        public static List<Exception> TakeErrors()
        {
            // The list is copied before the clear, so clearing does not empty what is returned.
            List<Exception> errors = new List<Exception>(Game2.Errors.getNewExceptions());
            Game2.Errors.clearExceptions();
            return errors;
        }

        public static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        // the first active object of that name
        public static GameObject FindByName(string name)
        {
            foreach (GameObject go in findAll(name))
            {
                // This is the first one in the roots' order, depth first.
                return go;
            }
            return null;
        }

        // Back to the main menu: the start level loaded as GOTO_MENU loads it, then its frames. A won level's popup
        // (parked, it stays over what comes next) is hidden, as its buttons do; a level left before its first click
        // keeps its start pause (GameTime's level logic flag) until the next level's first click: off; so is the
        // flag of a text field left focused when its window went (Game2.DevMode, which stops the editor's keys).
        public static MainMenuWindow BackToMainMenu()
        {
            Ensure();
            // No press is left held, and the mouse is parked, before the menu loads.
            PlayerHost.SetMouseButton(0, false);
            PlayerHost.SetMousePosition(0f, 0f);
            GameTime.SetPausedByLevelLogic(false);
            Game2.DevMode = false;
            // The edition is read here, so CollectorsEdition must be switched on before the call.
            Game2.Levels.loadLevelOrWindow(Configuration.GetCollectorsEdition() ? Configuration.GetStartLevelCollectorsEdition() : Configuration.GetStartLevel(), 0);
            // 30 frames, 0.5 s, let the start level open the menu.
            Frames(30);
            LevelWinPopup win = Find<LevelWinPopup>();
            if (win != null)
            {
                win.hideNow();
                Frames(2);
            }
            MainMenuWindow menu = Find<MainMenuWindow>();
            if (menu == null)
            {
                throw new InvalidOperationException("the start level did not open the main menu");
            }
            return menu;
        }

        // the centre of the collider's bounds, else the position
        public static Vector3 Centre(GameObject go)
        {
            Collider collider = go.GetComponent<Collider>();
            // A disabled collider's bounds are not used; the transform's position is used instead.
            if (collider != null && collider.enabled)
            {
                return collider.bounds.center;
            }
            return go.transform.position;
        }

        private static IEnumerable<GameObject> findAll(string name)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject root in PlayerHost.RootObjects())
            {
                collect(root.transform, name, found);
            }
            return found;
        }

        private static void collect(Transform t, string name, List<GameObject> into)
        {
            // An inactive object's whole subtree is skipped, even children that are active
            // themselves.
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            if (t.gameObject.name == name)
            {
                into.Add(t.gameObject);
            }
            foreach (Transform child in t)
            {
                collect(child, name, into);
            }
        }
    }
}
