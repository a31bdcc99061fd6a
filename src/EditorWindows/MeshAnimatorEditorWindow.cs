using App.Trees;
using Application;
using EditorEvents;
using Game;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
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
    /// (Assets/Resources/Common/Animation/custom/&lt;name&gt;MA.txt); Reload opens it again; Exit closes the editor.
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
        private bool myIsActive = true;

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

            Game2.IsPaused(true);
            myEditor = DebugTools.GetKeyboardEditor();
            if (myEditor == null)
            {
                DebugTools.CreateKeyboardEditor();
                myEditor = DebugTools.GetKeyboardEditor();
            }
            myEditor.SetTargetObject(this);

            myPropertiesPanel = Game2.Windows.openWindow<MeshAnimatorEditorPanel>(PanelWindowPath, WindowType.SystemTopNoModal);
            myMainPanel = Game2.Windows.openWindow<EditorToolbarWindow>(ToolbarWindowPath, WindowType.SystemTopNoModal);
            myMainPanel.SetupAddButton(this);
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

            listenEvents<NamedFlagEvent>(OnObjectChosen);
            listenEvents<NameEvent>(OnNewObject);
        }

        /// <summary>the name under which the edited object is saved (the toolbar's name field)</summary>
        public Str getObjectName()
        {
            if (myMainPanel != null && myMainPanel.newObjectNameInput != null)
            {
                string text = myMainPanel.newObjectNameInput.getText();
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
                return;
            }
            myObjectName = objectName;
            if (myMainPanel != null && myMainPanel.newObjectNameInput != null)
            {
                myMainPanel.newObjectNameInput.setText(objectName.String);
            }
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
            U.updateTransformProperties();
        }

        /// <summary>shows or hides the editor's windows (the toolbar's "+" button shows them again)</summary>
        public void SetEditorActive(bool active)
        {
            myIsActive = active;
            if (myMainPanel != null)
            {
                myMainPanel.setActive(active);
            }
            if (myPropertiesPanel != null)
            {
                myPropertiesPanel.SetVisibleState(active);
            }
        }

        public bool isEditorActive()
        {
            return myIsActive;
        }

        /// <summary>drops the part selection: the property windows show the whole composite</summary>
        public void ClearProperties()
        {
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
            if (chosen.Flag && myEditor.HasRootEntity())
            {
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

        private void OnExitPressed(NIButtonBase button)
        {
            if (myPropertiesPanel != null)
            {
                myPropertiesPanel.SetVisibleState(false);
            }
            myEditor.CloseEditor();
            destroy();
        }

        protected override void onDestroyEvent()
        {
            if (myMainPanel != null && myMainPanel.isAlive())
            {
                myMainPanel.destroy();
            }
            if (myPropertiesPanel != null && myPropertiesPanel.isAlive())
            {
                myPropertiesPanel.destroy();
            }
            myMainPanel = null;
            myPropertiesPanel = null;
            base.onDestroyEvent();
        }
    }
}
