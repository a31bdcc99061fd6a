/*
 * Runs the in-game level editor. It creates a shared right-click menu and registers keyboard
 * shortcuts once per process, then listens for mouse clicks, rubber-band selection, dot selection
 * and scene loads. Edits such as moving, duplicating, copy and paste, layer changes and deletion
 * go through SelectionManager and the EELevelObject, and most of them end in RebuildLevelGraph.
 * That method writes the level as JSON into a numbered temp folder and pushes the folder id onto
 * the undo history; Undo and Redo reload such a snapshot and re-enter edit mode on the next
 * SceneLoadedEvent. An entity's dots are shown as Spot objects named after the dot id, and each
 * spot is decorated according to the dot's data. The static shortcut delegates reach the current
 * editor through DebugTools.GetLevelEditor() and the static EditorWindow.
 */
using Game;
using ni.ui.controls;
using ni.events;
using System.Collections.Generic;
using ni.ui;
using ni.animation;
using ni.animation.mesh;
using ni.utils.math;
using ni.game.based;
using ni.camera;
using ni.ui.dragdrop;
using ni.ui.shortcuts;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.spots;
using ni.utils.debug.gizmos;
using ni.utils.str;
using UnityEngine;
using ni.ui.borders;
using ni.serialization;
using ni.manuscript;
using System.IO;
using App.Trees;
using Application;
using Behaviours;
using Callbacks;
using Editor.Panels;
using EditorEvents;
using EditorWindows;
using Resources;

namespace Gameplay
{
	/// <summary>
	/// Per-editor state (zoom, drag flags, the spot list, modified and locked flags) lives in
	/// instance fields. State that must outlive one editor is static: the clipboard, the context
	/// menu, the undo and redo history, and the shortcut flag.
	/// </summary>
	public class LevelEditor : DestroyHook, ISpotGrid
	{
		/// <summary>
		/// Holds entities taken out of the level by CopySelection and parented under the hidden
		/// clipboard holder. PasteClipboard clones them on each paste, so the contents stay for
		/// repeated pastes and survive editor recreation.
		/// </summary>
		private static readonly IndexedList <GameEntity> clipboard = new IndexedList <GameEntity>(8);

		/// <summary>
		/// Created once in EnterEditMode's paused branch and reused afterwards. Shortcuts, click
		/// handlers and dot handlers call it directly, so that branch must have run before any of
		/// them fire.
		/// </summary>
		public static EditorMainWindow EditorWindow;
		private MeshAnimator animationPreview;
		private BorderTiled border;
		/// <summary>
		/// Set by the DotSelectedEvent listener and cleared by ClearSelectedDot. When it is set,
		/// Delete with a single selected entity acts on the dot instead of deleting entities.
		/// </summary>
		public ni.game.spots.Dot selectedDot;
		/// <summary>
		/// Spots shown for dots. Each spot's name is its dot's myId as a string, and RemoveSpot,
		/// FindSpotForDot and SelectDot match on that name with a linear scan.
		/// </summary>
		private readonly IndexedList <ni.game.based.Spot> spots = new IndexedList <ni.game.based.Spot>(8);

		/// <summary>
		/// Reset to true by every EnterEditMode. While it is false, SaveLevel returns without
		/// writing and Ctrl+S opens an info window instead.
		/// </summary>
		public bool canSave = true;

		/// <summary>
		/// These action ids are bound to the zoom and view-reset delegates in RegisterShortcuts.
		/// </summary>
		private static readonly Str ZoomOutAction = Str.create ("camera.zoom.out");
		private static readonly Str ZoomInAction = Str.create ("camera.zoom.in");
		private static readonly Str ResetPositionAction = Str.create ("editor.original.level.position");
		private static BaseObject clipboardHolder;
		/// <summary>
		/// When true, the canEdit predicate, the zoom and reset predicates, the click handler, the
		/// rubber-band handler and the dot-selected listener all do nothing.
		/// </summary>
		public static bool isInputBlocked = false;
		public static bool isEditMode = true;
		public static RubberBand rubberBand;
		private static ObjectContextMenu contextMenu;
		/// <summary>
		/// Makes RegisterShortcuts run once per process, even though every editor constructor calls
		/// it.
		/// </summary>
		private static bool shortcutsRegistered = false;
		/// <summary>
		/// Uniform X/Y scale applied to the level object. PlaceEntity and the drag handler divide
		/// world offsets by it to get level-local units: at zoom 0.5, a drag of 1 world unit moves
		/// an entity by 2.
		/// </summary>
		private float zoom = 1;

		private bool isLevelModified = false;
		private bool isLocked = false;
		/// <summary>
		/// Set when an Alt-drag has already duplicated the selection, so the clones are made only
		/// once per drag. The drag-end delegate clears it.
		/// </summary>
		private bool isDuplicatingOnDrag;
		/// <summary>
		/// True between the drag-start and drag-end delegates; SelectDot ignores clicks while it is
		/// set.
		/// </summary>
		private bool isDragging;
		/// <summary>
		/// Set through SetPickingMode. The entity click delegate checks it so that selection does
		/// not change while picking.
		/// </summary>
		private bool isPickingMode;
		/// <summary>
		/// During a duplicating drag, holds the last offset received, so that only the difference
		/// is applied on each move.
		/// </summary>
		private Vector3 lastDragOffset = Vector3.zero;

		/// <summary>
		/// The context menu is static: the first editor builds it, parks it and hides it, and later
		/// editors reuse it. Listener setup runs for every instance.
		/// </summary>
		public LevelEditor (bool editMode) : base(null)
		{
			isEditMode = editMode;
			if (contextMenu == null)
			{
				contextMenu = BaseObject.createObject <ObjectContextMenu>(null, true);
				Game2.ParkObject(contextMenu);
				// Each checkbox starts from its LevelEditorConfig value (default false) and writes
				// its new state back when toggled. CreateSpotForDot and AttachSelector read these
				// keys the next time spots are built.
				contextMenu.addCheckboxItem("Show Selectors", LevelEditorConfig.GetBool("ShowSelectorsCheckbox", false), delegate(ButtonBaseControl control) {
					LevelEditorConfig.SetBool("ShowSelectorsCheckbox", ((CheckboxControl)control).isChecked(), true);
				});
				contextMenu.addCheckboxItem("Show dots", LevelEditorConfig.GetBool("ShowDotsCheckbox", false), delegate(ButtonBaseControl control) {
					LevelEditorConfig.SetBool("ShowDotsCheckbox", ((CheckboxControl)control).isChecked(), true);
				});
				contextMenu.addCheckboxItem("Show hover hotzone", LevelEditorConfig.GetBool("ShowHoverHotzone", false), delegate(ButtonBaseControl control) {
					LevelEditorConfig.SetBool("ShowHoverHotzone", ((CheckboxControl)control).isChecked(), true);
				});
				contextMenu.layout();
				contextMenu.setActive(false);
			}

			// Does nothing after the first editor, because of the shortcutsRegistered flag.
			RegisterShortcuts();
			// The holders are kept in locals so that the delegate passed to addHandler below can
			// unlisten each one.
			IListenerHolder clickListener = Game2.Events.registerListener<MouseClickEvent>(OnMouseClick);
			LayerManager.RefreshLayers();
			// After a scene loads while the game is paused, the technical UI preview is shown or
			// hidden by the ShowTechnicalUI config (default true) on whichever editor DebugTools
			// returns.
			IListenerHolder sceneListener = Game2.Events.registerListener<SceneLoadedEvent>(delegate(SceneLoadedEvent e) {
				if (Game2.IsPaused())
				{
					DebugTools.GetLevelEditor().SetAnimationPreviewActive(LevelEditorConfig.GetBool("ShowTechnicalUI", true));
				}
			});
			IListenerHolder rubberBandListener = Game2.Events.registerListener<RubberBandSelectionEvent>(OnRubberBandSelection);
			// Only acts while paused and not blocked. It stores the dot on the current editor and
			// opens the ObjectInfo panel, which can then read selectedDot.
			IListenerHolder dotSelectedListener = Game2.Events.registerListener<DotSelectedEvent>(delegate(DotSelectedEvent e) {
				if (!Game2.IsPaused() || isInputBlocked)
					return;

				DebugTools.GetLevelEditor().selectedDot = e.dot;
				EditorWindow.SetAdditionalWindow(WindowKind.ObjectInfo);
				EditorWindow.RefreshWindows();
			});
			// Unlistens the four listeners registered in this constructor. The
			// SelectionChangedEvent listener from RegisterShortcuts is static and is not part of
			// this set.
			addHandler(delegate() {
				sceneListener.unlisten();
				dotSelectedListener.unlisten();
				rubberBandListener.unlisten();
				clickListener.unlisten();
			}, null);
		}

		/// <summary>
		/// isLevelModified is set true by dot drops and by RebuildLevelGraph(true), and cleared at
		/// the start of SaveLevel.
		/// </summary>
		public bool GetIsLevelModified()
		{
			return isLevelModified;
		}

		public void SetIsLevelModified (bool l)
		{
			isLevelModified = l;
		}

		public bool GetIsLocked()
		{
			return isLocked;
		}

		public void SetIsLocked (bool l)
		{
			isLocked = l;
		}

		/// <summary>
		/// The delegates registered here do not capture an editor instance. They look up
		/// DebugTools.GetLevelEditor() and the static EditorWindow when they run, so they act on
		/// whichever editor is current.
		/// </summary>
		private static void RegisterShortcuts()
		{
			if (shortcutsRegistered)
				return;
			shortcutsRegistered = true;
			// Static and never unlistened. It refreshes the panels on every selection change,
			// using the event's IsSelected as the flag that forces the ObjectInfo panel.
			Game2.Events.registerListener<SelectionChangedEvent> (delegate(SelectionChangedEvent e) {
				UpdateSelectionUI(e.IsSelected);
			});
			// Shared gate for editing shortcuts: the game must be paused, input not blocked,
			// DevMode off, and at least one entity selected.
			BoolDelegate canEdit = delegate() {
				if (isInputBlocked || Game2.DevMode || !Game2.IsPaused())
					return false;
				if (SelectionManager.GetCount() == 0)
					return false;
				return true;
			};
			// Each arrow key is registered three times with different boolean flags. This set
			// calls DuplicateSelection with a 0.1-unit offset in the arrow's direction, which
			// refreshes the UI and records a snapshot.
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.LeftArrow, Str.create("editor.clone.left"), false, true, false, delegate() {
				DebugTools.GetLevelEditor().DuplicateSelection(new Vector2(-0.1f, 0.0f), true, true);
			}, canEdit, false, null));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.RightArrow, Str.create("editor.clone.right"), false, true, false, delegate() {
				DebugTools.GetLevelEditor().DuplicateSelection(new Vector2(0.1f, 0.0f), true, true);
			}, canEdit, false, null));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.UpArrow, Str.create("editor.clone.up"), false, true, false, delegate() {
				DebugTools.GetLevelEditor().DuplicateSelection(new Vector2(0.0f, 0.1f), true, true);
			}, canEdit, false, null));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.DownArrow, Str.create("editor.clone.down"), false, true, false, delegate() {
				DebugTools.GetLevelEditor().DuplicateSelection(new Vector2(0.0f, -0.1f), true, true);
			}, canEdit, false, null));

			// Moves only the entity from SelectionManager.GetSingle(). MoveEntity with true
			// multiplies the step by 10, so -0.01 becomes a 0.1-unit move. The trailing delegate
			// records a snapshot through RebuildLevelGraph.
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.LeftArrow, Str.create("editor.move.shift.left"), false, false, true, delegate() {
				EntityHandle ent = SelectionManager.GetSingle();
				DebugTools.GetLevelEditor().MoveEntity(ent, true, -0.01f, 0f);
				EditorWindow.updateTransformProperty();
			}, canEdit, true, delegate {
				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.RightArrow, Str.create("editor.move.shift.right"), false, false, true, delegate() {
				EntityHandle ent = SelectionManager.GetSingle();
				DebugTools.GetLevelEditor().MoveEntity(ent, true, 0.01f, 0f);
				EditorWindow.updateTransformProperty();
			}, canEdit, true, delegate {
				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.UpArrow, Str.create("editor.move.shift.up"), false, false, true, delegate() {
				EntityHandle ent = SelectionManager.GetSingle();
				DebugTools.GetLevelEditor().MoveEntity(ent, true, 0.0f, 0.01f);
				EditorWindow.updateTransformProperty();
			}, canEdit, true, delegate {
				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.DownArrow, Str.create("editor.move.shift.down"), false, false, true, delegate() {
				EntityHandle ent = SelectionManager.GetSingle();
				DebugTools.GetLevelEditor().MoveEntity(ent, true, 0.0f, -0.01f);
				EditorWindow.updateTransformProperty();
			}, canEdit, true, delegate {
				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}));

			// Same as the set above, but with false, so each press moves the single selected
			// entity by 0.01 units.
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.LeftArrow, Str.create("editor.move.left"), false, false, false, delegate() {
				EntityHandle ent = SelectionManager.GetSingle();
				DebugTools.GetLevelEditor().MoveEntity(ent, false, -0.01f, 0f);
				EditorWindow.updateTransformProperty();
			}, canEdit, true, delegate {
				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.RightArrow, Str.create("editor.move.right"), false, false, false, delegate() {
				EntityHandle ent = SelectionManager.GetSingle();
				DebugTools.GetLevelEditor().MoveEntity(ent, false, 0.01f, 0f);
				EditorWindow.updateTransformProperty();
			}, canEdit, true, delegate {
				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.UpArrow, Str.create("editor.move.up"), false, false, false, delegate() {
				EntityHandle ent = SelectionManager.GetSingle();
				DebugTools.GetLevelEditor().MoveEntity(ent, false, 0.0f, 0.01f);
				EditorWindow.updateTransformProperty();
			}, canEdit, true, delegate {
				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}));
			Game2.Shortcuts.addShortcut(new Shortcut(KeyCode.DownArrow, Str.create("editor.move.down"), false, false, false, delegate() {
				EntityHandle ent = SelectionManager.GetSingle();
				DebugTools.GetLevelEditor().MoveEntity(ent, false, 0.0f, -0.01f);
				EditorWindow.updateTransformProperty();
			}, canEdit, true, delegate {
				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}));

			// Works only while the Layers panel is active. It swaps the current layer with the one
			// below, makes that layer current and records a snapshot; at layer 0 nothing happens.
			Game2.Shortcuts.registerShortcutAction(Str.create("editor.swaplayer.down"), delegate() {
				if (EditorWindow.GetActiveWindowType() == WindowKind.Layers)
				{
					EELevelObject level = (EELevelObject)LevelObject.getLevelObject();
					int layer = LayerManager.GetCurrentLayer();

					if (layer > 0)
					{
						level.swapLayers(layer, layer - 1);
						LayerManager.SetCurrentLayer(layer - 1, true);
						DebugTools.GetLevelEditor().RebuildLevelGraph(true);
					}
				}
			}, null, false);

			// Copies the selection into a new list, so removing entries does not touch
			// SelectionManager's list. Entities whose NameComponent type name is "Spot" are
			// dropped, and if none remain no window opens.
			Game2.Shortcuts.registerShortcutAction(Str.create("part.add"), delegate()
			{
				List <GameEntity> entities = new List <GameEntity>(10);
				entities.AddRange(SelectionManager.GetAll());
				for (int i = entities.Count - 1; i >= 0; i--)
				{
					if (entities[i].a<NameComponent>(NameComponent.TypeId).TypeName() == Str.create("Spot"))
					{
						entities.RemoveAt(i);
					}
				}

				if (entities.Count == 0)
					return;

				// Opens a confirmation window with a text field; its action delegate turns the
				// remaining entities into a composite animation named by the entered text.
				EditBoxConfirmationWindow ecw = Game2.Windows.openWindowWithFog<EditBoxConfirmationWindow>(Str.create("Data/Windows/ConfirmationWithField"), WindowType.System, null);
				ecw.setFirstText("Имя нового объекта");
				ecw.setActionButtonText("%YES_BTN%");
				ecw.setCancelButtonText("%NO_BTN%");

				ecw.setActionDelegate(delegate
				{
					// The text is read before the window is destroyed, because it comes from the
					// window's own field.
					string val = ecw.getTextFieldValue();

					ecw.destroy();

					DebugTools.GetLevelEditor().CreateCompositeAnimation(entities, val);
				});
			}, null, false);

			// The upper bound is the last layer index: with 10 layers, layer 9 cannot move up.
			Game2.Shortcuts.registerShortcutAction(Str.create("editor.swaplayer.up"), delegate() {
				if (EditorWindow.GetActiveWindowType() == WindowKind.Layers)
				{
					EELevelObject level = (EELevelObject)LevelObject.getLevelObject();
					int layer = LayerManager.GetCurrentLayer();

					if (layer < Configuration.GetLayersNumber() - 1)
					{
						level.swapLayers(layer, layer + 1);
						LayerManager.SetCurrentLayer(layer + 1, true);
						DebugTools.GetLevelEditor().RebuildLevelGraph(true);
					}
				}
			}, null, false);

			// Saves, then leaves edit mode (which unpauses and destroys the editor), and finally
			// asynchronously loads the previous state path.
			Game2.Shortcuts.registerShortcutAction(Str.create("save.level"), delegate() {
				LevelEditor editor = DebugTools.GetLevelEditor();
				editor.SaveLevel(null);
				editor.ExitEditMode();
				Game2.Levels.loadLevelAsync(Game2.Levels.getPreviousStatePath(), 0, true, false);
			}, null, false);

			// Each selected entity moves up one step within its layer separately. The top and
			// bottom actions below pass the whole list in one call.
			Game2.Shortcuts.registerShortcutAction(Str.create("editor.move.upinlayer"), delegate() {
				List <GameEntity> entities = SelectionManager.GetAll();

				EELevelObject level = (EELevelObject)LevelObject.getLevelObject();

				for (int i = 0; i < entities.Count; i++)
				{
					level.moveEntityUpOnLayer(entities[i]);
				}

				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}, canEdit, false);

			Game2.Shortcuts.registerShortcutAction(Str.create("editor.move.topinlayer"), delegate() {
				List <GameEntity> entities = SelectionManager.GetAll();

				EELevelObject level = (EELevelObject)LevelObject.getLevelObject();

				level.moveEntityTopOnLayer(entities);

				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}, canEdit, false);

			Game2.Shortcuts.registerShortcutAction(Str.create("editor.move.bottominlayer"), delegate() {
				List <GameEntity> entities = SelectionManager.GetAll();

				EELevelObject level = (EELevelObject)LevelObject.getLevelObject();

				level.moveEntityBottomOnLayer(entities);

				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}, canEdit, false);

			Game2.Shortcuts.registerShortcutAction(Str.create("editor.move.downinlayer"), delegate() {
				List <GameEntity> entities = SelectionManager.GetAll();

				EELevelObject level = (EELevelObject)LevelObject.getLevelObject();

				for (int i = 0; i < entities.Count; i++)
				{
					level.moveEntityDownOnLayer(entities[i]);
				}

				DebugTools.GetLevelEditor().RebuildLevelGraph(true);
			}, canEdit, false);

			// Resets the zoom to 1 and moves the level back to X/Y zero while keeping its Z.
			Game2.Shortcuts.registerShortcutAction(ResetPositionAction, delegate() {
				LevelEditor editor = DebugTools.GetLevelEditor();

				editor.zoom = 1f;

				LevelObject.getLevelObject().transform.localScale = new Vector3(editor.zoom, editor.zoom, 1f);
				LevelObject.getLevelObject().transform.localPosition = new Vector3(0, 0, LevelObject.getLevelObject().transform.localPosition.z);
			}, delegate() {
				return Game2.IsPaused() && !isInputBlocked;
			}, true);

			// The zoom drops by 0.05 and is clamped at 0.05, so 0.08 becomes 0.05 rather than
			// 0.03. The new scale is applied, and a buildGraph job is handed to UpdateLoop.A.
			Game2.Shortcuts.registerShortcutAction(ZoomOutAction, delegate() {
				LevelEditor editor = DebugTools.GetLevelEditor();

				editor.zoom -= 0.05f;
				if (editor.zoom < 0.05f)
				{
					editor.zoom = 0.05f;
				}

				LevelObject.getLevelObject().transform.localScale = new Vector3(editor.zoom, editor.zoom, 1f);
				Game2.UpdateLoop.A(0, delegate() {
					((EELevelObject)LevelObject.getLevelObject()).buildGraph();
				}, "BuildGraphJob", false, 0);
			}, delegate() {
				return Game2.IsPaused() && !isInputBlocked;
			}, true);

			// Zoom in adds 0.05 with no upper limit.
			Game2.Shortcuts.registerShortcutAction(ZoomInAction, delegate() {
				LevelEditor editor = DebugTools.GetLevelEditor();

				editor.zoom += 0.05f;

				LevelObject.getLevelObject().transform.localScale = new Vector3(editor.zoom, editor.zoom, 1f);
				Game2.UpdateLoop.A(0, delegate() {
					((EELevelObject) LevelObject.getLevelObject()).buildGraph();
				}, "BuildGraphJob", false, 0);
			}, delegate() {
				bool result = Game2.IsPaused() && !isInputBlocked;
				return result;
			}, true);
		}

		/// <summary>
		/// The preview is built once, on the first activation: it uses the technical UI sprite at
		/// 0.3 alpha and becomes a child of the level at Z -300. Later calls only toggle it, and
		/// deactivating before it exists does nothing.
		/// </summary>
		public void SetAnimationPreviewActive (bool l)
		{
			if (l)
			{
				if (animationPreview == null)
				{
					animationPreview = (MeshAnimator)AnimatorRegistry.createFromResource(Configuration.GetDebugTechnicalUISprite(), false, false, false);
					animationPreview.rendererHolder.setAlpha(0.3f);
					animationPreview.rendererHolder.updateShader();
					animationPreview.setSequence(0, SequenceSwitchType.Normal);
					LevelObject.getLevelObject().addChild(animationPreview, default(Vector3), false);

					animationPreview.transform.localPosition = new Vector3 (0, 0, -300);
				}
			}

			// Toggles only while the preview object still reports isAlive().
			if (animationPreview != null && animationPreview.isAlive())
			{
				animationPreview.setActive(l);
			}
		}

		/// <summary>
		/// The border is created once, on the first show. It is parented to the level at Z -300
		/// before initialize, and later calls only show or hide it.
		/// </summary>
		public void SetBorderVisible (bool l)
		{
			if (l)
			{
				if (border == null)
				{
					border = BaseObject.createObject <BorderTiled>(null, false);
					border.name = "EditorBorder";
					LevelObject.getLevelObject().addChild(border, new Vector3(0, 0, -300), false);
					border.initialize(Configuration.GetBorderResName(), null, null);
				}

				border.show();
			}
			else if (border != null)
			{
				border.hide();
			}
		}

		/// <summary>
		/// Created lazily and parked once. Clipboard entities are parented under it while they are
		/// out of the level.
		/// </summary>
		private static BaseObject GetClipboardHolder()
		{
			if (clipboardHolder == null)
			{
				clipboardHolder = BaseObject.createObject <BaseObject>(null, true);
				clipboardHolder.name = "LevelEditorClipboardHolder";
				Game2.ParkObject(clipboardHolder);
			}

			return clipboardHolder;
		}

		/// <summary>
		/// Copy works in stages. The selection is duplicated in place, so the clones become the
		/// selection and the originals stay in the level. The clones are then removed from the
		/// level, deactivated and parented under the holder. For example, copying entities A and B
		/// leaves A and B in the scene and puts hidden clones A' and B' in the clipboard.
		/// </summary>
		private void CopySelection() {
			// Entities left from the previous copy that are still alive are passed to
			// Game2.Tweener.a before the clipboard list is cleared.
			for (int i = 0; i < clipboard.A(); i++)
			{
				GameEntity entity = clipboard.b(i);
				if (entity.isAlive()) {
					Game2.Tweener.a((EntityHandle)entity);
				}
			}

	        // No UI update and no snapshot here; the clones only need to exist and be selected so
	        // the loop below can move them.
	        DuplicateSelection(Vector2.zero, false, false);

			EELevelObject level = (EELevelObject)LevelObject.getLevelObject();
			clipboard.b();
			// At this point GetAll returns the clones made by DuplicateSelection.
			List <GameEntity> entities = SelectionManager.GetAll();

			for (int i = 0; i < entities.Count; i++)
			{
				GameEntity entity = entities[i];

				TransformComponent transform = entity.a<TransformComponent> (TransformComponent.TransformComponentTypeId);

				// Entities without a TransformComponent are skipped: they stay in the level and do
				// not enter the clipboard.
				if (transform != null)
				{
					clipboard.b(entity);
					level.removeEntity (entity);

					transform.Target().setActive(false);
					// Reparented at the entity's current position, so a paste with zero offset
					// puts the clone back where it was copied from.
					GetClipboardHolder().addChild(transform.Target(), transform.GetPosition(), false);
				}
			}

			SelectionManager.DeselectAll(this, false);
		}

        /// <summary>
        /// Every paste makes fresh clones with zero offset and leaves the clipboard entities in
        /// place, so pasting twice stacks two copies. Clones go to the current layer rather than
        /// the layer they came from.
        /// </summary>
        private void PasteClipboard()
		{
			SelectionManager.DeselectAll(this, false);

			EELevelObject level = (EELevelObject)LevelObject.getLevelObject();
			for (int i = 0; i < clipboard.A(); i++)
			{
				GameEntity entity = ObjectInteractionHelper.CloneWithOffset(clipboard.b(i), default(Vector2));
				SetupEntityInteraction(entity);
				level.addEntity(LayerManager.GetCurrentLayer(), entity);
				SelectionManager.Select(entity, this, false, false);

				TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);

				// Clipboard entities are inactive, so each clone is activated explicitly.
				if (transform != null) transform.Target().setActive(true);
			}
			UpdateSelectionUI(false);

			// Records a snapshot, then hands a separate buildGraph job to UpdateLoop.A.
			RebuildLevelGraph(true);
			Game2.UpdateLoop.A(0, delegate()
			{
				level.buildGraph();
			}, "buildGraph", false, 0);
		}

		/// <summary>
		/// Checks run in a fixed order. Dot delete, dot insert, copy and paste return early; the
		/// layer keys, per-entity keys and entity delete can all run for the same key press.
		/// Nothing runs in DevMode.
		/// </summary>
		private void HandleKeyDown (KeyDownEvent l)
		{
			if (Game2.DevMode)
				return;

			EntityHandle e = SelectionManager.GetSingle();
			// Delete with one selected entity and a selected dot removes the dot's spot, hands the
			// dot to the entity's DotManager.AddDot and clears the dot selection. Because of the
			// return, the entity itself is not deleted.
			if (l.myKeyCode == KeyCode.Delete && e != null && selectedDot != null)
			{
				RemoveSpot(selectedDot);
				e.a<DotManager>(DotManager.TypeId).AddDot(selectedDot);
				ClearSelectedDot();
				EditorWindow.RefreshWindows();
				RebuildLevelGraph(true);

				return;
			}

			if (l.myKeyCode == KeyCode.Insert || ((Game2.Windows.isAnyControlPressed()) && (l.myKeyCode == KeyCode.I)))
			{
				if (e != null)
				{
					DotManager ds = e.a<DotManager>(DotManager.TypeId);
					if (ds != null)
					{
						ni.game.spots.Dot dot = new ni.game.spots.Dot();
						dot.myId = Game2.GetTimeNanos();
						NameComponent v = e.a<NameComponent>(NameComponent.TypeId);
						dot.myOwner = v.TypeName();
						ds.RemoveDot(dot);
						CreateSpotForDot(e, dot);
						dot.myIsLocalDot = true;

						DotManager.CreateLocalDot(dot);
						SelectDot(dot);

						RebuildLevelGraph(true);
						return;
					}
				}
			}

			// Ctrl+C needs a selection. Ctrl+V below has no such check; with an empty clipboard it
			// only clears the selection and records a snapshot.
			if ((SelectionManager.GetCount() > 0) && (Game2.Windows.isAnyControlPressed()) && (l.myKeyCode == KeyCode.C))
			{
				CopySelection();
				return;
			}

			if ((Game2.Windows.isAnyControlPressed()) && (l.myKeyCode == KeyCode.V))
			{
				PasteClipboard();
				return;
			}

			// Alt+minus moves each selected entity one layer down and gives it the target layer's
			// frozen and visible state. Entities on layer 0 stay. A snapshot is recorded for each
			// entity that moved.
			if ((SelectionManager.GetCount() > 0) && (Game2.Windows.isAnyAltPressed()) &&
	            (l.myKeyCode == KeyCode.Minus || l.myKeyCode == KeyCode.KeypadMinus))
			{
				List <GameEntity> entities = SelectionManager.GetAll();
				for (int i = 0; i < entities.Count; i ++)
				{
					int layer = entities[i].a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
					if (layer > 0)
					{
						((EELevelObject)LevelObject.getLevelObject()).changeEntityLayer(layer - 1, entities[i]);
						LayerManager.SetEntityFrozen(entities[i], LayerManager.IsLayerFrozen(layer - 1));
						LayerManager.SetEntityVisible(entities[i], LayerManager.IsLayerVisible(layer - 1));
						RebuildLevelGraph(true);
					}
				}
			}
			else if ((SelectionManager.GetCount() > 0) && (Game2.Windows.isAnyAltPressed()) &&
	            (l.myKeyCode == KeyCode.Equals || l.myKeyCode == KeyCode.KeypadPlus))
			{
				List <GameEntity> entities = SelectionManager.GetAll();
				for (int i = 0; i < entities.Count; i ++)
				{
					int layer = entities[i].a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
					if (layer < Configuration.GetLayersNumber() - 1)
					{
						((EELevelObject)LevelObject.getLevelObject()).changeEntityLayer(layer + 1, entities[i]);
						LayerManager.SetEntityFrozen(entities[i], LayerManager.IsLayerFrozen(layer + 1));
						LayerManager.SetEntityVisible(entities[i], LayerManager.IsLayerVisible(layer + 1));
						RebuildLevelGraph(true);
					}
				}
			}

			bool fg = false;
			// The key's index in LayerKeys is the layer number, so Alpha3 moves the selection to
			// layer 3 and makes it current. This table has ten entries and is not checked against
			// GetLayersNumber.
			for (int i = 0; i < LayerKeys.Length; i++)
			{
				if (LayerKeys[i] == l.myKeyCode)
				{
					fg = true;
					LayerManager.MoveEntitiesToLayer(i);
					LayerManager.SetCurrentLayer(i, true);
					break;
				}
			}

			if (fg)
			{
				RebuildLevelGraph(true);
			}

			// The selection is read after the layer moves above, and the same list is used by the
			// Delete branch below.
			List <GameEntity> ents = SelectionManager.GetAll();
			for (int i = ents.Count - 1; i >= 0; i --)
			{
				GameEntity entity = ents[i];
				ApplyKeyToEntity(l, entity);
			}

			// Each entity is deselected (notifying only when it is the last one), removed from the
			// level and has its object destroyed; if the entity is still alive it is then passed
			// to Game2.Tweener.a. Afterwards one snapshot is recorded and a LayerChangedEvent is
			// fired for every layer.
			if (l.myKeyCode == KeyCode.Delete)
			{
				EELevelObject level = (EELevelObject)LevelObject.getLevelObject();

				for (int i = ents.Count - 1; i >= 0; i --)
				{
					GameEntity entity = ents[i];

					SelectionManager.Deselect(entity, this, SelectionManager.GetCount() == 1);
					level.removeEntity(entity);

					entity.a<TransformComponent> (TransformComponent.TransformComponentTypeId).Target().destroy();
					if (entity.isAlive())
					{
						Game2.Tweener.a((EntityHandle)entity);
					}
				}

				RebuildLevelGraph(true);

				for (int i = 0; i < Configuration.GetLayersNumber(); i ++)
				{
					Game2.Events.fireEvent<LayerChangedEvent>(new LayerChangedEvent(null, -1, i));
				}
			}

			// Home, End and Delete change positions or contents, so a buildGraph job is queued
			// with 100 as UpdateLoop.A's first argument, where the other callers pass 0.
			if (l.myKeyCode == KeyCode.Home ||
	            l.myKeyCode == KeyCode.End ||
	            l.myKeyCode == KeyCode.Delete)
			{
				Game2.UpdateLoop.A(100, delegate() {
					((EELevelObject) LevelObject.getLevelObject()).buildGraph();
				}, "BuildGraphJob", false, 0);
			}
		}

		/// <summary>
		/// Home negates the X position (3 becomes -3), End negates Y, and H sets renderer tiling to
		/// 150 by 180. Each case records its own snapshot, so three selected entities produce three
		/// snapshots.
		/// </summary>
		private bool ApplyKeyToEntity (KeyDownEvent l, GameEntity e)
		{
			switch (l.myKeyCode)
			{
			case KeyCode.Home:
				TransformComponent transformHome = e.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
				transformHome.PosX = -transformHome.PosX;
				RebuildLevelGraph(true);
				break;
			case KeyCode.End:
				TransformComponent transformEnd = e.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
				transformEnd.PosY = -transformEnd.PosY;
				RebuildLevelGraph(true);
				break;
			case KeyCode.H:
				TransformComponent transformH = e.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
				transformH.Target().rendererHolder.tiling(150f, 180f);
				transformH.Target().rendererHolder.updateShader();
				RebuildLevelGraph(true);
				break;
			}

			return false;
		}

		/// <summary>
		/// When q is true both steps are multiplied by 10, so 0.01 becomes 0.1. Only PosX and PosY
		/// change.
		/// </summary>
		private void MoveEntity (EntityHandle l, bool q, float aa, float ab)
		{
			if (q)
			{
				aa *= 10f;
				ab *= 10f;
			}

			TransformComponent tb = l.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
			tb.PosX = tb.PosX + aa;
			tb.PosY = tb.PosY + ab;
		}

		/// <summary>
		/// Entry point for editor key presses. Ctrl+S, Ctrl+F, Ctrl+A and Ctrl+Z are handled here,
		/// and every key then also goes through HandleKeyDown.
		/// </summary>
		public void HandleEditorKeyDown (KeyDownEvent l)
		{
			switch (l.myKeyCode)
			{
			case KeyCode.S:
				if (Game2.Windows.isAnyControlPressed())
				{
					if (canSave)
					{
						SaveLevel(null);
					}
					else
					{
						InfoWindow iw = Game2.Windows.openWindowWithFog<InfoWindow>(Configuration.GetInfoWindowPath(), WindowType.System, null);
						iw.setHeadText("Уровень не может быть сохранен!");
						iw.setInfoText("Необходимо перезагрузить уровень или перезайти в редактор");
					}
				}
				break;
			case KeyCode.F:
				// Only runs when the editor window has a selected object name; it fills the
				// visible area with default spots and records a snapshot.
				if (Game2.Windows.isAnyControlPressed() && (! Str.isNullOrEmpty(EditorWindow.GetSelectedObjectName())))
				{
					FillScreenWithSpots(EditorWindow.GetSelectedObjectName());
					RebuildLevelGraph(true);
				}
				break;
			case KeyCode.A:
				// Ignored while selection events are suppressed. It clears the selection and
				// selects the entities of every layer, passing the Shift state to SelectAll.
				if ((SelectionManager.IsEventSuppressed() == false) && (Game2.Windows.isAnyControlPressed()))
				{
					bool fg = Game2.Windows.isAnyShiftPressed();

					SelectionManager.DeselectAll(this, true);
					EELevelObject level = (EELevelObject)LevelObject.getLevelObject();

					for (int i = 0; i < Configuration.GetLayersNumber(); i ++)
					{
						SelectionManager.SelectAll(level.getEntities(i), this, fg, true);
					}
				}
				break;
			case KeyCode.Z:
				if (Game2.Windows.isAnyControlPressed())
				{
					// Suppression is lifted before deselecting, so the deselection notifies
					// listeners before the level reloads.
					SelectionManager.SetEventSuppressed(false);
					SelectionManager.DeselectAll(this, true);
					if (Game2.Windows.isAnyShiftPressed())
					{
						Redo();
					}
					else
					{
						Undo();
					}
				}
				break;
			}

			HandleKeyDown(l);
		}

		/// <summary>
		/// Spot type index 0 at the origin; PlaceEntity sets the real position afterwards.
		/// </summary>
		private GameEntity CreateDefaultSpotEntity()
		{
			return SpotManager.createEntityForSpot(0, 0f, 0f, -1, 0.1f);
		}

	    /// <summary>
	    /// Tiles the screen from the origin outward. For each cell, four mirrored spots are placed,
	    /// one per quadrant. The cell size comes from the first spot's hover collider scaled by
	    /// 0.99. Example: with a 0.99 cell and a top-right point of (2, 1), rows run at 0 and 0.99
	    /// and columns at 0, 0.99 and 1.98, so 6 cells give 24 spots.
	    /// </summary>
	    private void FillScreenWithSpots (Str l)
	    {
	        Vector3 size = new Vector3();

	        float i = 0;
	        while (i < CameraUtils.getRightTopPoint().y)
	        {
	            float j = 0;
	            while (j < CameraUtils.getRightTopPoint().x)
	            {
	                GameEntity entity = CreateDefaultSpotEntity();

	                // The cell size is measured only once; a zero vector means it has not been
	                // measured yet.
	                if (size == new Vector3())
	                {
	                    size = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId).Target().getHoverCollider().bounds.size * .99f;
	                }

	                PlaceEntity(entity, j + size.x / 2, i + size.y / 2);

	                entity = CreateDefaultSpotEntity();
	                PlaceEntity(entity, j + size.x / 2, -i - size.y / 2);

	                entity = CreateDefaultSpotEntity();
	                PlaceEntity(entity, -j - size.x / 2, i + size.y / 2);

	                entity = CreateDefaultSpotEntity();
	                PlaceEntity(entity, -j - size.x / 2, -i - size.y / 2);

	                j += size.x;
	            }

	            i += size.y;
	        }
	    }

		/// <summary>
		/// Does nothing, and the entity stays outside the level, when the level is not an
		/// EELevelObject. The level scale is set to 1 while the entity is added and restored to
		/// zoom afterwards.
		/// </summary>
		private void PlaceEntity (GameEntity l, float q, float aa)
		{
			EELevelObject level = LevelObject.getLevelObject() as EELevelObject;
			if (level == null)
				return;

			Vector3 levelPosition = LevelObject.getLevelObject().transform.position;
			LevelObject.getLevelObject().transform.localScale = Vector3.one;

			level.addEntity(LayerManager.GetCurrentLayer(), l);
			TransformComponent tb = l.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
			// World-to-level conversion: with the level at x 2 and zoom 2, a world x of 6 gives
			// PosX (6 - 2) / 2 = 2.
			tb.PosX = (q - levelPosition.x) / zoom;
			tb.PosY = (aa - levelPosition.y) / zoom;

			SetupEntityInteraction(l);

			LevelObject.getLevelObject().transform.localScale = new Vector3(zoom, zoom, 1);
		}

		/// <summary>
		/// Converts the mouse position from screen space to world space with the game camera, then
		/// places the entity there.
		/// </summary>
		public GameEntity CreateEntityAtMouse (Str l)
		{
			Vector3 point = WindowManager.getMousePoint();
			point = Game2.GameCamera().ScreenToWorldPoint(point);

			return CreateEntity(l, point);
		}

		public GameEntity CreateEntity (Str l, Vector3 q)
		{
			GameEntity entity = CreateEntityInstance(l, q);

			PlaceEntity(entity, q.x, q.y);

			return entity;
		}

		/// <summary>
		/// Names found in the spot type list become spot entities of that index. Any other name
		/// becomes an animator entity whose decor flag comes from the DefaultDecor config (default
		/// true).
		/// </summary>
		private GameEntity CreateEntityInstance (Str l, Vector3 q) {
			GameEntity e;
			int typeIndex = (EELevelObject.getSpotTypeNames().IndexOf (l));

			if (typeIndex != -1)
			{
				e = SpotManager.createEntityForSpot (typeIndex, q.x, q.y, -1, 0.24f);
			}
			else
			{
				e = EELevelObject.createEntityForAnimator(l, null, null, SequenceSwitchType.Normal);
				e.a<NameComponent>(NameComponent.TypeId).IsDecor(LevelEditorConfig.GetBool("DefaultDecor", true));

				BaseObject obj = e.a<TransformComponent> (TransformComponent.TransformComponentTypeId).Target();
				// Mesh animators also switch to their default sequence. Spline animators get only
				// a collider, calc vars and red gizmos. Any other object is treated as a
				// SpineAnimator.
				MeshAnimator animator1 = obj as MeshAnimator;
				if (animator1 != null)
				{
					animator1.setSequence(animator1.getDefaultSequence(), SequenceSwitchType.Normal);
					animator1.addCollider(null);
					animator1.setCalcVars(null);
					animator1.drawGizmos(Color.red);
				}
				else
				{
					SplineAnimator animator2 = obj as SplineAnimator;
					if (animator2 != null)
					{
						animator2.addCollider(null);
						animator2.setCalcVars(null);
						animator2.drawGizmos(Color.red);
					}
					else
					{
						((obj as SpineAnimator)).addCollider(null);
						((obj as SpineAnimator)).setCalcVars(null);
						((obj as SpineAnimator)).drawGizmos(Color.red);
					}
				}
			}

			return e;
		}

		/// <summary>
		/// undoHistory ends with the current snapshot, so at least two entries are needed. Example:
		/// undo [0,1,2] and redo [] become undo [0,1] and redo [2], and snapshot 1 is loaded.
		/// </summary>
		private void Undo()
		{
			int index = undoHistory.Count - 1;
			if (index > 0)
			{
				redoHistory.Insert(0, undoHistory[index]);
				undoHistory.RemoveAt(index);

				string path = Game2.DataPath() + "/editor/tempLevel/" + undoHistory[index - 1];
				path += "/level.txt";

				SelectionManager.DeselectAll(this, false);
				Game2.LoadRegistries(false);
				Game2.IsPaused(true);
				Game2.Levels.loadLevelAsync(Str.create(path), 0, false, true);

				IListenerHolder listener = null;
				// The level number is captured before the reload. The listener puts it back,
				// re-adds the level's data path as a state, and re-enters edit mode; it unlistens
				// on its first event.
				int levelNum = LevelObject.getLevelObject().getLevelNum();
				listener = Game2.Events.registerListener <SceneLoadedEvent> (delegate(SceneLoadedEvent e) {
					listener.unlisten();
					LevelObject.getLevelObject().setLevelNum(levelNum);
					Game2.Levels.addState(Str.create("Data/Levels/level" + levelNum.ToString("D3")));
					EnterEditMode();
				});
			}
		}

		/// <summary>
		/// Takes the front of the redo list. Continuing the Undo example, redo [2] becomes undo
		/// [0,1,2], and snapshot 2 is loaded. Any RebuildLevelGraph empties the redo list.
		/// </summary>
		private void Redo()
		{
			if (redoHistory.Count > 0)
			{
				int snapshot = redoHistory[0];
				undoHistory.Add(snapshot);
				redoHistory.RemoveAt(0);

				string path = Game2.DataPath() + "/editor/tempLevel/" + snapshot;
				path += "/level.txt";

				SelectionManager.DeselectAll(this, false);
				Game2.LoadRegistries(false);
				Game2.IsPaused(true);
				Game2.Levels.loadLevelAsync(Str.create(path), 0, false, true);

				IListenerHolder listener = null;
				int levelNum = LevelObject.getLevelObject().getLevelNum();
				listener = Game2.Events.registerListener <SceneLoadedEvent> (delegate(SceneLoadedEvent e) {
					listener.unlisten();
					LevelObject.getLevelObject().setLevelNum(levelNum);
					Game2.Levels.addState(Str.create("Data/Levels/level" + levelNum.ToString("D3")));
					EnterEditMode();
				});
			}
		}

		/// <summary>
		/// Clears both histories but not nextSnapshotId, so snapshot folders after a level switch
		/// keep counting up.
		/// </summary>
		public static void ResetSpotPool()
		{
			undoHistory.Clear();
			redoHistory.Clear();
		}

		/// <summary>
		/// Static, so ids stay unique across editor instances within one run.
		/// </summary>
		private static int nextSnapshotId = 0;
		private static readonly List <int> undoHistory = new List <int> ();
		private static readonly List <int> redoHistory = new List <int> ();

		/// <summary>
		/// Records an undo snapshot. It serializes the level to JSON in
		/// DataPath/editor/tempLevel/&lt;id&gt;/level.txt and pushes the id. Example: with
		/// nextSnapshotId at 5, folder 5 is written, 5 is appended to undo, and the counter becomes
		/// 6.
		/// </summary>
		public void RebuildLevelGraph (bool skipFrameSwitching = true)
		{
			// The argument is stored as the modified flag, and the redo list is cleared even when
			// no snapshot can be written.
			isLevelModified = skipFrameSwitching;
			redoHistory.Clear();

			EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;
			if (levelObject != null)
			{
				string path = Game2.DataPath() + "/editor/tempLevel/" + nextSnapshotId;
				Directory.CreateDirectory(path);

				TextFile file = new TextFile(path + "/level.txt");
				JsonSerializer ms = new JsonSerializer();
				levelObject.serialize(ms);
				file.WriteAll(ms.serialize());

				undoHistory.Add(nextSnapshotId);
				nextSnapshotId ++;
			}
		}

		/// <summary>
		/// Index equals layer number: Alpha0 is layer 0 through Alpha9 for layer 9.
		/// </summary>
		static readonly UnityEngine.KeyCode[] LayerKeys = {
			KeyCode.Alpha0,
			KeyCode.Alpha1,
			KeyCode.Alpha2,
			KeyCode.Alpha3,
			KeyCode.Alpha4,
			KeyCode.Alpha5,
			KeyCode.Alpha6,
			KeyCode.Alpha7,
			KeyCode.Alpha8,
			KeyCode.Alpha9,
		};

		/// <summary>
		/// Installs six delegates on the entity. By what they do: the first changes the selection,
		/// the second starts a drag, the third moves the selection by an offset, the fourth ends
		/// the drag, the fifth shows object info and the sixth hides it.
		/// </summary>
		private void SetupEntityInteraction (GameEntity l)
		{
			ObjectInteractionHelper.SetupInteraction((EntityHandle)l, delegate() {
				EditorWindow.HideObjectInfo();
				// Picking mode stops the selection from changing, but the info popup has already
				// been hidden.
				if (isPickingMode)
					return;

				if (EditorWindow != null)
				{
					// With Shift held, the entity is toggled in or out of the selection without
					// touching the rest.
					if (Game2.Windows.isAnyShiftPressed())
					{
						if (!SelectionManager.Contains(l))
						{
							SelectionManager.Select(l, this, false, true);
						}
						else
						{
							SelectionManager.Deselect(l, this, true);
						}
					}
					else if (SelectionManager.CanSelect(l))
					{
						SelectionManager.DeselectAll(this, false);
						SelectionManager.Select(l, this, false, true);
						if (LevelEditorConfig.GetBool("AutoSelectLayer", true))
						{
							LayerManager.SetCurrentLayer(l.a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber(), true);
						}
					}

					EditorWindow.SetAdditionalWindow(WindowKind.ObjectInfo);
					EditorWindow.RefreshWindows();
				}
			}, delegate() {
				EditorWindow.HideObjectInfo();
				// Dragging an unselected entity without Shift focuses it first. As a result, the
				// entity under the cursor is what moves, not the previous selection.
				if (!SelectionManager.Contains(l))
				{
					if (Game2.Windows.isAnyShiftPressed())
					{
						SelectionManager.Select(l, this, false, true);
					}
					else
					{
						FocusEntity(l);
					}

					EditorWindow.SetAdditionalWindow(WindowKind.ObjectInfo);
					EditorWindow.RefreshWindows();
				}

				isDragging = true;
				// Only the left Alt key is checked. The selection is duplicated once in place, the
				// clones become the selection and are dragged, and the originals stay put.
				if (Game2.Windows.isKeyPressed(KeyCode.LeftAlt) && !isDuplicatingOnDrag)
				{
					DuplicateSelection(default(Vector2), true, true);
					lastDragOffset = Vector3.zero;
					isDuplicatingOnDrag = true;
				}
			}, delegate(Vector3 offset) {
				EditorWindow.HideObjectInfo();
				if (isDuplicatingOnDrag)
				{
					// Subtracts the previous offset so each step applies only the change: offsets
					// of 0.2 then 0.5 apply 0.2 then 0.3.
					Vector3 current = offset;
					offset -= lastDragOffset;
					lastDragOffset = current;
				}

				List <GameEntity> entities = SelectionManager.GetAll();
				for (int i = 0; i < entities.Count; i++)
				{
					TransformComponent tb = entities[i].a<TransformComponent>(TransformComponent.TransformComponentTypeId);
					// Every selected entity moves by offset / zoom, so the drag follows the cursor
					// at any zoom.
					tb.PosX = tb.PosX + offset.x / zoom;
					tb.PosY = tb.PosY + offset.y / zoom;
					EditorWindow.updateTransformProperty();
				}

				SpotManager.showNearestSpotForSelectedEntity();
			}, delegate() {
				// At drag end, the graph is rebuilt at once, the duplicate flag is cleared so the
				// next Alt-drag duplicates again, and a snapshot is recorded.
				isDragging = false;
				EditorWindow.HideObjectInfo();

				EELevelObject level = LevelObject.getLevelObject() as EELevelObject;
				if (level != null)
				{
					level.buildGraph();
				}

				isDuplicatingOnDrag = false;
				RebuildLevelGraph(true);
			}, delegate() {
				// Hover info appears only while paused and with no Ctrl, Shift or Alt held.
				if (Game2.IsPaused() && !Game2.Windows.isAnyControlPressed() && !Game2.Windows.isAnyShiftPressed() && !Game2.Windows.isAnyAltPressed())
				{
					EditorWindow.ShowObjectInfo(l);
				}
			}, delegate() {
				EditorWindow.HideObjectInfo();
			});
		}

		/// <summary>
		/// Each selected entity is cloned with the offset into its own layer, and the selection is
		/// replaced by the clones. Callers can skip the UI refresh and the snapshot, as
		/// CopySelection does. Nothing is cloned if the level is not an EELevelObject, but the
		/// selection is still cleared.
		/// </summary>
		private void DuplicateSelection (Vector2 offset = default(Vector2), bool updateUI = true, bool saveSnapshot = true)
		{
			List <GameEntity> entities = SelectionManager.GetAll();
			SelectionManager.DeselectAll(this, false);

			EELevelObject level = LevelObject.getLevelObject() as EELevelObject;
			if (level != null)
			{
				for (int i = 0; i < entities.Count; i++)
				{
					LayerComponent layer = entities[i].a<LayerComponent>(LayerComponent.LayerTypeId);
					GameEntity clone = ObjectInteractionHelper.CloneWithOffset(entities[i], offset);
					SetupEntityInteraction(clone);
					level.addEntity(layer.GetLayerNumber(), clone);
					SelectionManager.Select(clone, this, false, false);
				}

				if (updateUI)
				{
					UpdateSelectionUI(false);
				}

				if (saveSnapshot)
				{
					RebuildLevelGraph(true);
				}
			}
		}

		public void FocusEntity (GameEntity l)
		{
			SelectionManager.DeselectAll(this, false);
			SelectionManager.Select(l, this, false, true);
			EditorWindow.SetAdditionalWindow(WindowKind.ObjectInfo);
			EditorWindow.RefreshWindows();
		}

		/// <summary>
		/// Does nothing while selection events are suppressed. With one entity selected it shows
		/// the nearest spot and refreshes; with several it refreshes; with none it resets spot
		/// types and clears the panels. A true argument then also opens the ObjectInfo panel.
		/// </summary>
		private static void UpdateSelectionUI (bool l)
		{
			if (SelectionManager.IsEventSuppressed())
				return;

			int count = SelectionManager.GetCount();
			if (count == 1)
			{
				SpotManager.showNearestSpotForSelectedEntity();
				EditorWindow.RefreshWindows();
			}
			else if (count > 1)
			{
				EditorWindow.RefreshWindows();
			}
			else
			{
				SpotManager.setOwnTypeToSpots();
				if (EditorWindow != null)
				{
					EditorWindow.ClearWindowContents();
				}
			}

			if (l)
			{
				EditorWindow.SetAdditionalWindow(WindowKind.ObjectInfo);
				EditorWindow.RefreshWindows();
			}
		}

		/// <summary>
		/// Unpauses before calling EnterEditMode, so that method takes its teardown branch, which
		/// destroys this editor.
		/// </summary>
		public void ExitEditMode()
		{
			SelectionManager.SetEventSuppressed(false);
			SelectionManager.DeselectAll(this, false);

			Game2.IsPaused(false);
			EnterEditMode();
		}

		/// <summary>
		/// Serves both entering and leaving edit mode, depending on the pause state. While paused,
		/// it stops manuscript execution, shows the editor window and hooks up every entity.
		/// Otherwise it resets the editor in DebugTools, hides the windows and destroys itself.
		/// </summary>
		public void EnterEditMode()
		{
			SelectionManager.ClearSelection();

			ClearSelectedDot();

			canSave = true;

			if (Game2.IsPaused())
			{
				ManuscriptEngine.allowExecution(false);
				if (EditorWindow == null)
				{
					EditorWindow = Game2.Windows.createWindow <EditorMainWindow> (WindowType.HUD);
					Game2.ParkObject(EditorWindow);

					EditorWindow.explicitOnCreated();
				}
				EditorWindow.showNow();
				EditorWindow.RestoreWindows();

				// RubberBand and WorkScreen4x3 are obtained from the editor window through
				// TransformUtils.A; only the RubberBand result is kept.
				rubberBand = TransformUtils.A <RubberBand> (EditorWindow);
				TransformUtils.A <WorkScreen4x3> (EditorWindow);

				EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;
				if (levelObject != null)
				{
					for (int i = 0; i < Configuration.GetLayersNumber(); i ++)
					{
						List <GameEntity> entities = levelObject.getEntities(i);
						// Every entity on every layer is given the editor click and drag
						// delegates, and a graph rebuild is queued afterwards.
						for (int j = entities.Count - 1; j >= 0; j --)
						{
							GameEntity entity = entities[j];
							SetupEntityInteraction(entity);
						}
					}

					Game2.UpdateLoop.A(0, delegate() {
						levelObject.buildGraph();
					}, "buildGraph", false, 0);
				}

				Game2.Cursors.setSystemCursor();
				GameTime.SetPausedByLevelLogic(false);

				Game2.GameCamera().backgroundColor = StringUtils.fromHex("314D79");
			}
			else
			{
				DebugTools.ResetLevelEditor();

				EditorWindow.HideAllWindows();
				Game2.Cursors.refresh();

				ManuscriptEngine.allowExecution(true);
				Game2.GameCamera().backgroundColor = Color.black;
				destroy();
			}
		}

		/// <summary>
		/// The listener is registered before the load starts and unlistens on its first event. The
		/// level's data path (for level 7, "Data/Levels/level007") is added as a state, and then
		/// getPreviousStatePath() is loaded.
		/// </summary>
		public void ReloadCurrentLevel()
		{
			IListenerHolder listener = null;
			listener = Game2.Events.registerListener <SceneLoadedEvent> (delegate(SceneLoadedEvent e) {
				listener.unlisten();
				EnterEditMode();
			});
			SelectionManager.DeselectAll(this, false);

			Game2.LoadRegistries(false);
			Game2.IsPaused(true);

			Game2.Levels.addState(Str.create("Data/Levels/level" + LevelObject.getLevelObject().getLevelNum().ToString("D3")));
			Game2.Levels.loadLevelAsync(Game2.Levels.getPreviousStatePath(), 0, false, false);
		}

		/// <summary>
		/// Loads the file written by SaveTempLevel. It does nothing beyond clearing the selection
		/// and reloading registries when no level is loaded.
		/// </summary>
		public void ReloadTempLevel()
		{
			SelectionManager.DeselectAll(this, false);

			Game2.LoadRegistries(false);

			if (LevelObject.getLevelObject() != null)
			{
				Game2.IsPaused(true);
				Game2.Levels.loadLevelAsync(Str.create("Data/Levels/tempLevel"), 0, true, false);

				IListenerHolder listener = null;
				listener = Game2.Events.registerListener <SceneLoadedEvent> (delegate(SceneLoadedEvent e) {
					listener.unlisten();
					Game2.Levels.addState(Str.create("Data/Levels/level" + LevelObject.getLevelObject().getLevelNum().ToString("D3")));
					EnterEditMode();
				});
			}
		}

		/// <summary>
		/// Writes levelNNN.txt under Assets/Resources/Common/Data/Levels, records the level's data
		/// path as a state, and then runs the optional callback. The modified flag is cleared
		/// before the checks, so it is false even when nothing is written.
		/// </summary>
		public void SaveLevel (Callback l = null)
		{
			isLevelModified = false;

			EELevelObject llevel = LevelObject.getLevelObject() as EELevelObject;
			if (llevel == null || ! canSave)
			{
				return;
			}

			try
			{
				string path = "Assets/Resources/Common/Data/Levels/level" + llevel.getLevelNum().ToString("D3") + ".txt";
				Str  pathh = Str.create(path);

				llevel.save(pathh.String);

				Game2.Levels.addState(Str.create("Data/Levels/level" + llevel.getLevelNum().ToString("D3")));

				if (l != null)
				{
					l();
				}
			}
			catch (System.Exception exc)
			{
				Game2.Errors.registerException(exc, "");

				InfoWindow iw = Game2.Windows.openWindowWithFog<InfoWindow>(Configuration.GetInfoWindowPath(), WindowType.System, null);
				iw.setHeadText("Ошибка при сохранении уровня!");
				iw.setInfoText(exc.Message);
			}
		}

		/// <summary>
		/// Uses the fixed name tempLevel.txt in the same folder as the level files; ReloadTempLevel
		/// loads it back as "Data/Levels/tempLevel".
		/// </summary>
		public void SaveTempLevel()
		{
			EELevelObject llevel = LevelObject.getLevelObject() as EELevelObject;
			if (llevel == null)
			{
				return;
			}

			llevel.save("Assets/Resources/Common/Data/Levels/tempLevel.txt");
		}

		/// <summary>
		/// The path is relative to the working directory, and the file is removed only when it
		/// exists and an EELevelObject level is loaded.
		/// </summary>
		public void DeleteTempLevel()
		{
			if ((LevelObject.getLevelObject() as EELevelObject) == null)
			{
				return;
			}

			string path = "Assets/Resources/Common/Data/Levels/tempLevel.txt";
			if (File.Exists (path))
			{
				File.Delete (path);
			}
		}

		public void ClearSelectedDot()
		{
			selectedDot = null;
		}

		/// <summary>
		/// Stops at the first spot whose name matches the dot id and destroys the object returned
		/// by spots.A(i).
		/// </summary>
		public void RemoveSpot (ni.game.spots.Dot l)
		{
			string str = l.myId.ToString();
			for (int i = 0; i < spots.A(); i++)
			{
				if (spots.b(i).name == str)
				{
					spots.A(i).destroy();
					return;
				}
			}
		}

		/// <summary>
		/// Returns null when no spot exists for the dot, for example while ShowDotsCheckbox is off
		/// and spots are never created.
		/// </summary>
		public ni.game.based.Spot FindSpotForDot (ni.game.spots.Dot l)
		{
			string str = l.myId.ToString();
			for (int i = 0; i < spots.A(); i++)
			{
				if (spots.b(i).name == str)
				{
					return spots.b(i);
				}
			}

			return null;
		}

		/// <summary>
		/// A colour stored under "DotColor_" plus the dot's data takes priority. Without one, the
		/// spot uses the frame from GetSpotFrameForDot.
		/// </summary>
		public void updateSpotForDotColor (ni.game.spots.Dot dot)
		{
			ni.game.based.Spot spot = FindSpotForDot(dot);
			if (spot != null)
			{
				string custom = LevelEditorConfig.GetString("DotColor_" + dot.myData.String, "");
				if (string.IsNullOrEmpty(custom))
				{
					spot.setFrame(GetSpotFrameForDot(dot));
				}
				else
				{
					spot.setCustomColor(custom);
				}
			}
		}

		/// <summary>
		/// Modified is checked first, so a dot that is both modified and existing gets frame 4.
		/// Existing dots get 0, and all others get 3.
		/// </summary>
		public int GetSpotFrameForDot (ni.game.spots.Dot l)
		{
			if (DotManager.IsModified(l))
			{
				return 4;
			}

			if (DotManager.Exists(l))
			{
				return 0;
			}

			return 3;
		}

		/// <summary>
		/// Copies the dot's stored position, Z included, into the spot's local position.
		/// </summary>
		public void UpdateSpotPosition (EntityHandle l, ni.game.spots.Dot q)
		{
			ni.game.based.Spot dot = FindSpotForDot(q);
			if (dot != null)
			{
				float newx = q.myPosition.x;
				float newy = q.myPosition.y;
				dot.transform.localPosition = new Vector3(newx, newy, q.myPosition.z);
			}
		}

		/// <summary>
		/// Nothing is built for dots hidden in the editor, or while ShowDotsCheckbox is off (its
		/// default). The spot is set up and listed before it is decorated by the dot's data.
		/// Spawn-character dots fall back to created objects when no owner is attached, and unknown
		/// kinds go straight to created objects.
		/// </summary>
		public void CreateSpotForDot (EntityHandle l, ni.game.spots.Dot q)
		{
			if (! q.myIsVisibleInEditor)
				return;

			if (!LevelEditorConfig.GetBool("ShowDotsCheckbox", false))
				return;

			ni.game.based.Spot entity = BaseObject.createObject<ni.game.based.Spot>(null, true);
			SetupSpot(l, q, entity);

			spots.b(entity);

			if (q.myData == SystemStrings.str_smallSelector || q.myData == SystemStrings.str_bigSelector)
			{
				AttachSelector(l, q, entity);
				return;
			}

			if (q.myData == SystemStrings.str_interaction)
			{
				AttachActor(l, entity, q);
				return;
			}

			if (q.myData == SystemStrings.str_indicator)
			{
				AttachIndicator(entity);
				return;
			}

			if (q.myData == SystemStrings.str_spawn_item)
			{
				AttachProductionItem(l, entity);
				return;
			}

			if (q.myData == SystemStrings.str_spawn_character)
			{
				bool fg = AttachOwner(l, entity);
				if (! fg)
				{
					AttachCreatedObjects(l, entity, q);
				}
				return;
			}

			AttachCreatedObjects(l, entity, q);
		}

		/// <summary>
		/// Needs ShowSelectorsCheckbox on. Each axis scale is |label scale × transform scale|: a
		/// label X of 2 with a transform X of -0.5 gives 1. The small selector also multiplies by
		/// the configured factors.
		/// </summary>
		private static void AttachSelector (EntityHandle l, ni.game.spots.Dot q, ni.game.based.Spot aa)
		{
			if (!LevelEditorConfig.GetBool("ShowSelectorsCheckbox", false))
				return;

			MeshAnimator ab = (MeshAnimator)AnimatorRegistry.createFromResource((q.myData == SystemStrings.str_smallSelector) ? SystemStrings.str_selectorSmallMAName : SystemStrings.str_selectorMAName, false, false, false);
			ab.setSequence(ab.getDefaultSequence(), SequenceSwitchType.Normal);
			aa.addChild(ab, default(Vector3), false);
			TransformComponent tb = l.a<TransformComponent>(TransformComponent.TransformComponentTypeId);

	        // Passes the entity's Z plus 0.001 to TransformUtils.A for the selector.
	        TransformUtils.A(ab.transform, tb.Target().transform.position.z + 0.001f);
			ab.removeCollider();

			LabelComponent cols = l.a<LabelComponent>(LabelComponent.TypeId);

			bool selectorSmall = q.myData == SystemStrings.str_smallSelector;

			float mat = Mathf.Abs(cols.GetScaleX() * tb.GetScaleX());
			float mat2 = Mathf.Abs(cols.GetScaleY() * tb.GetScaleY());

			if (selectorSmall)
			{
				ab.transform.localScale = new Vector3(mat * Configuration.GetSmallSelectorScaleX(), mat2 * Configuration.GetSmallSelectorScaleY(), 1);
			}
			else
			{
				ab.transform.localScale = new Vector3(mat, mat2, 1);
			}

			// Assigning onChanged replaces any handler the label already had; the captured values
			// are recomputed on every label change.
			cols.onChanged = delegate() {
				mat = Mathf.Abs(cols.GetScaleX() * tb.GetScaleX());
				mat2 = Mathf.Abs(cols.GetScaleY() * tb.GetScaleY());

				if (ab != null)
				{
					if (selectorSmall)
					{
						ab.transform.localScale = new Vector3(mat * Configuration.GetSmallSelectorScaleX(), mat2 * Configuration.GetSmallSelectorScaleY(), 1);
					}
					else
					{
						ab.transform.localScale = new Vector3(mat, mat2, 1);
					}
				}
			};
		}

		/// <summary>
		/// Spots are drawn at 0.85 alpha. The name is set to the dot id before AddSpot, and
		/// FindSpotForDot relies on it. Dragging moves the spot unless the dot is locked, always
		/// turns off the entity's hover, and shows the nearest spot. Dropping goes through
		/// CreateDotDropHandler, and clicking selects the dot.
		/// </summary>
		private void SetupSpot (EntityHandle l, ni.game.spots.Dot q, ni.game.based.Spot aa)
		{
			float newx = q.myPosition.x;
			float newy = q.myPosition.y;

			Color color = aa.rendererHolder.getColor();
			color.a = 0.85f;
			aa.rendererHolder.setColor(color);
			aa.setup(0.1f, true);
			aa.rendererHolder.updateShader();

			string custom = LevelEditorConfig.GetString("DotColor_" + q.myData.String, "");
			if (string.IsNullOrEmpty(custom))
			{
				aa.setFrame(GetSpotFrameForDot(q));
			}
			else
			{
				aa.setCustomColor(custom);
			}

			aa.name = q.myId.ToString();

			ObjectInteractionHelper.AddSpot(l, aa);
			aa.transform.localPosition = new Vector3(newx, newy, q.myPosition.z);
	        TransformUtils.A(aa.transform, 0f);
	        aa.addCollider();

			aa.enableDD(true);
	        aa.setDDListeners(null, delegate(Vector3 offset) {
				if (! IsDotMovingLocked(q))
					aa.transform.position = aa.transform.position + offset;

		        ObjectInteractionHelper.SetHoverEnabled(l, false);

		        SpotManager.showNearestSpot(aa.transform.position);
	        }, CreateDotDropHandler(l, q, aa));

			aa.myClickDelegate = delegate() {
				SelectDot(q);
			};
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public IndexedList<ni.game.based.Spot> GetSpotPool()
		{
			return spots;
		}

		/// <summary>
		/// The indicator's Y is the negated minimum Y of its frame AABB, rounded to 2 digits, so
		/// the art's bottom edge sits on the spot. Its Z is 100 below the gridground layer's Z.
		/// When the spot is destroyed, the entity is passed to Game2.Tweener.a if it is still
		/// alive.
		/// </summary>
		private void AttachIndicator (ni.game.based.Spot l)
		{
			GameEntity entity = EELevelObject.createEntityForAnimator(SystemStrings.str_indicatorDefaultName, null, null, SequenceSwitchType.Normal);
			TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
			MeshAnimator animator = (MeshAnimator) transform.Target();
			animator.setSequence(animator.getDefaultSequence(), SequenceSwitchType.Normal);
			l.addChild(animator, default(Vector3), false);
	        transform.SetPositionXYZ(0f, NIMathUtils.roundXdigits(-animator.calculateFrameAABB().min.y, 2), LevelObject.getLevelObject().GridgroundLayer.transform.position.z - 100f);
			animator.removeCollider();
			l.addDestroyHandler(delegate {
				if (entity.isAlive())
				{
					Game2.Tweener.a((EntityHandle)entity);
				}
			}, null);
		}

		/// <summary>
		/// The descriptor key is the animator name, "#", then the current sequence name. The
		/// production feature's item is created and its animator is hung on the spot without a
		/// collider.
		/// </summary>
		public void AttachProductionItem (EntityHandle l, ni.game.based.Spot q)
		{
			MeshAnimatorComponent entity_info = l.a<MeshAnimatorComponent> (MeshAnimatorComponent.TypeId);
			string  animation_and_seq_name = entity_info.MeshAnimator().getName().String + "#" + entity_info.MeshAnimator().getCurrentSequenceName(false);
			GameObjectDescriptor descriptor = Game2.Descriptors.getGameObjectDescriptor(Str.create (animation_and_seq_name));
			if (descriptor != null)
			{
				FeatureBase feature = descriptor.getFeature(SystemStrings.str_productionFeature);
				if (feature != null)
				{
                    Str produceItemName = ((ProductionFeature)(feature)).getItemProductionItemName();
                    GameEntity entity2 = Game2.Descriptors.createAndBindEntity(produceItemName, false);
                    MeshAnimator animator = entity2.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
					q.addChild(animator, default(UnityEngine.Vector3), false);
					animator.removeCollider();
					q.addDestroyHandler(delegate {
						Game2.Tweener.a((EntityHandle)entity2);
					}, null);
				}
			}
		}

	    /// <summary>
	    /// Uses the same descriptor lookup as AttachProductionItem. It returns true only when an
	    /// owner name exists and its entity was attached; false makes CreateSpotForDot attach
	    /// created objects instead.
	    /// </summary>
	    public bool AttachOwner (EntityHandle l, ni.game.based.Spot q)
		{
			MeshAnimatorComponent entity_info = l.a<MeshAnimatorComponent> (MeshAnimatorComponent.TypeId);
			string  animation_and_seq_name = entity_info.MeshAnimator().getName().String + "#" + entity_info.MeshAnimator().getCurrentSequenceName(false);
			GameObjectDescriptor descriptor = Game2.Descriptors.getGameObjectDescriptor(Str.create (animation_and_seq_name));
			if (descriptor != null)
			{
				FeatureBase feature = descriptor.getFeature(SystemStrings.str_productionFeature);
				if (feature != null)
				{
					Str name = ((ProductionFeature) (feature)).getOwnerName();
					if (!Str.isNullOrEmpty(name))
					{
						GameEntity entity2 = Game2.Descriptors.createAndBindEntity(name, false);
						MeshAnimator animator = entity2.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
						q.addChild(animator, default(Vector3), false);
						animator.removeCollider();
						q.addDestroyHandler(delegate {
							Game2.Tweener.a((EntityHandle)entity2);
						}, null);
						return true;
					}
				}
			}

	        return false;
		}

	    /// <summary>
	    /// The work feature comes from the descriptor itself or, failing that, from the first
	    /// ActorWorkFeature in its features menu. Only the first actor role is shown.
	    /// </summary>
	    private void AttachActor (EntityHandle l, ni.game.based.Spot q, ni.game.spots.Dot aa)
		{
			GameObjectDescriptor descriptor = ni.utils.EntityUtils.getGameObjectDescriptorByKey(l);
			if (descriptor != null)
			{
				ActorWorkFeature workFeature = ((ActorWorkFeature) (descriptor.getFeature(SystemStrings.str_actorWork)));
				if (workFeature == null)
				{
					FeaturesMenuFeature featureMenu = ((FeaturesMenuFeature) (descriptor.getFeature(SystemStrings.str_featuresMenu)));
					if (featureMenu == null)
					{
						return;
					}

					List <FeatureBase> features = featureMenu.getValidFeatures();
					for (int i = 0; i < features.Count; i ++)
					{
						if (features[i] is ActorWorkFeature)
						{
							workFeature = ((ActorWorkFeature) features[i]);
							break;
						}
					}
				}

				if (workFeature == null)
				{
					return;
				}

				List <Str> names = workFeature.getActorRoles();
				if (names.Count == 0)
				{
					return;
				}

				ActorData actor = workFeature.getActorData(names[0], 0);
				GameEntity actorEntity = Game2.Descriptors.createAndBindEntity(names[0], false);
				TransformComponent tb = actorEntity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
				MeshAnimator actorAnimator = ((MeshAnimator) tb.Target ());
				actorAnimator.setSequence(actor.myActorSequence, SequenceSwitchType.Normal);
				q.addChild(actorAnimator, default(UnityEngine.Vector3), false);

				Vector2 actorPosition;
				if (Str.isNullOrEmpty(actor.myRotateActorToTargetDot))
				{
					actorPosition = ni.utils.EntityUtils.getPositionByBounds (l);
				}
				else
				{
					actorPosition = DotManager.GetDotPosition (l, actor.myRotateActorToTargetDot);
				}

				// The actor faces from the dot's world position toward either the target dot named
				// in the actor data or the entity's bounds position.
				Vector2 actorDotPosition = DotManager.ComputeWorldPosition(l, aa, null, false);
				Vector2 vct = new Vector2 (actorPosition.x - actorDotPosition.x, actorPosition.y - actorDotPosition.y);

				ni.utils.EntityUtils.setOrientation (actorEntity, vct);

				int layer;

				// The depth layer comes from the nearest spot node to the dot, or from the
				// entity's own layer when there is none.
				SpotNode foundNode = SpotManager.findNearestSpot (DotManager.ComputeWorldPosition(l, aa, null, false));

				if (foundNode != null)
				{
					layer = foundNode.myEntity.a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
				}
				else
				{
					layer = l.a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
				}

	            float z = LevelObject.getLevelObject().GridgroundLayer.transform.position.z + TransformComponent.ComputeLayerDepth(layer, actorDotPosition.y);
				tb.SetPositionXYZ (0f, 0f, z);
				actorAnimator.removeCollider();
				q.addDestroyHandler(delegate
				{
					if (actorEntity.isAlive())
					{
						Game2.Tweener.a((EntityHandle)actorEntity);
					}
				}, null);
			}
		}

		/// <summary>
		/// Every createObject action in any feature whose dot matches this dot's data attaches an
		/// entity, so one spot can show several objects.
		/// </summary>
		public void AttachCreatedObjects (EntityHandle l, ni.game.based.Spot q, ni.game.spots.Dot aa)
		{
			GameObjectDescriptor descriptor = ni.utils.EntityUtils.getGameObjectDescriptorByKey(l);
			if (descriptor != null)
			{
				List <FeatureBase> features = descriptor.getAllFeatures();
				for (int i = 0; i < features.Count; i ++)
				{
					List <ni.game.logic.actions.ActionBase> actions = features[i].getActionsByType(SystemStrings.str_createObject);
					for (int j = 0; j < actions.Count; j ++)
					{
						ni.game.logic.actions.CreateObjectAction action = ((ni.game.logic.actions.CreateObjectAction) (actions[j]));
						if (action.getDot() == aa.myData)
						{
							EntityHandle entity = action.createNewEntity(false);
							TransformComponent tb1 = l.a<TransformComponent> (TransformComponent.TransformComponentTypeId);
							TransformComponent tb2 = entity.a<TransformComponent> (TransformComponent.TransformComponentTypeId);

							// With copyFlip, each negative scale axis on the owner flips that axis
							// on the created object.
							if (action.getCopyFlip())
							{
								if (tb1.GetScaleX() < 0)
								{
									tb2.SetScaleX(-tb2.GetScaleX());
								}
								if (tb1.GetScaleY() < 0)
								{
									tb2.SetScaleY(-tb2.GetScaleY());
								}
							}

							MeshAnimator itemAnimator = ((MeshAnimator)tb2.Target ());
							q.addChild(itemAnimator, default(UnityEngine.Vector3), false);
	                        // The dot angle in degrees is converted to radians (× 0.017453292) and
	                        // mapped to a camera sector.
	                        itemAnimator.setCameraIndex(SteeringHeading.HeadingToSectorIndex(aa.myAngle * 0.017453292f, itemAnimator.getCamerasCount()));

							float ytozone = aa.myPosition.y / 1000f;

							// Example: gridground Z 0, owner PosZ 1, dot Z 2 and dot Y 300 give 0
							// + 1 - 10 + 0.3 = -8.7.
							float z = LevelObject.getLevelObject().GridgroundLayer.transform.position.z + tb1.PosZ -
							          5 * (int)aa.myPosition.z + ytozone;
							tb2.SetPositionXYZ (0f, 0f, z);
							itemAnimator.removeCollider();
							q.addDestroyHandler(delegate
							{
								if (entity.isAlive())
								{
									Game2.Tweener.a(entity);
								}
							}, null);
						}
					}
				}
			}
		}

		/// <summary>
		/// Ignored during an entity drag. Only the matching spot stays active; the event then lets
		/// the listener store the dot as selectedDot.
		/// </summary>
		public void SelectDot (ni.game.spots.Dot l)
		{
	        if (isDragging)
	            return;

			string str = l.myId.ToString();
			for (int i = 0; i < spots.A(); i++)
			{
				if (spots.b(i).name == str)
				{
					spots.b(i).setActive(true);
					continue;
				}

				spots.b(i).setActive(false);
			}

			Game2.Events.fireEvent<DotSelectedEvent>(new DotSelectedEvent(l));
		}

		/// <summary>
		/// The lock is stored on the dot itself; the spot drag and drop handlers check it through
		/// IsDotMovingLocked.
		/// </summary>
		public static void SetDotLockedMoving (ni.game.spots.Dot l, bool q)
		{
			l.myIsLockMovingInEditor = q;
		}

		public static bool IsDotMovingLocked (ni.game.spots.Dot l)
		{
			return l.myIsLockMovingInEditor;
		}

		/// <summary>
		/// Hover is re-enabled on every drop. For an unlocked dot, the spot's local X/Y is written
		/// back with the old Z, DotMovedEvent fires, the frame is refreshed (it may now show as
		/// modified), and the level is marked modified.
		/// </summary>
		public Callback CreateDotDropHandler (EntityHandle l, ni.game.spots.Dot q, ni.game.based.Spot aa)
		{
			return delegate
			{
				ObjectInteractionHelper.SetHoverEnabled(l, true);

				if (!IsDotMovingLocked(q))
				{
					float newx = aa.transform.localPosition.x;
					float newy = aa.transform.localPosition.y;
					q.myPosition = new Vector3(newx, newy, q.myPosition.z);
					Game2.Events.fireEvent<DotMovedEvent>(new DotMovedEvent(q));

					aa.setFrame(GetSpotFrameForDot(q));

					SetIsLevelModified(true);
					updateSelectedDotPosition();
				}
			};
		}

		/// <summary>
		/// Wraps around. The total is regular + test + extra levels; past the last, numbering
		/// restarts at 1, so with 30 levels, 30 goes to 1. The undo and redo history is cleared
		/// first.
		/// </summary>
		public static void LoadNextLevel()
		{
			LevelObject level = LevelObject.getLevelObject();
			if (level == null)
			{
				return;
			}

			int levelId = level.getLevelNum() + 1;
			if (levelId > Configuration.GetLevelsNumber() + Configuration.GetTestLevelsNumber() + Configuration.GetExtraLevelsNumber())
			{
				levelId = 1;
			}

			ResetSpotPool();
			DebugTools.LoadLevel(Str.create("Data/Levels/level" + levelId.ToString("D3")));
		}

		/// <summary>
		/// Below level 1 it wraps to the last level, using the same total as LoadNextLevel.
		/// </summary>
		public static void LoadPreviousLevel()
		{
			LevelObject level = LevelObject.getLevelObject();
			if (level == null)
			{
				return;
			}

			int levelId = level.getLevelNum() - 1;
			if (levelId < 1)
			{
				levelId = Configuration.GetLevelsNumber() + Configuration.GetTestLevelsNumber() + Configuration.GetExtraLevelsNumber();
			}

			ResetSpotPool();
			DebugTools.LoadLevel(Str.create("Data/Levels/level" + levelId.ToString("D3")));
		}

		public void updateSelectedDotPosition()
		{
			EditorWindow.updateSelectedDotPosition();
		}

		// While picking (a colour pipette takes the clicked pixel), clicks do not change the selection; the next left click ends it.
		public void SetPickingMode (bool l)
		{
			isPickingMode = l;
		}

		// The other names the editor panels use for the members above.
		public ni.game.spots.Dot brm
		{
			get { return selectedDot; }
		}

		public GameEntity a (Str l) { return CreateEntityAtMouse(l); }

		public void a (GameEntity l) { FocusEntity(l); }

		public void b (ni.game.spots.Dot l) { SelectDot(l); }

		public void A (Callback l) { SaveLevel(l); }

		public void AddSpotForDot (EntityHandle l, ni.game.spots.Dot q) { CreateSpotForDot(l, q); }

		// After the dots were rebuilt (which drops the selected dot), selects the edited dot again.
		public void RefreshDot (ni.game.spots.Dot l) { SelectDot(l); }

		public void setSendCoordinatesToDot (EntityHandle l, ni.game.spots.Dot q) { UpdateSpotPosition(l, q); }

		// ISpotGrid: the spot that shows a dot of the entity in the editor.
		public void AddDot (EntityHandle entity, ni.game.spots.Dot dot) { CreateSpotForDot(entity, dot); }

		public void RemoveDot (EntityHandle entity, ni.game.spots.Dot dot) { RemoveSpot(dot); }

		public void PlaceDot (EntityHandle entity, ni.game.based.Spot spot, ni.game.spots.Dot dot) { SetupSpot(entity, dot, spot); }

		public Callback CreateMoveCallback (EntityHandle entity, ni.game.spots.Dot dot, ni.game.based.Spot spot) { return CreateDotDropHandler(entity, dot, spot); }


		/// <summary>
		/// The list must be non-empty, which part.add ensures. It is sorted in place by
		/// TransformPositionComparer. The first non-decor entity becomes the sample; if every
		/// entity is decor, the first entity is used. Each entity becomes a part and a keyframe
		/// placed relative to the sample.
		/// </summary>
		private void CreateCompositeAnimation (List <GameEntity> l, string q)
		{
			ni.utils.EntityUtils.TransformPositionComparer comparer = new ni.utils.EntityUtils.TransformPositionComparer();
			l.Sort(comparer);

			GameEntity sampleSpriteEntity = l[0];

			int firstUnselectableIndex = 0;
			// The sample's name is its display name plus its index, which is the same scheme used
			// for the part names below.
			string sample_animator_name = sampleSpriteEntity.a<NameComponent>(NameComponent.TypeId).DisplayName() + "0";
			for (int i = 0; i < l.Count; i ++)
			{
				if (!l[i].a<NameComponent>(NameComponent.TypeId).IsDecor())
				{
					sample_animator_name = l[i].a<NameComponent>(NameComponent.TypeId).DisplayName().ToString() + i;
					sampleSpriteEntity = l[i];

					firstUnselectableIndex = i;
					break;
				}
			}

			AnimatorSerializer animations = new AnimatorSerializer(Str.Empty, "", AnimatorType.meshAnimator);
			AnimatorObjectSerializer animation = new AnimatorObjectSerializer(Str.create(q), "composite", true, false);
			animations.addObject (animation);
			animation.Serializer.add("base", sample_animator_name);

			MeshAnimator sampleAnimator = sampleSpriteEntity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator();
			AnimatorSequenceSerializer animationSequence = new AnimatorSequenceSerializer(animation, sampleAnimator.getSequenceName(sampleAnimator.getDefaultSequence()).ToString(), 30);
			animation.addSequence(animationSequence);

			// Keyframe Z is 0.0001 × (index - sample index). With the sample at index 2, entity 0
			// gets -0.0002 and entity 3 gets 0.0001, which keeps the sorted order in depth.
			float delay = 1e-4f;

			JsonSerializer.Array arr = animationSequence.Serializer.addArray("keyframes", null);

			for (int i = 0; i < l.Count; i ++)
			{
				Str kkk = l[i].a<NameComponent>(NameComponent.TypeId).DisplayName ();
				string keyframe_name = kkk.ToString() + i;
				AnimatorPartSerializer part = new AnimatorPartSerializer(kkk.ToString(), keyframe_name, PartTypeEnum.normal);
				animation.addPart(part);

				JsonSerializer serializer = arr.addItem ();
	            CreateKeyFrame(l[i], sampleSpriteEntity, delay * (i - firstUnselectableIndex), Str.create(keyframe_name)).serialize(serializer);
			}

			// A single frame covering the full texture (size 1, UV 0 to 1) at position zero.
			AnimatorFrameSerializer af = new AnimatorFrameSerializer();
	        af.PX = 0f;
	        af.PY = 0f;
	        af.W = 1;
	        af.H = 1;
	        af.U = 0;
	        af.V = 0;
	        af.CU = 1;
	        af.CV = 1;

	        animationSequence.addFrame(af);

	        string path = "Assets/Resources/Common/Animation/custom/createdInEditor/" + q + "MA.txt";
			// An existing file is overwritten; the log only reports it.
			if (File.Exists(path))
			{
				Debug.LogError("Файл " + q + " уже существует. Файл перезаписан");
			}

			animations.writeToFile(path, true);
			Debug.Log("Файл сохранен в " + path);

			animation.Serializer.add("ver", "1.0");
			animation.Serializer.add("format", "meshAnimator");
			animation.Serializer.add("category", animation.Serializer.getString("t", ""));

			// The new object is registered and imported right away, and the editor's object list
			// is refreshed so the animation can be placed at once.
			AnimatorRegistry.registerNewObject(animation.Serializer, null, false);
			AnimatorImporter.importAnimation(false);

			EditorWindow.updateObjectsDropDownList();
		}

		/// <summary>
		/// Position is relative to the sample entity, which gets (0,0); Z carries the depth offset
		/// passed in. Colour, play or stop state and visibility are copied, and an FPS command is
		/// added only when the sequence is not at 30 FPS (the value is truncated to int).
		/// </summary>
		private KeyFrame CreateKeyFrame (GameEntity l, GameEntity q, float aa, Str ab)
		{
			KeyFrame frame = new KeyFrame();

			TransformComponent tb = l.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
			BaseObject tbObj = tb.Target();

			frame.myPart = tbObj;
			frame.myPartName = ab;

			MeshAnimatorComponent entity_info = l.a<MeshAnimatorComponent> (MeshAnimatorComponent.TypeId);
			if (entity_info != null)
			{
				MeshAnimator animator = entity_info.MeshAnimator();
				frame.myFrame = 0;
				frame.mySequence = animator.getCurrentSequenceName(false);
				frame.myCamera = animator.getCameraIndex();
			}

			KeyParameter.TransformParameter tp = new KeyParameter.TransformParameter();

			Vector3 firstSpotPosition = Vector3.zero;
			if (l != q)
			{
				Vector3 samplePosition = q.a<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition();
				firstSpotPosition = tb.GetPosition() - samplePosition;
			}

			tp.X = firstSpotPosition.x;
			tp.Y = firstSpotPosition.y;
			tp.Z = aa;
			tp.ScaleX = tb.GetScaleX();
			tp.ScaleY = tb.GetScaleY();
			tp.Angle = tb.GetAngle();
			tp.XZAngle = tb.GetXzAngle();
			frame.addTweenParameters(tp);

			Vector4 hsba = tbObj.rendererHolder.getHSBA();
			Vector4 rgb = tbObj.rendererHolder.getRGBT();
			KeyParameter.ColorParameter cp = new KeyParameter.ColorParameter();
			cp.Hue = hsba.x;
			cp.Saturation = hsba.y;
			cp.Brightness = hsba.z;
			cp.Alpha = hsba.w;
			cp.RedTint = rgb.x;
			cp.GreenTint = rgb.y;
			cp.BlueTint = rgb.z;
			cp.Tint = rgb.w;
			cp.IsBlending = tbObj.rendererHolder.IsBlending;
			cp.HueChangeList = tbObj.rendererHolder.getHueChangeList();
			frame.addTweenParameters(cp);

			frame.myCommands = new IndexedList <KeyFrameCommand>(8);
			AnimationComponent animationComponent = l.a<AnimationComponent>(AnimationComponent.TypeId);
			if (animationComponent != null)
			{
				if (animationComponent.IsReady())
				{
					frame.myCommands.b(new PlayCommand());
				}
				else
				{
					frame.myCommands.b(new StopCommand());
				}
			}

			if (tbObj.Visible)
			{
				frame.myCommands.b(new VisibleCommand(true));
			}
			else
			{
				frame.myCommands.b(new VisibleCommand(false));
			}

			if (entity_info != null && entity_info.MeshAnimator().getCurrentSequence().myFPS != 30f)
			{
				frame.myCommands.b(new SetFPSCommand((int)entity_info.MeshAnimator().getCurrentSequence().myFPS));
			}

			JsonSerializer serializer = new JsonSerializer();
			frame.serialize(serializer);

			return frame;
		}

		/// <summary>
		/// Ignored unless paused and not blocked.
		/// </summary>
		private void OnMouseClick (MouseClickEvent l)
		{
			if (!Game2.IsPaused() || isInputBlocked)
				return;

			if (isPickingMode)
			{
				isPickingMode = !l.isLeftButtonClick;
				return;
			}

			// the fog-of-war brush (FogOfWarPanel) suppresses the selection: its buttons paint, as in OnRubberBandSelection
			if (SelectionManager.IsEventSuppressed())
				return;

			// Clicks with Alt or Ctrl held do nothing here.
			if (Game2.Windows.isAnyAltPressed() || Game2.Windows.isAnyControlPressed())
				return;

			// A click on empty space, or any right click, clears the selection.
			if (Game2.Windows.isRaycastHitsEmpty() || !l.isLeftButtonClick)
			{
				SelectionManager.DeselectAll(this, true);
			}

			// A right click opens the context menu at the mouse's world X/Y, keeping the menu's
			// own Z, unless the menu is already open.
			if (!l.isLeftButtonClick && !contextMenu.isActive())
			{
				contextMenu.setActive(true);
				Game2.Windows.addWindow(contextMenu, WindowType.SystemTopNoModal);
				Vector3 menuPosition = contextMenu.transform.position;
				Vector3 mousePosition = Game2.GameCamera().ScreenToWorldPoint(WindowManager.getMousePoint());
				contextMenu.transform.position = new Vector3(mousePosition.x, mousePosition.y, menuPosition.z);
			}
		}

		/// <summary>
		/// Ignored while selection events are suppressed, unless paused and not blocked, for a
		/// zero-size band, or with Ctrl held. Without Shift the selection is replaced; with Shift
		/// each entity inside the band is toggled.
		/// </summary>
		private void OnRubberBandSelection (RubberBandSelectionEvent l)
		{
			if (SelectionManager.IsEventSuppressed())
				return;

			if (!Game2.IsPaused() || isInputBlocked)
				return;

			if (l.bounds.size.x == 0f && l.bounds.size.y == 0f || Game2.Windows.isAnyControlPressed())
				return;

			bool additive = Game2.Windows.isAnyShiftPressed();
			if (!additive)
			{
				SelectionManager.DeselectAll(this, true);
			}

			EELevelObject level = LevelObject.getLevelObject() as EELevelObject;
			if (level == null)
				return;

			for (int i = 0; i < Configuration.GetLayersNumber(); i ++)
			{
				List <GameEntity> entities = level.getEntities(i);
				for (int j = entities.Count - 1; j >= 0; j --)
				{
					GameEntity entity = entities[j];
					TransformComponent transform = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
					// Only the entity's pivot is tested: its world position is converted to
					// viewport coordinates and checked against the band's bounds.
					if (l.bounds.Contains(Game2.GameCamera().WorldToViewportPoint(transform.Target().transform.position)))
					{
						if (additive)
						{
							if (SelectionManager.Contains(entity))
							{
								SelectionManager.Deselect(entity, this, false);
							}
							else
							{
								SelectionManager.Select(entity, this, false, false);
							}
						}
						else if (!SelectionManager.Contains(entity))
						{
							SelectionManager.Select(entity, this, false, false);
						}
					}
				}
			}

			UpdateSelectionUI(false);
		}
	}
}
