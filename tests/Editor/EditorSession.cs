using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Application;
using Behaviours;
using Editor.Panels;
using EditorEvents;
using EditorWindows;
using Game;
using Gameplay;
using ni.game.based;
using ni.game.based.ui;
using ni.serialization;
using Tests.Game;
using UnityEngine;

namespace Tests.Editor
{
    // The level editor as a player reaches it in the booted game (tests/Game/BootedGame.cs): cheat mode on, the main
    // menu, the "editor.open" shortcut (F2 in Config/shortcuts) that loads level 1 in the editor. The editor writes its
    // project files (the saved level, its settings) under Assets/ of the working directory: a session works in a folder
    // of its own and gives the process its directory back when it ends, the editor left and the main menu shown.
    internal sealed class EditorSession : IDisposable
    {
        /// <summary>
        /// Relative to the current directory, which the constructor sets to Folder.
        /// </summary>
        public const string SavedLevel1 = "Assets/Resources/Common/Data/Levels/level001.txt";

        /// <summary>
        /// Static because the shortcuts live for the whole process and must be registered once.
        /// </summary>
        private static bool s_shortcutsRegistered;

        private readonly string myOldDirectory;

        public readonly string Folder;

        public EditorSession()
        {
            BootedGame.Ensure();
            // Kept before the change, so Dispose can restore it.
            myOldDirectory = Directory.GetCurrentDirectory();
            Folder = TestSetup.NewFolder("editor");
            Directory.SetCurrentDirectory(Folder);
            SwitchCheatModeOn();
            BootedGame.BackToMainMenu();
            // Drops errors logged before the test starts, so a later TakeErrors returns only the
            // test's own errors.
            BootedGame.TakeErrors();
        }

        // Cheat mode as the game reads it: the "CheatMode" key of the loaded sysConfig (shipped without it, so off),
        // Configuration.LoadSettings reading the keys again; then what BaseBootManager.Start does with it,
        // DebugTools.RegisterShortcuts (once per process, as at the boot).
        public static void SwitchCheatModeOn()
        {
            SetCheatMode(true);
            if (!s_shortcutsRegistered)
            {
                s_shortcutsRegistered = true;
                DebugTools.RegisterShortcuts();
            }
        }

        private static void SetCheatMode(bool on)
        {
            // Settings are reloaded only when the value actually changes.
            if (Configuration.GetCheatMode() != on)
            {
                // The sysConfig serializer is a private static field, so it is reached by
                // reflection.
                JsonSerializer sysConfig = (JsonSerializer)typeof(Configuration).GetField("serializer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                sysConfig.add("CheatMode", on);
                Configuration.LoadSettings();
            }
        }

        // F2 in the main menu (or in a level): the level in the editor
        public LevelEditor Open()
        {
            BootedGame.Key(KeyCode.F2);
            BootedGame.Frames(60);
            LevelEditor editor = DebugTools.GetLevelEditor();
            // The message gathers the state that blocks the shortcut, plus any logged errors, to
            // show why the level did not open.
            if (editor == null || LevelEditor.EditorWindow == null || LevelObject.getLevelObject() == null)
            {
                throw new InvalidOperationException("F2 did not open the level in the editor (paused " + Game2.IsPaused() + ", dev " + Game2.DevMode + ", ctrl " + Game2.Windows.isAnyControlPressed() + " alt " + Game2.Windows.isAnyAltPressed() + " shift " + Game2.Windows.isAnyShiftPressed() + ", cheat " + Configuration.GetCheatMode() + ", editor " + (editor != null) + " window " + (LevelEditor.EditorWindow != null) + " level " + (LevelObject.getLevelObject() != null) + " state " + Game2.Levels.getPreviousStatePath() + "): " + string.Join("\n", BootedGame.TakeErrors()));
            }
            return editor;
        }

        public static EELevelObject Level
        {
            get { return (EELevelObject)LevelObject.getLevelObject(); }
        }

        public static ObjectsEditorWindow Toolbar
        {
            get { return EditorMainWindow.MainPanel; }
        }

        // the entities of a layer whose type is that name
        public static List<GameEntity> Entities(int layer, string type)
        {
            List<GameEntity> found = new List<GameEntity>();
            foreach (GameEntity entity in Level.getEntities(layer))
            {
                if (entity.a<NameComponent>(NameComponent.TypeId).TypeName().String == type)
                {
                    found.Add(entity);
                }
            }
            return found;
        }

        public static TransformComponent Transform(GameEntity entity)
        {
            return entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
        }

        // the middle of the entity's view as the mouse finds it (its collider)
        public static Vector3 Middle(GameEntity entity)
        {
            return Transform(entity).Target().getCollider().bounds.center;
        }

        // as a hand clicks: the mouse comes over the point, then the button goes down and up
        public static void Click(Vector3 world)
        {
            // The mouse comes over the point first, so the hover is in place before the button
            // goes down.
            BootedGame.MoveTo(world);
            BootedGame.Click(world);
            BootedGame.Frames(2);
        }

        // a control of a window (the first of that name under it), clicked in its middle
        public static void Click(BaseObject window, string name)
        {
            BaseObject control = window.getChildByName<BaseObject>(name);
            if (control == null)
            {
                throw new InvalidOperationException("no " + name + " in " + window.name);
            }
            Click(control.getCollider().bounds.center);
        }

        // the button held while the mouse goes from one point to the other in steps, then released
        public static void Drag(Vector3 from, Vector3 to, int steps = 6)
        {
            BootedGame.MoveTo(from);
            // Pressed at the start point, with a frame in between, so the press is seen before any
            // movement.
            PlayerHost.SetMouseButton(0, true);
            BootedGame.Frames(1);
            for (int i = 1; i <= steps; i++)
            {
                // With the default 6 steps the mouse passes 1/6, 2/6 and so on, and the last step
                // lands exactly on the end point. With 0 steps the button is released at the start
                // point.
                BootedGame.MoveTo(Vector3.Lerp(from, to, (float)i / steps));
            }
            PlayerHost.SetMouseButton(0, false);
            BootedGame.Frames(2);
        }

        // the palette: a category of the categories list (unless chosen already), then an object of the objects list (rows in list order)
        public static void ChooseObject(string category, string type)
        {
            NIDropDownList categories = Toolbar.getChildByName<NIDropDownList>("CategoriesDropDownList");
            // the editor keeps the last category (LevelEditorConfig); its row is disabled while it is the selected one
            if (categories.getSelectedItem().String != category)
            {
                Click(categories, "DropdownButton");
                Click(categories, "DropdownListButton" + RowOf(categories, category));
            }
            PreviewDropDownList objects = Toolbar.getChildByName<PreviewDropDownList>("ObjectsDropDownList");
            Click(objects, "DropdownListButton" + RowOf(objects, type));
        }

        private static int RowOf(NIDropDownList list, string item)
        {
            // Ends only by returning a row or by throwing at the first missing row.
            for (int i = 0; ; i++)
            {
                ni.game.based.text.TextObjectTMP text = list.getChildByName<ni.game.based.text.TextObjectTMP>("DropdownListText" + i);
                if (text == null)
                {
                    throw new InvalidOperationException("no row " + item + " in " + list.name);
                }
                if (text.getText() == item)
                {
                    return i;
                }
            }
        }

        // the Layers window of the additional windows (its tab on the properties window)
        public static LayerWindowView ShowLayers()
        {
            // The Layers button sits on whichever of these windows is shown.
            Click(FindShown("Data_Windows_EditorPropertiesWindow", "Data_Windows_EditorLayersWindow", "Data_Windows_EditorGlobalsWindow"), "LayersButton");
            BootedGame.Frames(2);
            return new LayerWindowView(FindShown("Data_Windows_EditorLayersWindow"));
        }

        /// <summary>
        /// Returns the first name in the given order that is found, and throws when none is found.
        /// </summary>
        public static BaseObject FindShown(params string[] names)
        {
            foreach (string name in names)
            {
                GameObject go = BootedGame.FindByName(name);
                if (go != null)
                {
                    return go.GetComponent<BaseObject>();
                }
            }
            throw new InvalidOperationException("none of " + string.Join(", ", names) + " is shown");
        }

        // placing: the object of the palette, Ctrl held while the level is clicked
        public static void CtrlClick(Vector3 world)
        {
            // Ctrl is held for a frame before the click, so it is down when the click lands.
            PlayerHost.SetKey(KeyCode.LeftControl, true);
            BootedGame.Frames(1);
            Click(world);
            PlayerHost.SetKey(KeyCode.LeftControl, false);
            BootedGame.Frames(2);
        }

        // Leaves the editor as a player does, with the toolbar's Exit (the save prompt answered No when the level
        // was changed), then the main menu; the process's directory back.
        public void Dispose()
        {
            try
            {
                // Leaves through the toolbar only when it is shown.
                if (DebugTools.GetLevelEditor() != null && Toolbar != null && Toolbar.isActiveDeeply())
                {
                    bool modified = DebugTools.GetLevelEditor().GetIsLevelModified();
                    Click(Toolbar, "ExitButton");
                    BootedGame.Frames(40);
                    GameObject confirmation = BootedGame.FindByName("Data_Windows_confirmation");
                    // The prompt is answered only when the level was changed and the prompt
                    // actually appeared.
                    if (modified && confirmation != null)
                    {
                        Click(confirmation.GetComponent<BaseObject>(), "Cancel_button");
                    }
                    BootedGame.Frames(30);
                }
                if (DebugTools.GetLevelEditor() != null)
                {
                    // a test that failed half way: out of the edit mode all the same
                    DebugTools.GetLevelEditor().ExitEditMode();
                }
                BootedGame.BackToMainMenu();
                BootedGame.TakeErrors();
            }
            finally
            {
                // Runs even when leaving the editor fails, so cheat mode is off and the directory
                // is restored for the next test.
                SetCheatMode(false);
                Directory.SetCurrentDirectory(myOldDirectory);
            }
        }

        internal sealed class LayerWindowView
        {
            public readonly BaseObject Window;

            public LayerWindowView(BaseObject window)
            {
                Window = window;
            }

            public NICheckbox Check(string name)
            {
                return Window.getChildByName<NICheckbox>(name);
            }

            // a selection shows the properties window instead: its Layers tab again
            private void shown()
            {
                if (!Window.isActiveDeeply())
                {
                    ShowLayers();
                }
            }

            // the layer's freeze box to the given state (a click when it differs)
            public void Freeze(int layer, bool frozen)
            {
                shown();
                // A click toggles the box, so it is clicked only when the box's state differs.
                if (Check("layer" + layer + "FreezeCheck").isChecked() != frozen)
                {
                    Click(Window, "layer" + layer + "FreezeCheck");
                }
            }

            public void MakeCurrent(int layer)
            {
                shown();
                Click(Window, "currentLayerCheckbox" + layer);
            }
        }
    }
}
