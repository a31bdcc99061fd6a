/*
 * Static hub for debug and cheat tools, keeping the level editor, animation editor, bot, debug
 * window, context menu and two debug panels in static fields. LoadLevel replaces the level editor,
 * pauses the game and loads a level asynchronously. A one-shot SceneLoadedEvent listener then puts
 * the new editor into edit mode and, for the empty level, builds a draggable, resizable test
 * window. RegisterShortcuts wires everything only in cheat mode: shortcut actions gated on the
 * game running, a right-click listener that shows the context menu outside levels, and a key
 * listener that forwards keys to the editors while paused. The remaining helpers grant or zero
 * resources, rebuild the debug panels and complete the level.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Application;
using Behaviours;
using Editor.Panels;
using EditorWindows;
using Gameplay;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.game.tutorial;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.dragdrop;
using ni.ui.std;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Game
{
    public static class DebugTools
    {
        /// <summary>
        /// Null until LoadLevel creates an editor; the scene-loaded handler and the key listener
        /// both read this field.
        /// </summary>
        private static LevelEditor levelEditor = null;
        /// <summary>
        /// Created with a null argument by CreateKeyboardEditor; it gets key presses only while the
        /// game is paused.
        /// </summary>
        private static MeshAnimationEditor animationEditor = null;
        private static readonly Str spotVisibilityShortcut = Str.create("spot.visibility.toggle");
        private static readonly Str addResourcesShortcut = Str.create("cheat.addResources");
        // Entry to the level editor (nothing else opens it): the level played, else the first level.
        private static readonly Str levelEditorShortcut = Str.create("editor.open");
        // Entry to the mesh animation editor (its window fabric is registered, nothing else opens it).
        private static readonly Str animationEditorShortcut = Str.create("editor.animation.open");
        // Entry to the auto-play bot (nothing else ticks it): LevelBot.Tick starts or stops it.
        private static readonly Str levelBotShortcut = Str.create("cheat.bot");
        // Entry to the debug settings window (nothing else opens it); a second press closes it.
        private static readonly Str debugWindowShortcut = Str.create("debug.window");
        private static readonly Str debugWindowPath = Str.create("Data/Windows/DebugWindow");
        /// <summary>
        /// Handle kept by ToggleDebugWindow; a window that is no longer alive counts as closed.
        /// </summary>
        private static DebugWindow debugWindow;
        // The debug settings as a context menu on the right button outside the levels (in a level the right button
        // cancels queued work), as the editor's own context menu (LevelEditor.OnMouseClick) opens on it in the editor.
        private static DebugContextMenu debugContextMenu;
        /// <summary>
        /// Created once with the class; the shortcut only calls Tick on this one instance.
        /// </summary>
        private static LevelBot levelBot = new LevelBot();
        /// <summary>
        /// At most one panel of each kind is kept: ShowResourcesPanel and ShowWeatherPanel destroy
        /// the previous one before creating a new one.
        /// </summary>
        private static ResourcesBalancePanel resourcesPanel;
        private static WeatherParamsPanel weatherPanel;

        /// <summary>
        /// Replaces the field without leaving edit mode on the old editor; LoadLevel calls
        /// ExitEditMode before it calls this. The flag passed in is LoadLevel's realLevel.
        /// </summary>
        public static void CreateLevelEditor(bool value)
        {
            levelEditor = new LevelEditor(value);
        }

        public static void ResetLevelEditor()
        {
            levelEditor = null;
        }

        public static void CreateKeyboardEditor()
        {
            animationEditor = new MeshAnimationEditor(null);
        }

        public static void ResetKeyboardEditor()
        {
            animationEditor = null;
        }

        /// <summary>
        /// Loads with realLevel false, so the scene-loaded handler also builds the resizable test
        /// window.
        /// </summary>
        public static void LoadEmptyLevel()
        {
            LoadLevel(Str.create("Data/Windows/Empty"), false);
        }

        public static void LoadLevel(Str levelPath)
        {
            LoadLevel(levelPath, true);
        }

        /// <summary>
        /// Sets the text of part "txt" and logs an error when part "btn5" is clicked; both parts
        /// are cast with as, so a missing part or one of the wrong type throws a
        /// NullReferenceException here.
        /// </summary>
        private class HelloPanel : MeshAnimator
        {
            protected override void onCreated()
            {
                base.onCreated();
                (getPart(Str.create("txt")) as TextObjectTMP).setText("Hello");
                (getPart(Str.create("btn5")) as ButtonControl).addListener(delegate(ButtonBaseControl _)
                {
                    Debug.LogError("работает");
                });
            }
        }

        /// <summary>
        /// Makes a 0.2 by 0.2 quad from the white-pixel resource, tinted (0,0,0,1), draggable, and
        /// placed just in front of the window at z -0.001. IgnoredChildForResize keeps it from
        /// counting toward the window's size, and onDrag receives each drag delta.
        /// </summary>
        private static MeshAnimator CreateResizeHandle(MeshAnimator window, DragDropHelper.DragDelegate onDrag)
        {
            MeshAnimator handle = AnimatorRegistry.createFromResource<MeshAnimator>(Str.create("syswhitepixel"));
            handle.IgnoredChildForResize = true;
            handle.rendererHolder.setRGBT(new Vector4(0, 0, 0, 1));
            handle.rendererHolder.updateShader();
            handle.setSequence(0, SequenceSwitchType.Normal);
            handle.IgnoredChildForResize = true;
            handle.setWindowWidth(0.2f);
            handle.setWindowHeight(0.2f);
            handle.addCollider();
            handle.enableDD(true);
            handle.setDDListeners(null, onDrag);
            window.addChild(handle, new Vector3(0, 0, -0.001f));
            return handle;
        }

        private static void LoadLevel(Str levelPath, bool realLevel)
        {
            // Declared before the lambda so the lambda can capture it and unlisten on the first
            // SceneLoadedEvent, making the handler run once per LoadLevel call.
            IListenerHolder sceneListener = null;
            sceneListener = Game2.Events.registerListener<SceneLoadedEvent>(delegate(SceneLoadedEvent loadedEvent)
            {
                sceneListener.unlisten();
                // This is the editor created further down, before loadLevelAsync, so it exists by
                // the time the scene has loaded.
                levelEditor.EnterEditMode();
                levelEditor.RebuildLevelGraph(false);
                Application.TweenManager.destroyTweens();
                TutorialManager.removeAllObjects(false);
                if (!realLevel)
                {
                    // Test window for the empty level: a multiline background sized to the window,
                    // eight drag handles for its edges and corners, a centred checkbox and a
                    // button near the top-right corner.
                    MeshAnimator window = (MeshAnimator)AnimatorRegistry.createFromResource(Str.create("_sys_"), true, false);
                    window.setSequence(window.getDefaultSequence());
                    window.DispatchChildren = true;
                    window.setName(Str.create("qwe"));
                    window._sys_setMode(MeshAnimator.Mode.Window);
                    window.transform.name = "qwe";
                    window.NeedRepack = false;
                    MeshAnimator background = AnimatorRegistry.createFromResource<MeshAnimator>(Str.create("messagebarbg2"));
                    background._sys_setMultilineUVs(new float[] {0.0f, 0.5f, 0.5f, 1.0f}, new float[] {0.0f, 0.4285714f, 0.5714286f, 1.0f});
                    background.setSequence(Str.create("idle0"));
                    background.setFrame(0);
                    background._sys_setMultilineInfo(new float[] {0.0f, 0.69f, 0.0f, 0.69f}, new float[] {0.0f, 0.6f, 0.0f, 0.6f});
                    background._sys_setMode(MeshAnimator.Mode.Multiline);
                    background.setWindowWidth(1.0f);
                    background.setWindowHeight(1.0f);
                    background.applyModifications();
                    background.IgnoredChildForResize = true;
                    window.addChild(background, new Vector3(0, 0, 0.1f));
                    // Tail layouts keep the background the same size as the window and centred on
                    // it after each layout pass.
                    window.addTailLayout(new SameSizeAs(background, window, Anchor.TOP_LEFT));
                    window.addTailLayout(new CenterCenterLayout(background, window, Anchor.CENTER));
                    // Each handle pairs a drag delegate with a layout that pins it to the window.
                    // Delegates that move the left side shift X by delta.x and shrink the width by
                    // the same amount, so the right side stays still: X 0 to 0.3 gives width 2.0
                    // to 1.7. Each delegate then calls layout and updateCollider so handles,
                    // background and collider follow the new size.
                    MeshAnimator topRightCorner = CreateResizeHandle(window, delegate(Vector3 delta)
                    {
                        float width = window.getWindowWidth();
                        window.setWindowWidth(width + delta.x);
                        float height = window.getWindowHeight();
                        window.setWindowHeight(height + (-delta.y));
                        window.layout();
                        window.updateCollider();
                    });
                    window.addTailLayout(new RightBottomLayout(topRightCorner, window, Anchor.TOP_LEFT));
                    MeshAnimator topEdge = CreateResizeHandle(window, delegate(Vector3 delta)
                    {
                        float height = window.getWindowHeight();
                        window.setWindowHeight(height + (-delta.y));
                        window.layout();
                        window.updateCollider();
                    });
                    window.addTailLayout(new CenterBottomLayout(topEdge, window, Anchor.TOP));
                    MeshAnimator topLeftCorner = CreateResizeHandle(window, delegate(Vector3 delta)
                    {
                        float width = window.getWindowWidth();
                        window.setWindowX(window.getWindowX() + delta.x);
                        window.setWindowWidth(width + (-delta.x));
                        float height = window.getWindowHeight();
                        window.setWindowHeight(height + (-delta.y));
                        window.layout();
                        window.updateCollider();
                    });
                    window.addTailLayout(new LeftBottomLayout(topLeftCorner, window, Anchor.TOP_RIGHT));
                    MeshAnimator leftEdge = CreateResizeHandle(window, delegate(Vector3 delta)
                    {
                        float width = window.getWindowWidth();
                        window.setWindowX(window.getWindowX() + delta.x);
                        window.setWindowWidth(width + (-delta.x));
                        window.layout();
                        window.updateCollider();
                    });
                    window.addTailLayout(new LeftCenterLayout(leftEdge, window, Anchor.RIGHT));
                    MeshAnimator bottomLeftCorner = CreateResizeHandle(window, delegate(Vector3 delta)
                    {
                        float width = window.getWindowWidth();
                        window.setWindowX(window.getWindowX() + delta.x);
                        window.setWindowY(window.getWindowY() - delta.y);
                        window.setWindowWidth(width + (-delta.x));
                        float height = window.getWindowHeight();
                        window.setWindowHeight(height + delta.y);
                        window.layout();
                        window.updateCollider();
                    });
                    window.addTailLayout(new LeftTopLayout(bottomLeftCorner, window, Anchor.BOTTOM_RIGHT));
                    MeshAnimator bottomEdge = CreateResizeHandle(window, delegate(Vector3 delta)
                    {
                        window.setWindowY(window.getWindowY() - delta.y);
                        float height = window.getWindowHeight();
                        window.setWindowHeight(height + delta.y);
                        window.layout();
                        window.updateCollider();
                    });
                    window.addTailLayout(new CenterTopLayout(bottomEdge, window, Anchor.BOTTOM));
                    MeshAnimator bottomRightCorner = CreateResizeHandle(window, delegate(Vector3 delta)
                    {
                        float width = window.getWindowWidth();
                        window.setWindowY(window.getWindowY() - delta.y);
                        window.setWindowWidth(width + delta.x);
                        float height = window.getWindowHeight();
                        window.setWindowHeight(height + delta.y);
                        window.layout();
                        window.updateCollider();
                    });
                    window.addTailLayout(new RightTopLayout(bottomRightCorner, window, Anchor.BOTTOM_LEFT));
                    // Right edge: only the width changes, so a delta.x of 0.3 on a 2.0-wide window
                    // gives 2.3.
                    MeshAnimator rightEdge = CreateResizeHandle(window, delegate(Vector3 delta)
                    {
                        float width = window.getWindowWidth();
                        window.setWindowWidth(width + delta.x);
                        window.layout();
                        window.updateCollider();
                    });
                    window.addTailLayout(new RightCenterLayout(rightEdge, window, Anchor.LEFT));
                    // The checkbox and button are added with addLayout rather than addTailLayout;
                    // the button is offset by -0.2 on each axis from the top-right corner.
                    CheckboxControl checkbox = AnimatorRegistry.createFromResource<CheckboxControl>(Str.create("rcheck1"));
                    checkbox.initialize();
                    window.addChild(checkbox, new Vector3(0, 0, -0.001f));
                    window.addLayout(new CenterCenterLayout(checkbox, window, Anchor.CENTER));
                    ButtonControl button = AnimatorRegistry.createFromResource<ButtonControl>(Str.create("rsmallbtn12"));
                    button.initialize();
                    window.addChild(button, new Vector3(0, 0, -0.001f));
                    window.addLayout(new RightTopLayout(button, window, Anchor.TOP_RIGHT, -0.2f, -0.2f));
                    // The start size is 2 by 1, and layout runs before addCollider so the collider
                    // is built for the laid-out size.
                    window.setWindowWidth(2.0f);
                    window.setWindowHeight(1.0f);
                    window.layout();
                    window.addCollider();
                    window.enableDD(true);
                    // Dragging the body moves the window by changing its transform position, while
                    // the handles change its window size and X/Y.
                    window.setDDListeners(null, delegate(Vector3 delta)
                    {
                        window.TransformDataComponent.PosX += delta.x;
                        window.TransformDataComponent.PosY += delta.y;
                        window.TransformDataComponent.ApplyTransform();
                    });
                    Game2.Windows.addWindow(window, WindowType.HUD);
                    // Depth is set after the window is registered as HUD, at the layer depth for
                    // (-1, 0) plus 900, then applied.
                    window.TransformDataComponent.PosZ = TransformComponent.ComputeLayerDepth(-1, 0f) + 900;
                    window.TransformDataComponent.ApplyTransform();
                }
            });
            // Before loading: darken mode is turned off and the editor's temporary level folder
            // under DataPath is deleted with its contents.
            TutorialManager.isDarkenMode = false;
            string tempLevelPath = Game2.DataPath() + "/editor/tempLevel";
            if (Directory.Exists(tempLevelPath))
            {
                Directory.Delete(tempLevelPath, true);
            }
            // The old editor leaves edit mode before being dropped, so only the new editor enters
            // it on load.
            if (levelEditor != null)
            {
                levelEditor.ExitEditMode();
                ResetLevelEditor();
            }
            // Must come before loadLevelAsync, because the scene-loaded handler uses levelEditor.
            CreateLevelEditor(realLevel);
            Game2.LoadRegistries(false);
            // While paused, shortcuts gated on the game running do nothing, and key presses are
            // forwarded to the editors.
            Game2.IsPaused(true);
            Game2.Levels.loadLevelAsync(levelPath);
        }

        public static void RegisterShortcuts()
        {
            // Outside cheat mode no shortcuts, window fabric or listeners are registered.
            if (Configuration.GetCheatMode())
            {
                Game2.Shortcuts.registerShortcutAction(spotVisibilityShortcut, () => SpotManager.showSpots(!SpotManager.isSpotsVisible()), () => !Game2.IsPaused());
                Game2.Shortcuts.registerShortcutAction(addResourcesShortcut, () => GiveCheatResources(true), () => !Game2.IsPaused());
                // Uses the current level number when in a level with a level object and a number
                // above 0, else 1, padded to three digits: level 7 loads "Data/Levels/level007"
                // and level 123 loads "level123".
                Game2.Shortcuts.registerShortcutAction(levelEditorShortcut, () => LoadLevel(Str.create("Data/Levels/level" + (LevelManager.InLevel && LevelObject.getLevelObject() != null && LevelObject.getLevelObject().getLevelNum() > 0 ? LevelObject.getLevelObject().getLevelNum() : 1).ToString("D3"))), () => !Game2.IsPaused());
                Game2.Windows.registerWindowFabric(MeshAnimatorEditorWindow.EditorWindowId, new EditorObjectFabric());
                Game2.Shortcuts.registerShortcutAction(animationEditorShortcut, () => Game2.Windows.openWindow<MeshAnimatorEditorWindow>(MeshAnimatorEditorWindow.EditorWindowId, WindowType.Popup), () => !Game2.IsPaused());
                Game2.Shortcuts.registerShortcutAction(levelBotShortcut, () => levelBot.Tick(), () => !Game2.IsPaused());
                // Registered with no condition, unlike the other shortcuts, which all require the
                // game not to be paused.
                Game2.Shortcuts.registerShortcutAction(debugWindowShortcut, ToggleDebugWindow, null);
                // Any click that is not a left-button click opens the menu, only while the game
                // runs and no level object exists.
                Game2.Events.registerListener<MouseClickEvent>(delegate(MouseClickEvent clickEvent)
                {
                    if (!clickEvent.isLeftButtonClick && !Game2.IsPaused() && LevelObject.getLevelObject() == null)
                    {
                        ShowDebugContextMenu();
                    }
                });
                // Keys reach the editors only while paused, and both the level editor and the
                // animation editor can get the same key.
                Game2.Events.registerListener<KeyDownEvent>(delegate(KeyDownEvent keyEvent)
                {
                    if (Game2.IsPaused())
                    {
                        if (levelEditor != null)
                        {
                            levelEditor.HandleEditorKeyDown(keyEvent);
                        }
                        if (animationEditor != null)
                        {
                            animationEditor.OnKeyDown(keyEvent);
                        }
                    }
                });
            }
        }

        private static void ToggleDebugWindow()
        {
            // A second press destroys the window; if it was closed some other way, isAlive is
            // false and a new one opens.
            if (debugWindow != null && debugWindow.isAlive())
            {
                debugWindow.destroy();
                debugWindow = null;
                return;
            }
            debugWindow = Game2.Windows.openWindow<DebugWindow>(debugWindowPath, WindowType.Popup);
        }

        private static void ShowDebugContextMenu()
        {
            // Created once, parked, laid out and left inactive; later calls reuse this instance.
            if (debugContextMenu == null)
            {
                debugContextMenu = BaseObject.createObject<DebugContextMenu>(null, true);
                Game2.ParkObject(debugContextMenu);
                debugContextMenu.layout();
                debugContextMenu.setActive(false);
            }
            // An already open menu stays where it is, and the call does nothing.
            if (debugContextMenu.isActive())
            {
                return;
            }
            debugContextMenu.setActive(true);
            Game2.Windows.addWindow(debugContextMenu, WindowType.SystemTopNoModal);
            // The cursor is converted from screen to world space through the game camera, and the
            // menu keeps its own z.
            Vector3 mousePosition = Game2.GameCamera().ScreenToWorldPoint(WindowManager.getMousePoint());
            debugContextMenu.transform.position = new Vector3(mousePosition.x, mousePosition.y, debugContextMenu.transform.position.z);
        }

        public static LevelEditor GetLevelEditor()
        {
            return levelEditor;
        }

        public static MeshAnimationEditor GetKeyboardEditor()
        {
            return animationEditor;
        }

        public static void ShowResourcesPanel()
        {
            // Any error while destroying the old panel is swallowed, so a stale reference does not
            // stop a new panel being created, aligned top-left and put under the canvas.
            GameObject canvas = UIHelper.getOrCreateCanvas();
            if (resourcesPanel != null)
            {
                try
                {
                    BaseObject.destroy(resourcesPanel.gameObject);
                }
                catch (Exception)
                {
                }
            }
            resourcesPanel = ResourcesBalancePanel.create();
            resourcesPanel.setAlignment(AlignmentStd.TopLeft);
            TransformUtils.SetParent(canvas, resourcesPanel.gameObject, false);
        }

        public static void ShowWeatherPanel()
        {
            GameObject canvas = UIHelper.getOrCreateCanvas();
            if (weatherPanel != null)
            {
                try
                {
                    BaseObject.destroy(weatherPanel.gameObject);
                }
                catch (Exception)
                {
                }
            }
            weatherPanel = WeatherParamsPanel.create();
            weatherPanel.setAlignment(AlignmentStd.TopLeft);
            TransformUtils.SetParent(canvas, weatherPanel.gameObject, false);
        }

        /// <summary>
        /// Does nothing outside a level. Adds 1000 to each resource variable; with addWorkers it
        /// registers 20 workers and fires an event carrying the new count at base.
        /// </summary>
        public static void GiveCheatResources(bool addWorkers = true)
        {
            if (LevelManager.InLevel)
            {
                foreach (CalcVarBase resource in Game2.MainLogic.getVariables(SystemStrings.str_resource))
                {
                    resource.inc(1000);
                }
                if (addWorkers)
                {
                    UnitWorkQueue.registerWorkersAmount(SystemStrings.str_worker, 20);
                    Game2.Events.fireEvent(new WorkersAmountAtBaseChangedEvent(SystemStrings.str_worker, UnitWorkQueue.getWorkersAtBaseCount(SystemStrings.str_worker)));
                }
            }
        }

        /// <summary>
        /// Does nothing outside a level; sets each resource variable to 0 and fires no event.
        /// </summary>
        public static void ZeroResources()
        {
            if (LevelManager.InLevel)
            {
                foreach (CalcVarBase resource in Game2.MainLogic.getVariables(SystemStrings.str_resource))
                {
                    resource.setValue(0);
                }
            }
        }

        private static void ToggleShowUI()
        {
            Game2.GetBootManager().toggleShowUI();
        }

        /// <summary>
        /// Needs a current level object, since it is dereferenced without a check; the completion
        /// trigger fires only while the level is not yet completed, so repeated calls do not fire
        /// it again.
        /// </summary>
        public static void CompleteLevel()
        {
            if (!LevelObject.getLevelObject().isCompleted())
            {
                Game2.Events.fireEvent(new TriggerCompletedEvent("levelCompleted", null));
            }
        }

        /// <summary>
        /// Hands the work to the boot manager's prepareGameResourcesInformation.
        /// </summary>
        public static void updateGameData()
        {
            Game2.GetBootManager().prepareGameResourcesInformation();
        }
    }
}
