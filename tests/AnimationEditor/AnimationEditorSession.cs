using System;
using System.Collections.Generic;
using System.IO;
using Application;
using EditorWindows;
using Game;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using Tests.Editor;
using Tests.Game;
using UnityEngine;

namespace Tests.AnimationEditor
{
    // The mesh animation editor as a player reaches it in the booted game (tests/Game/BootedGame.cs): cheat mode on,
    // the main menu, the "editor.animation.open" shortcut (F3 in Config/shortcuts) that opens the editor over it. The
    // editor writes its project files (the saved composite, the animation index, its settings) under Assets/ of the
    // working directory: a session works in a folder of its own (the shipped animations in it, as the player's) and
    // gives the process its directory back when it ends, the editor left with its Exit button and the main menu shown.
    internal sealed class AnimationEditorSession : IDisposable
    {
        // the timeline's frame cells and buttons on the screen (TimelinePanel: at 200, 450 from the top left, cells of
        // 10 pixels from its top left, the buttons 65 pixels under it)
        private const float TimelineLeft = 200f;
        /// <summary>
        /// The mouse's y counts up from the bottom of the 1080-pixel-high screen, so the timeline's
        /// top, 450 pixels from the top, is at 630.
        /// </summary>
        private const float TimelineTop = 1080f - 450f;

        private readonly string myOldDirectory;

        public readonly string Folder;

        public AnimationEditorSession()
        {
            BootedGame.Ensure();
            // Kept before the change so that Dispose can give the process its directory back.
            myOldDirectory = Directory.GetCurrentDirectory();
            Folder = TestSetup.NewFolder("maeditor");
            // From here on, the editor's Assets/ paths land in the session's folder and not in the
            // process's.
            Directory.SetCurrentDirectory(Folder);
            // the shipped animations in the folder, as the player gives them to the game (player/Program.cs)
            string animation = Path.Combine(TestSetup.GameResources, "Common", "Animation");
            // Only the "*MA.txt" files are copied, each under the same subfolder it has in the
            // game's resources.
            foreach (string file in Directory.GetFiles(animation, "*MA.txt", SearchOption.AllDirectories))
            {
                string copy = Path.Combine("Assets", "Resources", "Common", "Animation", Path.GetRelativePath(animation, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                // Rewritten as UTF-16 (Encoding.Unicode), whatever encoding ReadAllText found in
                // the source.
                File.WriteAllText(copy, File.ReadAllText(file), System.Text.Encoding.Unicode);
            }
            // Cheat mode comes first, since the F3 shortcut opens the editor only with it on.
            EditorSession.SwitchCheatModeOn();
            BootedGame.BackToMainMenu();
            // Errors from before the session are taken here, so a test's own TakeErrors sees only
            // its own.
            BootedGame.TakeErrors();
            BootedGame.Key(KeyCode.F3);
            // Ten frames for the key to be handled and the window built before it is looked for.
            BootedGame.Frames(10);
            if (Window == null)
            {
                throw new InvalidOperationException("F3 did not open the mesh animation editor");
            }
        }

        /// <summary>
        /// Null once the editor is closed (after Exit).
        /// </summary>
        public static MeshAnimatorEditorWindow Window
        {
            get { return BootedGame.Find<MeshAnimatorEditorWindow>(); }
        }

        /// <summary>
        /// Null after Exit as well; Composite then throws a NullReferenceException.
        /// </summary>
        public static MeshAnimationEditor Editor
        {
            get { return DebugTools.GetKeyboardEditor(); }
        }

        public static MeshAnimator Composite
        {
            get { return Editor.GetMeshAnimator(); }
        }

        // the editor's window of that type (the toolbar, the button panel, the layers window...), shown or hidden
        public static T Shown<T>() where T : Component
        {
            // Looks under the first root that has one, inactive objects included, so a hidden
            // window is found too. It never returns null.
            foreach (GameObject root in PlayerHost.RootObjects())
            {
                T[] found = root.GetComponentsInChildren<T>(true);
                if (found.Length > 0)
                {
                    return found[0];
                }
            }
            throw new InvalidOperationException("no " + typeof(T).Name);
        }

        // a control of a window (the first active one of that name under it), clicked in its middle
        public static void Click(BaseObject window, string name)
        {
            BaseObject control = window.getChildByName<BaseObject>(name);
            // The control must be active up through its parents: a hidden one is an error, not a
            // click at its place.
            if (control == null || !control.isActiveDeeply())
            {
                throw new InvalidOperationException("no active " + name + " in " + window.name);
            }
            EditorSession.Click(BootedGame.Centre(control.gameObject));
        }

        // a button of the toolbar
        public static void Toolbar(string button)
        {
            Click(Shown<EditorToolbarWindow>(), button);
        }

        // the button panel (its toolbar button when closed), then the window of that button when it is hidden
        public static void ShowWindow<T>(string button) where T : EditorWindowBase
        {
            // The panel comes first, because the window's button is on it.
            if (!Shown<MeshAnimatorEditorPanel>().isActive())
            {
                Toolbar("ShowPropertiesButton");
            }
            if (!Shown<T>().isActive())
            {
                Click(Shown<MeshAnimatorEditorPanel>(), button);
            }
        }

        // the name typed into the toolbar's name field (focused when the editor opens), Enter, then New object
        public static void NewObject(string name)
        {
            BootedGame.Type(name);
            BootedGame.Key(KeyCode.Return);
            Toolbar("NewObjectButton");
        }

        // the palette: a category of the categories list, then an object of the objects list (rows in list order)
        public static void Choose(string category, string type)
        {
            EditorToolbarWindow toolbar = Shown<EditorToolbarWindow>();
            Click(toolbar, "ButtonShowList");
            // Rows are found by their text, since the button names carry the row number.
            Click(toolbar, "ListButton" + Row(toolbar, "ListText", category));
            Click(toolbar, "DropdownListButton" + Row(toolbar, "DropdownListText", type));
        }

        // an item of a drop-down list (NIDropDownList) of a window: the list opened, then the item's row
        public static void ChooseInList(BaseObject window, string list, string item)
        {
            BaseObject dropDown = window.getChildByName<BaseObject>(list);
            Click(dropDown, "DropdownButton");
            Click(dropDown, "DropdownListButton" + Row(dropDown, "DropdownListText", item));
        }

        private static int Row(BaseObject window, string text, string item)
        {
            // Has no bound: it stops at the first missing text object (throw) or at the first
            // active row with that text. Inactive rows with the same text are skipped.
            for (int i = 0; ; i++)
            {
                ni.game.based.text.TextObjectTMP row = window.getChildByName<ni.game.based.text.TextObjectTMP>(text + i);
                if (row == null)
                {
                    throw new InvalidOperationException("no row " + item + " in " + window.name);
                }
                if (row.isActiveDeeply() && row.getText() == item)
                {
                    return i;
                }
            }
        }

        // the layers window's row of a part, its box clicked: the part selected
        public static void SelectPart(string part)
        {
            ShowWindow<LayersWindow>("LayersButton");
            // Only active rows (false). A part's checkbox takes the click only at a key frame.
            foreach (SelectableItemRow row in Shown<LayersWindow>().gameObject.GetComponentsInChildren<SelectableItemRow>(false))
            {
                if (row.isActiveDeeply() && row.GetItemName().String == part)
                {
                    EditorSession.Click(BootedGame.Centre(row.GetItemCheckbox().gameObject));
                    return;
                }
            }
            throw new InvalidOperationException("no row of the part " + part);
        }

        // the timeline (the toolbar's Timeline button when it is not shown)
        public static void ShowTimeline()
        {
            GameObject timeline = GameObject.Find("TimelinePanel");
            // GameObject.Find finds only active objects, so null also means the timeline is
            // hidden.
            if (timeline == null || !timeline.activeSelf)
            {
                Toolbar("TimelineButton");
            }
        }

        // a frame cell of the timeline clicked
        public static void Frame(int frame)
        {
            ShowTimeline();
            // The cell's middle: x = 200 + 10 * frame + 4 (frame 10 is at 304), 20 pixels under
            // the timeline's top (610).
            ClickScreen(TimelineLeft + 10f * frame + 4f, TimelineTop - 20f);
        }

        // a button of the timeline: Add Key, Remove Key, Set Length, Play, Pause
        public static void TimelineButton(string name)
        {
            ShowTimeline();
            float x;
            switch (name)
            {
                case "Add Key": x = 5f; break;
                case "Remove Key": x = 70f; break;
                case "Set Length": x = 135f; break;
                case "Play": x = 400f; break;
                case "Pause": x = 470f; break;
                default: throw new ArgumentException(name);
            }
            // The buttons are 65 pixels apart, clicked 30 pixels into each and 75 under the top.
            // For example, Set Length is at 200 + 135 + 30 = 365, 555.
            ClickScreen(TimelineLeft + x + 30f, TimelineTop - 75f);
        }

        public static void ClickScreen(float x, float y)
        {
            // The mouse is moved a frame before the press, and the press and release come in
            // frames of their own, so the UI sees a move, a down and an up; two frames follow for
            // the click to take effect.
            PlayerHost.SetMousePosition(x, y);
            BootedGame.Frames(1);
            PlayerHost.SetMouseButton(0, true);
            BootedGame.Frames(1);
            PlayerHost.SetMouseButton(0, false);
            BootedGame.Frames(2);
        }

        /// <summary>
        /// A count of zero or less presses no key.
        /// </summary>
        public static void Keys(KeyCode key, int times)
        {
            for (int i = 0; i < times; i++)
            {
                BootedGame.Key(key);
            }
        }

        // the place of a part in the composite
        public static Vector3 PartPosition(string part)
        {
            // The local position, relative to the part's parent; the tests read its x.
            return Editor.FindPartEntity(ni.utils.str.Str.create(part)).a<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId).Target.transform.localPosition;
        }

        // Leaves the editor as a player does, with the toolbar's Exit, then the main menu; the process's directory back.
        public void Dispose()
        {
            // The finally gives the directory back even when the Exit or the main menu throws.
            try
            {
                // When the editor is already closed, the Exit click is skipped.
                if (Window != null)
                {
                    Toolbar("ExitButton");
                    // Thirty frames for the editor to close before the main menu is asked for.
                    BootedGame.Frames(30);
                }
                BootedGame.BackToMainMenu();
                BootedGame.TakeErrors();
            }
            finally
            {
                Directory.SetCurrentDirectory(myOldDirectory);
            }
        }
    }
}
