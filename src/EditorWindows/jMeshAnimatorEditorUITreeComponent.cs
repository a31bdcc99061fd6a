/*
 * Acts as the button bar of the mesh animator editor. On creation it opens six tool windows and
 * hides them until there is content for them. Layers, sequences and sequence parts become
 * available through ShowPanel. The transform, mesh animator and renderer windows are enabled per
 * selected entity by RefreshSelection, which also runs on every ObjectSelectedEvent. Each button
 * toggles its window, and showing goes through SetVisibleState, so windows the user closed stay
 * closed.
 */
using Application;
using EditorEvents;
using Game;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace EditorWindows
{
    public class MeshAnimatorEditorPanel : EditorWindowBase
    {
        /// <summary>
        /// All six windows are opened once in onCreated and kept for the life of this panel; the
        /// other methods use them without null checks.
        /// </summary>
        private LayersWindow layersWindow;
        private SequencesWindow sequencesWindow;
        private TransformComponentWindow transformWindow;
        private SequencePartsWindow sequencePartsWindow;
        private MeshAnimatorComponentWindow meshAnimatorWindow;
        private RendererComponentWindow rendererWindow;
        private NIButton layersButton;
        private NIButton sequencesButton;
        private NIButton partsButton;
        private NIButton meshAnimatorButton;
        private NIButton rendererButton;
        private NIButton transformButton;

        public override string GetXKey()
        {
            return "PropetiesButtonPanelX";
        }

        public override string GetYKey()
        {
            return "PropetiesButtonPanelY";
        }

        public override string GetActiveKey()
        {
            return "PropetiesButtonPanelActive";
        }

        public SequencesWindow GetSequenceWindow()
        {
            return sequencesWindow;
        }

        public LayersWindow GetLayersWindow()
        {
            return layersWindow;
        }

        protected override void onCreated()
        {
            base.onCreated();
            layersWindow = Game2.Windows.openWindow<LayersWindow>(Str.create("Data/Windows/MAEditorComponents/MeshAnimatorEditorLayersWindow"), WindowType.SystemTopNoModal);
            sequencesWindow = Game2.Windows.openWindow<SequencesWindow>(Str.create("Data/Windows/MAEditorComponents/MeshAnimatorEditorSequenceWindow"), WindowType.SystemTopNoModal);
            transformWindow = Game2.Windows.openWindow<TransformComponentWindow>(Str.create("Data/Windows/MAEditorComponents/MAEditorTransformComponentWindow"), WindowType.SystemTopNoModal);
            sequencePartsWindow = Game2.Windows.openWindow<SequencePartsWindow>(Str.create("Data/Windows/MAEditorComponents/MAEditorMeshAnimatorSequencePartsWindow"), WindowType.SystemTopNoModal);
            meshAnimatorWindow = Game2.Windows.openWindow<MeshAnimatorComponentWindow>(Str.create("Data/Windows/MAEditorComponents/MAEditorMeshAnimatorComponentWindow"), WindowType.SystemTopNoModal);
            rendererWindow = Game2.Windows.openWindow<RendererComponentWindow>(Str.create("Data/Windows/MAEditorComponents/MAEditorRendererComponentWindow"), WindowType.SystemTopNoModal);
            // Hiding through SetVisibleState(false) leaves each window's stored open flag
            // unchanged. A later SetVisibleState(true) therefore brings back only the windows the
            // user left open.
            layersWindow.SetVisibleState(false);
            sequencesWindow.SetVisibleState(false);
            transformWindow.SetVisibleState(false);
            sequencePartsWindow.SetVisibleState(false);
            meshAnimatorWindow.SetVisibleState(false);
            rendererWindow.SetVisibleState(false);
            layersButton = getChildByName<NIButton>("LayersButton");
            layersButton.addListener(OnLayersButtonPressed);
            // Every button starts disabled. ShowPanel enables layers, sequences and parts, and
            // RefreshSelection enables the other three per entity.
            layersButton.setEnabled(false);
            sequencesButton = getChildByName<NIButton>("SequencesButton");
            sequencesButton.addListener(OnSequencesButtonPressed);
            sequencesButton.setEnabled(false);
            partsButton = getChildByName<NIButton>("PartsButton");
            partsButton.addListener(OnPartsButtonPressed);
            partsButton.setEnabled(false);
            meshAnimatorButton = getChildByName<NIButton>("MeshAnimatorButton");
            meshAnimatorButton.addListener(OnMeshAnimatorButtonPressed);
            meshAnimatorButton.setEnabled(false);
            rendererButton = getChildByName<NIButton>("RendererButton");
            rendererButton.addListener(OnRendererButtonPressed);
            rendererButton.setEnabled(false);
            transformButton = getChildByName<NIButton>("TransformButton");
            transformButton.addListener(OnTransformButtonPressed);
            transformButton.setEnabled(false);
            // The handler ignores the event's Target and re-reads the selection from the keyboard
            // editor.
            listenEvents<ObjectSelectedEvent>(OnObjectSelected);
        }

        public void RefreshSelection()
        {
            // Everything that depends on the selection is reset and hidden first. This way a
            // window whose bind fails for the new entity does not keep showing the previous one.
            ResetSelection();
            var entity = DebugTools.GetKeyboardEditor().GetSelectedEntity();

            if (entity != null)
            {
                // The sequence parts window is bound for any non-null entity, and no button
                // depends on this call.
                sequencePartsWindow.BindSequenceData(entity);
            }

            // Each of the remaining windows gets an enabled button only when its bind reports
            // success. Showing it still depends on that window's stored open flag.
            if (entity != null && transformWindow.loadFromEntity(entity))
            {
                transformButton.setEnabled(true);
                transformWindow.SetVisibleState(true);
            }

            if (entity != null && meshAnimatorWindow.TryBindFromContext(entity))
            {
                meshAnimatorButton.setEnabled(true);
                meshAnimatorWindow.SetVisibleState(true);
            }

            if (entity != null && rendererWindow.BindRenderer(entity))
            {
                rendererButton.setEnabled(true);
                rendererWindow.SetVisibleState(true);
            }
        }

        /// <summary>
        /// Layers, sequences and sequence parts are left untouched, so their buttons stay enabled
        /// after ShowPanel.
        /// </summary>
        public void ResetSelection()
        {
            transformWindow.reset();
            meshAnimatorWindow.reset();
            rendererWindow.reset();
            transformWindow.SetVisibleState(false);
            meshAnimatorWindow.SetVisibleState(false);
            rendererWindow.SetVisibleState(false);
            transformButton.setEnabled(false);
            meshAnimatorButton.setEnabled(false);
            rendererButton.setEnabled(false);
        }

        /// <summary>
        /// True shows the bar and only those windows whose own stored flag is set, and false hides
        /// all seven. With true, the transform, mesh animator and renderer windows can appear while
        /// no entity is bound if their flags are set.
        /// </summary>
        public override void SetVisibleState(bool visible)
        {
            base.SetVisibleState(visible);
            layersWindow.SetVisibleState(visible);
            sequencesWindow.SetVisibleState(visible);
            transformWindow.SetVisibleState(visible);
            sequencePartsWindow.SetVisibleState(visible);
            meshAnimatorWindow.SetVisibleState(visible);
            rendererWindow.SetVisibleState(visible);
        }

        /// <summary>
        /// Rebuilds the layer and sequence lists and applies the current parts selection before
        /// showing those windows. RefreshSelection runs last so the entity-dependent windows match
        /// the current selection.
        /// </summary>
        public void ShowPanel()
        {
            GetLayersWindow().RebuildItems();
            GetSequenceWindow().RebuildSequences();
            sequencePartsWindow.ApplyCurrentSelection();
            layersButton.setEnabled(true);
            sequencesButton.setEnabled(true);
            partsButton.setEnabled(true);
            GetLayersWindow().SetVisibleState(true);
            GetSequenceWindow().SetVisibleState(true);
            sequencePartsWindow.SetVisibleState(true);
            RefreshSelection();
        }

        private void OnLayersButtonPressed(NIButtonBase button)
        {
            // Toggling flips and saves the window's own open flag, which later
            // SetVisibleState(true) calls honour.
            layersWindow.ToggleVisible();
        }

        private void OnSequencesButtonPressed(NIButtonBase button)
        {
            sequencesWindow.ToggleVisible();
        }

        private void OnPartsButtonPressed(NIButtonBase button)
        {
            sequencePartsWindow.ToggleVisible();
        }

        private void OnMeshAnimatorButtonPressed(NIButtonBase button)
        {
            meshAnimatorWindow.ToggleVisible();
        }

        private void OnRendererButtonPressed(NIButtonBase button)
        {
            rendererWindow.ToggleVisible();
        }

        private void OnTransformButtonPressed(NIButtonBase button)
        {
            transformWindow.ToggleVisible();
        }

        private void OnObjectSelected(ObjectSelectedEvent selectedEvent)
        {
            RefreshSelection();
        }
    }
}
