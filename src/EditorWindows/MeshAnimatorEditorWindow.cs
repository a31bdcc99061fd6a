using App.Trees;
using Application;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.ui.std;
using ni.ui.std.timeline;
using ni.utils.str;

namespace EditorWindows
{
    /// <summary>
    /// Host of the mesh animation ("MA") editor. Opened with
    /// Game2.Windows.openWindow&lt;MeshAnimatorEditorWindow&gt;(EditorWindowId, ...) once DebugTools.RegisterShortcuts has
    /// registered its fabric (cheat mode). It pauses the game, makes the keyboard editor (DebugTools) when there is
    /// none and opens the toolbar (MainPanel, Data/Windows/MAEditorComponents/MAEditorToolbarWindow) and the
    /// button panel with the layers, sequences, parts, mesh animator, renderer and transform windows
    /// (Data/Windows/MAEditorComponents/MeshAnimatorEditorPanel).
    /// Toolbar: choosing an object opens it for editing (in library mode, with an object open, adds it as a part);
    /// New object opens an empty composite under the typed name; Save writes the composite under the typed name
    /// (Assets/Resources/Common/Animation/custom/&lt;name&gt;MA.txt); Reload opens it again; Exit closes the editor;
    /// Timeline shows or hides the key-frame timeline (ni.ui.std.timeline.TimelinePanel, on the screen canvas) of the
    /// edited sequence: a frame clicked is the editor's frame, Add Key takes the parts' places at that frame as key
    /// frames, Remove Key drops them, Set Length makes that frame the sequence's last, Play and Pause run and stop the
    /// composite.
    /// </summary>
    public class MeshAnimatorEditorWindow : UIWindowBaseObject
    {
        public static readonly Str EditorWindowId = Str.create("Data/Windows/MeshAnimatorEditorWindow");

        public static readonly Str ToolbarWindowPath = Str.create("Data/Windows/MAEditorComponents/MAEditorToolbarWindow");
        public static readonly Str PanelWindowPath = Str.create("Data/Windows/MAEditorComponents/MeshAnimatorEditorPanel");

        private MeshAnimationEditor myEditor;
        private EditorToolbarWindow myMainPanel;
        private MeshAnimatorEditorPanel myPropertiesPanel;
        private Str myObjectName = Str.Empty;
        private TimelinePanel myTimeline;

        /// <summary>the toolbar of the editor</summary>
        public EditorToolbarWindow MainPanel
        {
            get { return myMainPanel; }
        }

        protected override void onCreated()
        {
            base.onCreated();
            if (myEditor != null)
            {
                // made by the fabric, then loaded from its file: everything is there already
                return;
            }

            // The game is paused before the editor takes over the window.
            Game2.IsPaused(true);
            myEditor = DebugTools.GetKeyboardEditor();
            if (myEditor == null)
            {
                // Creates the keyboard editor only when none exists; otherwise the existing one is
                // reused.
                DebugTools.CreateKeyboardEditor();
                myEditor = DebugTools.GetKeyboardEditor();
            }
            // The editor is pointed at this window before the panels open, because it calls back
            // into this window.
            myEditor.SetTargetObject(this);

            myPropertiesPanel = Game2.Windows.openWindow<MeshAnimatorEditorPanel>(PanelWindowPath, WindowType.SystemTopNoModal);
            // The properties panel opens first; the toolbar is then given this window for its add
            // button.
            myMainPanel = Game2.Windows.openWindow<EditorToolbarWindow>(ToolbarWindowPath, WindowType.SystemTopNoModal);
            myMainPanel.SetupAddButton(this);
            // Each toolbar button is optional: a toolbar file without it just leaves that button
            // unwired.
            if (myMainPanel.SaveButton != null)
            {
                myMainPanel.SaveButton.addListener(OnSavePressed);
            }
            if (myMainPanel.ReloadButton != null)
            {
                myMainPanel.ReloadButton.addListener(OnReloadPressed);
            }
            if (myMainPanel.ExitButton != null)
            {
                myMainPanel.ExitButton.addListener(OnExitPressed);
            }
            if (myMainPanel.TimelineButton != null)
            {
                myMainPanel.TimelineButton.addListener(OnTimelinePressed);
            }
            listenEvents<EditorRefreshEvent>(OnEditorRefresh);

            listenEvents<NamedFlagEvent>(OnObjectChosen);
            listenEvents<NameEvent>(OnNewObject);
        }

        /// <summary>the name under which the edited object is saved (the toolbar's name field)</summary>
        public Str getObjectName()
        {
            if (myMainPanel != null && myMainPanel.newObjectNameInput != null)
            {
                string text = myMainPanel.newObjectNameInput.getText();
                // Text typed in the name field takes precedence; an empty field falls back to the
                // last opened or saved name.
                if (!string.IsNullOrEmpty(text))
                {
                    return Str.create(text);
                }
            }
            return myObjectName;
        }

        /// <summary>opens an animator (or, when none has that name, an empty composite) for editing</summary>
        public void openObject(Str objectName)
        {
            if (Str.isNullOrEmpty(objectName))
            {
                // An empty name is ignored and the current object stays open.
                return;
            }
            // The name is stored first, so Reload reopens this object.
            myObjectName = objectName;
            if (myMainPanel != null && myMainPanel.newObjectNameInput != null)
            {
                myMainPanel.newObjectNameInput.setText(objectName.String);
            }
            // no frame of the object closed is kept: its key frames are not taken from the new object's parts
            myEditor.SetCurrentFrame(-1);
            myEditor.LoadAnimator(objectName);
        }

        /// <summary>whether the edited sequence (or camera) holds key frames at that frame</summary>
        public bool IsKeyFrame(int frame)
        {
            MeshAnimator animator = myEditor != null ? myEditor.GetMeshAnimator() : null;
            if (animator == null || animator.getCurrentSequence() == null)
            {
                return false;
            }
            // Each call fills a new list; any key frame at the frame makes it count.
            IndexedList<KeyFrame> keyFrames = new IndexedList<KeyFrame>(8);
            animator.getCurrentSequence().loadKeyFrames(frame, keyFrames);
            return !keyFrames.isEmpty();
        }

        /// <summary>the sequence window: which sequences/cameras take the edited key frames</summary>
        public SequencesWindow GetPropertiesPanel()
        {
            return myPropertiesPanel != null ? myPropertiesPanel.GetSequenceWindow() : null;
        }

        /// <summary>an object was opened: the windows show its parts and sequences</summary>
        public void InitializeEditor()
        {
            if (myPropertiesPanel != null)
            {
                myPropertiesPanel.ShowPanel();
            }
        }

        /// <summary>the transform window follows the part moved with the keys</summary>
        public void updateTransformProperty()
        {
            TransformComponentWindow.updateTransformProperties();
        }

        /// <summary>shows or hides the editor's windows (the toolbar's "+" button shows them again)</summary>
        public void SetEditorActive(bool active)
        {
            if (myMainPanel != null)
            {
                myMainPanel.setActive(active);
            }
            if (myPropertiesPanel != null)
            {
                myPropertiesPanel.SetVisibleState(active);
            }
        }

        /// <summary>drops the part selection: the property windows show the whole composite (the button panel of
        /// the windows is shown again when it was closed)</summary>
        public void ClearProperties()
        {
            // The panel is toggled only when hidden, so a visible panel is not closed.
            if (myPropertiesPanel != null && !myPropertiesPanel.isActive())
            {
                myPropertiesPanel.ToggleVisible();
            }
            if (myEditor != null)
            {
                myEditor.ClearSelection(false);
            }
            if (myPropertiesPanel != null && myEditor != null && myEditor.HasRootEntity())
            {
                myPropertiesPanel.ShowPanel();
            }
        }

        private void OnObjectChosen(NamedFlagEvent chosen)
        {
            // Adding a part needs an open object. Without one, even a Flag set to true opens the
            // name instead.
            if (chosen.Flag && myEditor.HasRootEntity())
            {
                // The chosen name serves as both arguments.
                myEditor.AddPart(chosen.Name, chosen.Name, PartTypeEnum.normal, false);
                Game2.Events.fireEvent(new SceneResetEvent());
                return;
            }
            openObject(chosen.Name);
        }

        private void OnNewObject(NameEvent newObject)
        {
            openObject(newObject.Name);
        }

        private void OnSavePressed(NIButtonBase button)
        {
            Str name = getObjectName();
            // Nothing is saved without a name or an open object. The name is kept only after
            // saving, so Reload opens what was saved.
            if (!Str.isNullOrEmpty(name) && myEditor.HasRootEntity())
            {
                myEditor.SaveAnimator(name);
                myObjectName = name;
            }
        }

        private void OnReloadPressed(NIButtonBase button)
        {
            openObject(myObjectName);
        }

        private void OnTimelinePressed(NIButtonBase button)
        {
            // The first press creates a visible timeline; later presses toggle its visibility.
            if (myTimeline == null)
            {
                myTimeline = TimelinePanel.create();
                TransformUtils.addChild(UIHelper.getOrCreateCanvas(), myTimeline.getGameObject());
                myTimeline.setDelegates(OnPlayPressed, OnPausePressed);
                myTimeline.getTimelineGrid().setDelegates(OnFrameSelected, OnKeyFrameChanged, OnLastFrameChanged);
            }
            else
            {
                myTimeline.getGameObject().SetActive(!myTimeline.getGameObject().activeSelf);
            }
            // Does nothing while the timeline is hidden, so a timeline just hidden is not redrawn.
            refreshTimeline();
        }

        /// <summary>the timeline shows the edited sequence: the current frame, the key frames, the last frame</summary>
        private void refreshTimeline()
        {
            if (myTimeline == null || !myTimeline.getGameObject().activeSelf)
            {
                return;
            }
            System.Collections.Generic.List<int> keyFrames = new System.Collections.Generic.List<int>();
            // With no sequence, the grid is shown with no key frames and a last frame of -1.
            int lastFrame = -1;
            MeshAnimator animator = myEditor != null ? myEditor.GetMeshAnimator() : null;
            Sequence sequence = animator != null ? animator.getCurrentSequence() : null;
            if (sequence != null)
            {
                if (sequence.myKeyFrames != null)
                {
                    for (int i = 0; i < sequence.myKeyFrames.A(); i++)
                    {
                        keyFrames.Add(sequence.myKeyFrames.b(i).myFrame);
                    }
                }
                // A composite of 24 frames has 23 as its last frame.
                lastFrame = sequence.myFramesCountForComposite - 1;
            }
            // With no current frame (-1), frame 0 is shown.
            myTimeline.getTimelineGrid().show(myEditor != null ? UnityEngine.Mathf.Max(0, myEditor.GetCurrentFrame()) : 0, keyFrames, lastFrame);
        }

        private void OnEditorRefresh(EditorRefreshEvent refresh)
        {
            refreshTimeline();
        }

        private void OnFrameSelected(int frame)
        {
            if (myEditor.GetMeshAnimator() != null)
            {
                myEditor.SetFrame(frame);
            }
        }

        private void OnKeyFrameChanged(int frame, bool isKeyFrame)
        {
            if (myEditor.GetMeshAnimator() == null)
            {
                return;
            }
            if (!isKeyFrame)
            {
                // Unchecking removes that frame's key frames. Checking takes the parts' places
                // only when the frame has no key frames yet.
                myEditor.RemoveKeyFrames(frame);
            }
            else if (!IsKeyFrame(frame))
            {
                // The editor moves to the frame before ApplyFrame stores it.
                myEditor.SetFrame(frame);
                myEditor.ApplyFrame(frame);
            }
            // In every case the editor ends on the clicked frame.
            myEditor.SetFrame(frame);
        }

        private void OnLastFrameChanged(int frame)
        {
            MeshAnimator animator = myEditor.GetMeshAnimator();
            if (animator == null || animator.getCurrentSequence() == null)
            {
                return;
            }
            int current = myEditor.GetCurrentFrame();
            // Edits are stored before the length changes.
            myEditor.RefreshKeyFrames();
            // the edit is stored: the reset pose below is not one (SetFrame stores nothing without a current frame)
            myEditor.SetCurrentFrame(-1);
            // The grid gives the last frame: choosing 23 makes the composite 24 frames long.
            animator.getCurrentSequence().myFramesCountForComposite = frame + 1;
            // The sequence is switched to itself by name with Force, so the new length takes
            // effect.
            animator.setSequence(animator.getCurrentSequenceName(false), SequenceSwitchType.Force);
            // The editor frame is kept within 0..frame: -1 becomes 0, and 30 becomes 23 when the
            // last frame is 23.
            myEditor.SetFrame(UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(0, current), frame));
        }

        // the composite runs through its frames (the animator is busy while the editor holds it at a frame)
        private void OnPlayPressed()
        {
            MeshAnimator animator = myEditor.GetMeshAnimator();
            if (animator != null)
            {
                // Edits are stored before the composite starts running.
                myEditor.RefreshKeyFrames();
                animator.getEntity().a<AnimationComponent>(AnimationComponent.TypeId).IsBusy = false;
            }
        }

        // the composite stops at the frame it plays: that frame is the editor's
        private void OnPausePressed()
        {
            MeshAnimator animator = myEditor.GetMeshAnimator();
            if (animator != null)
            {
                animator.getEntity().a<AnimationComponent>(AnimationComponent.TypeId).IsBusy = true;
                // the parts stand where the play left them: no key frame of the frame held before takes their places
                myEditor.SetCurrentFrame(-1);
                myEditor.SetFrame(animator.getCurrentSequenceFrame());
            }
        }

        private void OnExitPressed(NIButtonBase button)
        {
            if (myPropertiesPanel != null)
            {
                // The properties panel is hidden before the editor closes.
                myPropertiesPanel.SetVisibleState(false);
            }
            myEditor.CloseEditor();
            destroy();
        }

        protected override void onDestroyEvent()
        {
            // Either window may already be destroyed on its own, so each is destroyed only while
            // alive.
            if (myMainPanel != null && myMainPanel.isAlive())
            {
                myMainPanel.destroy();
            }
            if (myPropertiesPanel != null && myPropertiesPanel.isAlive())
            {
                myPropertiesPanel.destroy();
            }
            if (myTimeline != null)
            {
                // The timeline is not a window, so its GameObject is destroyed directly.
                UnityEngine.Object.Destroy(myTimeline.getGameObject());
                myTimeline = null;
            }
            myMainPanel = null;
            myPropertiesPanel = null;
            // The base runs last, after the windows this one opened are gone.
            base.onDestroyEvent();
        }
    }
}
