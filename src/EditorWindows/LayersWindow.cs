/*
 * Lists the mesh animator editor's parts as selectable rows, rebuilt from scratch on scene-reset
 * and editor-refresh events. Each row can select its part in the editor. Every row except Main can
 * also move one step in the layer order; each move swaps two names, updates part Z and rebuilds
 * the whole list. Rows are interactive only while the editor has no current frame.
 */
using UnityEngine;

namespace EditorWindows
{
    public class LayersWindow : EditorWindowBase
    {
        private readonly System.Collections.Generic.List<SelectableItemRow> items = new System.Collections.Generic.List<SelectableItemRow>();

        private Gameplay.MeshAnimationEditor editor;
        private Gameplay.J partContainer;

        /// <summary>
        /// Key strings supplied to EditorWindowBase through these overrides.
        /// </summary>
        public override string GetXKey() { return "LayersWindowX"; }
        public override string GetYKey() { return "LayersWindowY"; }
        public override string GetActiveKey() { return "LayersWindowActive"; }

        private static readonly ni.utils.str.Str MainPartName = ni.utils.str.Str.create("Main");
        private static readonly ni.utils.str.Str LayerPartItemPath = ni.utils.str.Str.create("Data/Windows/MAEditorComponents/LayerPartItem");

        protected override void onCreated()
        {
            base.onCreated();
            editor = global::Game.DebugTools.GetKeyboardEditor();
            partContainer = getChildByName<Gameplay.J>("LayerPartContainerScroll");
            partContainer.clearRows();
            listenEvents<EditorEvents.SceneResetEvent>(OnSceneReset);
            listenEvents<EditorEvents.EditorRefreshEvent>(OnEditorRefresh);
        }

        private void OnSceneReset(EditorEvents.SceneResetEvent g) { RebuildItems(); }
        private void OnEditorRefresh(EditorEvents.EditorRefreshEvent g) { RebuildItems(); }

        public override void SetComponentsEnabled(bool g = true)
        {
            base.SetComponentsEnabled(g);
            for (int i = 0; i < items.Count; i++)
                items[i].SetInteractable(g);
        }

        public void RebuildItems()
        {
            ClearItems();
            editor.SortPartNames();
            editor.updatePartsZ();

            System.Collections.Generic.List<ni.utils.str.Str> partNames = editor.GetPartNames();

            // Rows are built from the last part name to the first, so the last name in the
            // editor's list gets the first row.
            for (int i = partNames.Count - 1; i >= 0; i--)
            {
                EditorEvents.GameEntity partEntity = editor.FindPartEntity(partNames[i]);
                SelectableItemRow item = global::Application.Game2.Windows.createAsControl<SelectableItemRow>("LayerPartItem");
                item.loadFromFile(LayerPartItemPath);
                item.SetItemName(partNames[i]);

                // Acts like a radio group: a click unchecks every row, checks this one and adds
                // the part's entity to the editor selection.
                item.GetItemCheckbox().addListener((ni.game.based.ui.NIButtonBase g) =>
                {
                    for (int j = 0; j < items.Count; j++)
                        items[j].IsChecked(false);
                    item.IsChecked(true);
                    editor.AddToSelection(partEntity, true);
                });

                // Main has its move buttons hidden, so it is never the row that starts a swap.
                if (partNames[i].Equals(MainPartName))
                {
                    item.GetButtonDown().setActive(false);
                    item.GetButtonUp().setActive(false);
                }
                else
                {
                    // Down swaps the part with the name before it in the list returned by
                    // GetPartNames. With Main, Arm, Leg, pressing Down on Leg (index 2) gives
                    // Main, Leg, Arm. A part at index 0 stays put.
                    item.GetButtonDown().addListener((ni.game.based.ui.NIButtonBase g) =>
                    {
                        int j = partNames.IndexOf(item.GetItemName());
                        if (j > 0)
                        {
                            int target = j - 1;
                            ni.utils.str.Str swap = partNames[target];
                            partNames[target] = partNames[j];
                            partNames[j] = swap;
                            editor.updatePartsZ();
                            updateItemOrder();
                        }
                    });

                    // Up mirrors Down, swapping with the next name unless the part is already
                    // last.
                    item.GetButtonUp().addListener((ni.game.based.ui.NIButtonBase g) =>
                    {
                        int j = partNames.IndexOf(item.GetItemName());
                        if (j < partNames.Count - 1)
                        {
                            int target = j + 1;
                            ni.utils.str.Str swap = partNames[target];
                            partNames[target] = partNames[j];
                            partNames[j] = swap;
                            editor.updatePartsZ();
                            updateItemOrder();
                        }
                    });
                }

                items.Add(item);
                partContainer.addRow(item, 0.45f);
            }

            SetComponentsEnabled(!editor.HasCurrentFrame());
        }

        /// <summary>
        /// Re-adds the existing rows in their current order without recreating them.
        /// </summary>
        private void RelayoutItems()
        {
            partContainer.clearRows();
            for (int i = 0; i < items.Count; i++)
                partContainer.addRow(items[i], 0.45f);
        }

        /// <summary>
        /// Reorders by a full rebuild, which runs SortPartNames and updatePartsZ again.
        /// </summary>
        public void updateItemOrder() { RebuildItems(); }

        public void ClearItems()
        {
            // Rows are detached from the container before they are destroyed, and then the list is
            // emptied so SetComponentsEnabled only touches live rows.
            partContainer.clearRows();
            for (int i = 0; i < items.Count; i++)
                items[i].destroy();
            items.Clear();
        }
    }
}
