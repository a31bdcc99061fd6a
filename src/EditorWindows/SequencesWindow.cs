/*
 * Shows the sequences of the editor's mesh animator as a two-level tree: one row per sequence,
 * with its cameras as child rows that appear only when the sequence row is expanded. Each row has
 * an include checkbox and a select checkbox, and include states propagate between a parent and its
 * children. Selecting a row switches the animator, resets the frame to 0 and fires
 * MeshAnimatorChangedEvent. The tree is rebuilt whenever a SelectionClearedEvent arrives, and a
 * name field and button add new sequences through the editor.
 */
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

            sequenceContainer.clearRows();

            listenEvents<EditorEvents.SelectionClearedEvent>(OnSelectionCleared);
        }

        private void OnNewSequencePressed(ni.game.based.ui.NIButtonBaseMesh h) { editor.AddSequence(newSequenceNameInput.getText(), true); }
        /// <summary>
        /// Lowercases the name and keeps only a-z and 0-9, so "Walk Cycle" becomes "walkcycle".
        /// </summary>
        private void OnSequenceNameEdited() { newSequenceNameInput.setText(System.Text.RegularExpressions.Regex.Replace(newSequenceNameInput.getText().ToLower(), @"[^a-z0-9]", string.Empty)); }

        public System.Collections.Generic.List<DetailPanels.SequenceRow> GetSequenceItems() { return sequenceItems; }

        private void OnSelectionCleared(EditorEvents.SelectionClearedEvent h) { RebuildSequences(); }

        /// <summary>
        /// Starts from an empty tree; with no mesh animator, nothing is built.
        /// </summary>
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
                    item.setItemName(sequences.b(i));
                    item.setIncluded(true);

                    // Including or excluding a sequence sets the same state on all of its camera
                    // rows.
                    item.getIncludeCheckbox().addListener((ni.game.based.ui.NIButtonBase h) =>
                    {
                        bool isChecked = item.isIncluded();
                        System.Collections.Generic.List<TreeRow> children = item.getChildRows();
                        for (int k = 0; k < children.Count; k++)
                            ((DetailPanels.SequenceRow)children[k]).getIncludeCheckbox().setChecked(isChecked);
                    });

                    // Selecting a sequence force-switches the animator to it, sets
                    // isSequenceSelected and jumps to frame 0. It then makes this the only
                    // selected row before announcing the change.
                    item.getSelectCheckbox().addListener((ni.game.based.ui.NIButtonBase h) =>
                    {
                        editor.RefreshKeyFrames();
                        meshAnimator.setSequence(item.getItemName(), ni.animation.mesh.SequenceSwitchType.Force);
                        isSequenceSelected = true;
                        editor.SetFrame(0);
                        DeselectAll();
                        item.setSelected(true);
                        global::Application.Game2.Events.fireEvent(new EditorEvents.MeshAnimatorChangedEvent());
                    });

                    // The row for the animator's current sequence starts checked and sets
                    // isSequenceSelected.
                    if (meshAnimator.getCurrentSequenceName(false) == sequences.b(i)) { item.getSelectCheckbox().setChecked(true); isSequenceSelected = true; }
                    sequenceItems.Add(item);
                    sequenceContainer.addRow(item, 0.45f);

                    // Camera rows are created hidden and kept only as child rows here; the expand
                    // handler below puts them into the container.
                    App.Trees.IndexedList<ni.animation.mesh.Sequence> camList = meshAnimator.getSequence(sequences.b(i)).myCameras;
                    if (camList != null)
                    {
                        for (int j = 0; j < camList.A(); j++)
                        {
                            // In C# a for-loop variable is shared by all iterations, so the
                            // camera's select handler captures this per-iteration copy instead of
                            // j.
                            int camIndex = j;
                            DetailPanels.SequenceRow camera = global::Application.Game2.Windows.createAsControl<DetailPanels.SequenceRow>("CameraListItem");
                            camera.loadFromFile(CameraItemPath);
                            // Camera rows are labelled by their index: 0, 1, 2 and so on.
                            camera.setItemName(ni.utils.str.Str.create(j.ToString()));
                            camera.setIncluded(true);
                            camera.setActive(false);

                            // Checking a camera always includes its sequence. Unchecking one
                            // leaves the sequence included only while some child is still
                            // included: with two included cameras, unchecking camera 0 keeps the
                            // sequence included, and then unchecking camera 1 excludes it.
                            camera.getIncludeCheckbox().addListener((ni.game.based.ui.NIButtonBase h) =>
                            {
                                bool isChecked = camera.isIncluded();
                                if (isChecked)
                                {
                                    item.setIncluded(true);
                                    return;
                                }

                                System.Collections.Generic.List<TreeRow> children = item.getChildRows();
                                for (int k = 0; k < children.Count; k++)
                                    isChecked = isChecked || ((DetailPanels.SequenceRow)children[k]).isIncluded();

                                item.setIncluded(isChecked);
                            });

                            // Selecting a camera force-switches to the parent sequence, then sets
                            // the camera index and clears isSequenceSelected, so that flag is
                            // false while a camera row is selected.
                            camera.getSelectCheckbox().addListener((ni.game.based.ui.NIButtonBase h) =>
                            {
                                editor.RefreshKeyFrames();
                                meshAnimator.setSequence(item.getItemName(), ni.animation.mesh.SequenceSwitchType.Force);
                                meshAnimator.setCameraIndex(camIndex);
                                isSequenceSelected = false;
                                editor.SetFrame(0);
                                DeselectAll();
                                camera.setSelected(true);
                                global::Application.Game2.Events.fireEvent(new EditorEvents.MeshAnimatorChangedEvent());
                            });

                            item.addChildRow(camera);
                        }
                    }

                    // Expanding inserts the camera rows right after the sequence row. Inserting
                    // from the last camera backwards at the same index keeps their order: with the
                    // sequence at row 2 and cameras 0, 1, 2, inserting 2, then 1, then 0 at row 3
                    // leaves 0, 1, 2. Collapsing removes them again.
                    item.getExpandCheckbox().addListener((ni.game.based.ui.NIButtonBase h) =>
                    {
                        if (item.isExpanded())
                        {
                            int childrenCount = sequenceContainer.indexOfRow(item) + 1;
                            System.Collections.Generic.List<TreeRow> cameras = item.getChildRows();
                            for (int k = cameras.Count - 1; k >= 0; k--)
                            {
                                sequenceContainer.insertRow(childrenCount, cameras[k], 0.45f);
                            }
                        }
                        else
                        {
                            System.Collections.Generic.List<TreeRow> cameras = item.getChildRows();
                            for (int k = 0; k < cameras.Count; k++) { sequenceContainer.removeRow(cameras[k]); }
                        }
                    });
                }

                // Select-all starts checked, and toggling it sets every sequence row and every
                // camera row to its own state.
                selectAllCheckbox.setChecked(true);
                selectAllCheckbox.addListener((ni.game.based.ui.NIButtonBase h) =>
                {
                    bool isChecked = selectAllCheckbox.isChecked();
                    for (int i = 0; i < sequenceItems.Count; i++)
                    {
                        sequenceItems[i].setIncluded(isChecked);
                        System.Collections.Generic.List<TreeRow> children = sequenceItems[i].getChildRows();
                        for (int j = 0; j < children.Count; j++)
                            ((DetailPanels.SequenceRow)children[j]).setIncluded(isChecked);
                    }
                });
            }
        }

        /// <summary>
        /// Clears selection on every sequence and camera row; the select handlers then select
        /// exactly one row.
        /// </summary>
        public void DeselectAll()
        {
            for (int i = 0; i < sequenceItems.Count; i++)
            {
                sequenceItems[i].setSelected(false);
                System.Collections.Generic.List<TreeRow> children = sequenceItems[i].getChildRows();
                for (int j = 0; j < children.Count; j++)
                    ((DetailPanels.SequenceRow)children[j]).setSelected(false);
            }
        }

        public void ClearSequences()
        {
            // The container is emptied first. Then each sequence's camera rows are destroyed and
            // its child list is cleared before the sequence row itself, which also covers camera
            // rows never inserted because their sequence stayed collapsed.
            sequenceContainer.clearRows();
            for (int i = 0; i < sequenceItems.Count; i++)
            {
                System.Collections.Generic.List<TreeRow> children = sequenceItems[i].getChildRows();
                for (int j = 0; j < children.Count; j++) { children[j].destroy(); }
                children.Clear();
                sequenceItems[i].destroy();
            }
            sequenceItems.Clear();
        }
    }
}
