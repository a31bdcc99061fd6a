/*
 * Shows detail panels for the entity currently selected in the keyboard editor, stacked in a
 * folding window. onCreated builds four child panels once, parents them here inactive and
 * subscribes to three editor events. Each of those events simply calls Reset, which rebuilds the
 * stack from the current selection. Reset only ever adds the transform and renderer panels, and
 * each only when it can load from the selected entity. A title text can be cleared and copied to
 * the system clipboard.
 */
using Gameplay;
using UnityEngine;

namespace DetailPanels
{
    public class ObjectDetailsWindow : EditorWindows.FoldingStackWindow
    {
        private Gameplay.MeshAnimationEditor editor;
        private EditorWindows.SequencePartsWindow sequencePartsWindow;
        private EditorWindows.MeshAnimatorComponentWindow meshAnimatorComponentWindow;
        private Editor.Panels.RendererPanel rendererPanel;
        private Editor.Panels.TransformDataPanel transformDataPanel;

        /// <summary>
        /// Each child is created once here, kept in a field and hidden. Reset decides which of them
        /// appear, so panels are reused rather than recreated on every selection.
        /// </summary>
        protected override void onCreated()
        {
            base.onCreated();
            editor = global::Game.DebugTools.GetKeyboardEditor();

            sequencePartsWindow = ni.game.based.BaseObject.createObject<EditorWindows.SequencePartsWindow>(null, true);
            addChild(sequencePartsWindow, new Vector3(), false);
            sequencePartsWindow.setActive(false);

            meshAnimatorComponentWindow = ni.game.based.BaseObject.createObject<EditorWindows.MeshAnimatorComponentWindow>(null, true);
            addChild(meshAnimatorComponentWindow, new Vector3(), false);
            meshAnimatorComponentWindow.setActive(false);

            rendererPanel = ni.game.based.BaseObject.createObject<Editor.Panels.RendererPanel>(null, true);
            addChild(rendererPanel, new Vector3(), false);
            rendererPanel.setActive(false);

            transformDataPanel = ni.game.based.BaseObject.createObject<Editor.Panels.TransformDataPanel>(null, true);
            addChild(transformDataPanel, new Vector3(), false);
            transformDataPanel.setActive(false);

            // The copy button is looked up by name and may be absent from the layout, in which
            // case no listener is wired.
            ni.game.based.ui.NIButton copyButt = getChildByName<ni.game.based.ui.NIButton>("CopyToClipboardButton");
            if (copyButt != null) { copyButt.addListener(OnCopyButtonPressed); }

            listenEvents<EditorEvents.ComponentNameEvent>(OnComponentNameEvent);
            listenEvents<EditorEvents.ComponentFoldedEvent>(OnComponentFolded);
            listenEvents<EditorEvents.ObjectSelectedEvent>(OnObjectSelected);
        }

        public override void ClearAll()
        {
            base.ClearAll();
            setTextAsIs("TitleText", string.Empty);
        }

        public override void Reset()
        {
            base.Reset();
            // Assigned on every reset, after base.Reset and before any item is added.
            stackOffset = 4.3f;
            global::Game.EntityHandle cel = global::Game.DebugTools.GetKeyboardEditor().GetSelectedEntity();
            if (cel != null) { cel.a<Gameplay.MeshAnimatorComponent>(global::Gameplay.MeshAnimatorComponent.TypeId).MeshAnimator(); }

            // A panel joins the stack only when LoadFromContext reports success, and with no
            // selected entity the stack stays empty. The transform panel is added before the
            // renderer panel.
            if (cel != null && transformDataPanel.LoadFromContext(cel)) { AddItem(transformDataPanel); }
            if (cel != null && rendererPanel.LoadFromContext(cel)) { AddItem(rendererPanel); }

            // While the editor has a current frame the items are hidden, and otherwise they are
            // shown.
            SetItemsVisible(!editor.HasCurrentFrame());
        }

        public void updateTransformProperty()
        {
            if (transformDataPanel != null)
            {
                transformDataPanel.updatePosition();
            }
        }

        /// <summary>
        /// Only the horizontal position follows the cursor. The cursor's world X is clamped between
        /// the camera's left and right edges, so with a right edge at 8 a cursor at X 9.5 gives 8.
        /// The clamped value is then saved to LevelEditorConfig under AdditionalWindowPositionX.
        /// </summary>
        protected override void onDrag(Vector3 startMousePosition, Vector3 currentMousePosition)
        {
            float posX = global::Application.Game2.GameCamera().ScreenToWorldPoint(currentMousePosition).x;

            if (posX > ni.camera.CameraUtils.getRightTopPoint().x) { posX = ni.camera.CameraUtils.getRightTopPoint().x; }
            else if (posX < ni.camera.CameraUtils.getLeftTopPoint().x) { posX = ni.camera.CameraUtils.getLeftTopPoint().x; }

            transform.position = global::Application.TransformUtils.A(transform.position, posX);

            global::Game.LevelEditorConfig.SetFloat("AdditionalWindowPositionX", posX, true);
        }

        private void OnCopyButtonPressed(ni.game.based.ui.NIButtonBase i)
        {
            // Copies whatever TitleText shows, and does nothing if that text object is not found.
            ni.game.based.text.TextObjectTMP titleText = getChildByName<ni.game.based.text.TextObjectTMP>("TitleText");
            if (titleText != null) { GUIUtility.systemCopyBuffer = titleText.getText(); }
        }

        private void OnComponentNameEvent(EditorEvents.ComponentNameEvent i) { Reset(); }
        private void OnComponentFolded(EditorEvents.ComponentFoldedEvent i) { Reset(); }
        private void OnObjectSelected(EditorEvents.ObjectSelectedEvent i) { Reset(); }
    }
}
