using UnityEngine;

namespace EditorWindows
{
    public class SequencesWindow : EditorWindowBase
    {
        public bool isSequenceSelected;
        public ni.game.based.ui.InputFieldObject newSequenceNameInput;
        private ni.game.based.ui.NIButtonMesh newSequenceButton;

        private Gameplay.MeshAnimationEditor editor;
        private readonly System.Collections.Generic.List<DetailPanels.SequenceRow> sequenceItems = new System.Collections.Generic.List<DetailPanels.SequenceRow>();
        private Gameplay.J sequenceContainer;

        private ni.game.based.ui.NICheckbox selectAllCheckbox;

        public override string GetXKey() { return "SequencesWindowX"; }
        public override string GetYKey() { return "SequencesWindowY"; }
        public override string GetActiveKey() { return "SequencesWindowActive"; }

        private static readonly ni.utils.str.Str SequenceItemPath = ni.utils.str.Str.create("Data/Windows/MAEditorComponents/SequenceItem");
        private static readonly ni.utils.str.Str CameraItemPath = ni.utils.str.Str.create("Data/Windows/MAEditorComponents/CameraItem");
        private static readonly ni.utils.str.Str DefaultSequenceName = ni.utils.str.Str.create("newSequence");

        protected override void onCreated()
        {
            base.onCreated();
            editor = global::Game.DebugTools.GetKeyboardEditor();
            sequenceContainer = getChildByName<Gameplay.J>("SequenceContainerScroll");
            selectAllCheckbox = getChildByName<ni.game.based.ui.NICheckbox>("SelectAllCheck");

            newSequenceButton = getChildByName<ni.game.based.ui.NIButtonMesh>("NewSequenceButton");
            newSequenceButton.addListener(OnNewSequencePressed);
            newSequenceNameInput = getChildByName<ni.game.based.ui.InputFieldObject>("NewSequenceNameInputField");
            newSequenceNameInput.setText(DefaultSequenceName.String);
            newSequenceNameInput.setOnEndEditDelegate(OnSequenceNameEdited);

            newSequenceNameInput.setActive(false);
            newSequenceNameInput.setActive(true);

            sequenceContainer.d();

            listenEvents<EditorEvents.SelectionClearedEvent>(OnSelectionCleared);
        }

        private void OnNewSequencePressed(ni.game.based.ui.NIButtonBaseMesh h) { editor.AddSequence(newSequenceNameInput.getText(), true); }
        private void OnSequenceNameEdited() { newSequenceNameInput.setText(System.Text.RegularExpressions.Regex.Replace(newSequenceNameInput.getText().ToLower(), @"[^a-z0-9]", string.Empty)); }

        public System.Collections.Generic.List<DetailPanels.SequenceRow> GetSequenceItems() { return sequenceItems; }

        private void OnSelectionCleared(EditorEvents.SelectionClearedEvent h) { RebuildSequences(); }

        public void RebuildSequences()
        {
            ClearSequences();
            ni.animation.mesh.MeshAnimator meshAnimator = editor.GetMeshAnimator();
            if (meshAnimator != null)
            {
                App.Trees.IndexedList<ni.utils.str.Str> sequences = meshAnimator.getSequences();
                for (int i = 0; i < sequences.A(); i++)
                {
                    DetailPanels.SequenceRow item = global::Application.Game2.Windows.createAsControl<DetailPanels.SequenceRow>("SequenceListItem");
                    item.loadFromFile(SequenceItemPath);
                    item.A(sequences.b(i));
                    item.C(true);

                    item.g().addListener((ni.game.based.ui.NIButtonBase h) =>
                    {
                        bool isChecked = item.F();
                        System.Collections.Generic.List<TreeRow> children = item.e();
                        for (int k = 0; k < children.Count; k++)
                            ((DetailPanels.SequenceRow)children[k]).g().setChecked(isChecked);
                    });

                    item.G().addListener((ni.game.based.ui.NIButtonBase h) =>
                    {
                        editor.RefreshKeyFrames();
                        meshAnimator.setSequence(item.h(), ni.animation.mesh.SequenceSwitchType.Force);
                        isSequenceSelected = true;
                        editor.SetFrame(0);
                        DeselectAll();
                        item.b(true);
                        global::Application.Game2.Events.fireEvent(new EditorEvents.MeshAnimatorChangedEvent());
                    });

                    if (meshAnimator.getCurrentSequenceName(false) == sequences.b(i)) { item.G().setChecked(true); isSequenceSelected = true; }
                    sequenceItems.Add(item);
                    sequenceContainer.A(item, 0.45f);

                    App.Trees.IndexedList<ni.animation.mesh.Sequence> camList = meshAnimator.getSequence(sequences.b(i)).myCameras;
                    if (camList != null)
                    {
                        for (int j = 0; j < camList.A(); j++)
                        {
                            int camIndex = j;
                            DetailPanels.SequenceRow camera = global::Application.Game2.Windows.createAsControl<DetailPanels.SequenceRow>("CameraListItem");
                            camera.loadFromFile(CameraItemPath);
                            camera.A(ni.utils.str.Str.create(j.ToString()));
                            camera.C(true);
                            camera.setActive(false);

                            camera.g().addListener((ni.game.based.ui.NIButtonBase h) =>
                            {
                                bool isChecked = camera.F();
                                if (isChecked)
                                {
                                    item.C(true);
                                    return;
                                }

                                System.Collections.Generic.List<TreeRow> children = item.e();
                                for (int k = 0; k < children.Count; k++)
                                    isChecked = isChecked || ((DetailPanels.SequenceRow)children[k]).F();

                                item.C(isChecked);
                            });

                            camera.G().addListener((ni.game.based.ui.NIButtonBase h) =>
                            {
                                editor.RefreshKeyFrames();
                                meshAnimator.setSequence(item.h(), ni.animation.mesh.SequenceSwitchType.Force);
                                meshAnimator.setCameraIndex(camIndex);
                                isSequenceSelected = false;
                                editor.SetFrame(0);
                                DeselectAll();
                                camera.b(true);
                                global::Application.Game2.Events.fireEvent(new EditorEvents.MeshAnimatorChangedEvent());
                            });

                            item.A((TreeRow)camera);
                        }
                    }

                    item.H().addListener((ni.game.based.ui.NIButtonBase h) =>
                    {
                        if (item.f())
                        {
                            int childrenCount = sequenceContainer.a(item) + 1;
                            System.Collections.Generic.List<TreeRow> cameras = item.e();
                            for (int k = cameras.Count - 1; k >= 0; k--)
                            {
                                sequenceContainer.A(childrenCount, cameras[k], 0.45f);
                            }
                        }
                        else
                        {
                            System.Collections.Generic.List<TreeRow> cameras = item.e();
                            for (int k = 0; k < cameras.Count; k++) { sequenceContainer.A(cameras[k]); }
                        }
                    });
                }

                selectAllCheckbox.setChecked(true);
                selectAllCheckbox.addListener((ni.game.based.ui.NIButtonBase h) =>
                {
                    bool isChecked = selectAllCheckbox.isChecked();
                    for (int i = 0; i < sequenceItems.Count; i++)
                    {
                        sequenceItems[i].C(isChecked);
                        System.Collections.Generic.List<TreeRow> children = sequenceItems[i].e();
                        for (int j = 0; j < children.Count; j++)
                            ((DetailPanels.SequenceRow)children[j]).C(isChecked);
                    }
                });
            }
        }

        public void DeselectAll()
        {
            for (int i = 0; i < sequenceItems.Count; i++)
            {
                sequenceItems[i].b(false);
                System.Collections.Generic.List<TreeRow> children = sequenceItems[i].e();
                for (int j = 0; j < children.Count; j++)
                    ((DetailPanels.SequenceRow)children[j]).b(false);
            }
        }

        public void ClearSequences()
        {
            sequenceContainer.d();
            for (int i = 0; i < sequenceItems.Count; i++)
            {
                System.Collections.Generic.List<TreeRow> children = sequenceItems[i].e();
                for (int j = 0; j < children.Count; j++) { children[j].destroy(); }
                children.Clear();
                sequenceItems[i].destroy();
            }
            sequenceItems.Clear();
        }
    }
}
