/*
 * Shows and edits the transform of one entity: position, scale, XY angle, an XZ angle for decor
 * entities, and flip and center buttons. LoadFromContext takes the entity's TransformComponent and
 * its type's TransformData, fills the spins and registers handlers. Scale and angles are shown
 * relative to the type's shared values, so a spin holds the entity's own part and its handler adds
 * the shared part back when writing. Edits fire an EditorSignalEvent. updatePosition re-reads the
 * position spins from the stored component.
 */
using UnityEngine;
using Application;
using Game;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;
using Gameplay;
using Behaviours;
using EditorEvents;
using ni.game.logic;
namespace Editor.Panels {
    public class  TransformDataPanel : FoldablePanel {
        private static readonly Str layoutPath = Str.create("Data/windows/EditorTransformPropertiesPanel");
        private NISpinControl positionXSpin;
        private NISpinControl positionYSpin;
        private NISpinControl scaleXSpin;
        private NISpinControl scaleYSpin;
        private NISpinControl xyAngleSpin;
        private NISpinControl xzAngleSpin;
        private NIButton flipXButton;
        private NIButton flipYButton;
        private NIButton centerButton;
        /// <summary>
        /// The component loaded last; the handlers and updatePosition act on it.
        /// </summary>
        private TransformComponent transformComponent;
        protected override void onCreated () {
            componentName = "TransformDataComponent";
            windowPanel = Game2.Windows.createAsControl <UIWindowBaseObject> (componentName);
            windowPanel.loadFromFile (layoutPath);
            addChild (windowPanel, Vector3.zero, false);
            base.onCreated ();
            positionXSpin = getChildByName <NISpinControl> ("PositionXSpin");
            positionYSpin = getChildByName <NISpinControl> ("PositionYSpin");
            scaleXSpin = getChildByName <NISpinControl> ("ScaleXSpin");
            scaleYSpin = getChildByName <NISpinControl> ("ScaleYSpin");
            xyAngleSpin = getChildByName <NISpinControl> ("XYAngleSpin");
            xzAngleSpin = getChildByName <NISpinControl> ("XZAngleSpin");
            flipXButton = getChildByName <NIButton> ("FlipXButton");
            flipYButton = getChildByName <NIButton> ("FlipYButton");
            centerButton = getChildByName <NIButton> ("CenterButton");
        }

        public override void OnVisibilityChanged (bool readOnly) {
            base.OnVisibilityChanged (readOnly);
            positionXSpin.setReadOnly (readOnly);
            positionYSpin.setReadOnly (readOnly);
            scaleXSpin.setReadOnly (readOnly);
            scaleYSpin.setReadOnly (readOnly);
            xyAngleSpin.setReadOnly (readOnly);
            xzAngleSpin.setReadOnly (readOnly);
            flipXButton.setEnabled (!readOnly);
            flipYButton.setEnabled (!readOnly);
            centerButton.setEnabled (!readOnly);
        }

        /// <summary>
        /// Returns true when folded without reading the entity, and false when the entity has no
        /// TransformComponent. Handlers registered here capture this entity together with its
        /// animator and type data, so each load rebinds the controls to the new entity.
        /// </summary>
        public bool LoadFromContext (EntityHandle entity) {
            if (UpdateFolded ()) {
                return true;
            }
            TransformComponent component = entity.a <TransformComponent> (TransformComponent.TransformComponentTypeId);
            MeshAnimatorComponent animator = entity.a <MeshAnimatorComponent> (MeshAnimatorComponent.TypeId);
            if (component != null) {
                transformComponent = component;
                positionXSpin.setValue (transformComponent.PosX, true);
                positionXSpin.setOnValueChangeDelegate (delegate (float value) {
                     transformComponent.PosX = value;
                     Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                });
                positionYSpin.setValue (transformComponent.PosY, true);
                positionYSpin.setOnValueChangeDelegate (delegate (float value) {
                     transformComponent.PosY = value;
                     Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                });
                NameComponent nameComponent = entity.a <NameComponent> (NameComponent.TypeId);
                ni.utils.str.Str typeName = nameComponent.TypeName ();
                TransformData data = TransformComponent.GetOrCreateTransformData (typeName);
                // The spin holds the entity scale divided by the shared type scale, so the handler
                // multiplies back; a shared 2 and a spin value of 1.5 set a scale of 3. Tiled
                // mesh-animator renderers get their tiling reapplied and their shader rebuilt
                // before the scale is set.
                scaleXSpin.setOnValueChangeDelegate (delegate (float value) {
                     float scaleX = value * data.ScaleX;
                     if (animator != null && ReferenceEquals (animator.MeshAnimator ().getAnimatorType (), SystemStrings.str_meshAnimator) && animator.MeshAnimator ().rendererHolder.isTiled ()) {
                         animator.MeshAnimator ().rendererHolder.tiling ();
                         animator.MeshAnimator ().rendererHolder.updateShader ();
                     }
                     transformComponent.SetScaleX (scaleX);
                     Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                });
                scaleXSpin.setValue (transformComponent.GetScaleX () / data.ScaleX, false);
                scaleYSpin.setOnValueChangeDelegate (delegate (float value) {
                     float scaleY = value * data.ScaleY;
                     if (animator != null && ReferenceEquals (animator.MeshAnimator ().getAnimatorType (), SystemStrings.str_meshAnimator) && animator.MeshAnimator ().rendererHolder.isTiled ()) {
                         animator.MeshAnimator ().rendererHolder.tiling ();
                         animator.MeshAnimator ().rendererHolder.updateShader ();
                     }
                     transformComponent.SetScaleY (scaleY);
                     Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                });
                scaleYSpin.setValue (transformComponent.GetScaleY () / data.ScaleY, false);
                // The spin shows the angle minus the shared type angle, normalised and rounded.
                // The handler normalises the input, shows it, and stores it plus the shared angle;
                // a shared 90 and an input of 30 store 120.
                float xyAngle = TransformComponent.NormalizeAngle (transformComponent.GetAngle () - data.Angle);
                xyAngleSpin.setOnValueUpdateDelegate (delegate (float value) {
                     value = TransformComponent.NormalizeAngle (value);
                     xyAngleSpin.setValue (value, false);
                     transformComponent.SetAngle (value + data.Angle);
                     Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                     return value;
                });
                xyAngleSpin.setValue (Mathf.Round (xyAngle), true);
                // Only decor entities use the XZ angle spin; for other entities it is deactivated
                // and gets no new handler.
                if (nameComponent.IsDecor ()) {
                    xzAngleSpin.setActive (true);
                    float xzAngle = TransformComponent.NormalizeAngle (transformComponent.GetXzAngle () - data.XzAngle);
                    xzAngleSpin.setOnValueUpdateDelegate (delegate (float value) {
                         value = TransformComponent.NormalizeAngle (value);
                         xzAngleSpin.setValue (value, false);
                         transformComponent.SetXzAngle (value + data.XzAngle);
                         Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                         return value;
                    });
                    xzAngleSpin.setValue (Mathf.Round (xzAngle), true);
                } else {
                    xzAngleSpin.setActive (false);
                }
                flipXButton.removeAllListeners ();
                // Flipping horizontally negates the relative X scale and mirrors both angles as
                // 360 minus their value, so 30 becomes 330. It then rebuilds the entity's
                // interaction dots on the level editor's spot grid.
                flipXButton.addListener (delegate (NIButtonBase button) {
                     float scaleX = transformComponent.GetScaleX () / data.ScaleX;
                     scaleX = -scaleX;
                     scaleXSpin.setValue (scaleX, true);
                     xyAngleSpin.setValue (360f - xyAngleSpin.getValue (), true);
                     xzAngleSpin.setValue (360f - xzAngleSpin.getValue (), true);
                     ObjectInteractionHelper.RebuildDots (entity, (ISpotGrid) DebugTools.GetLevelEditor ());
                     Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                });
                flipYButton.removeAllListeners ();
                // Flipping vertically negates the relative Y scale and mirrors only the XY angle.
                flipYButton.addListener (delegate (NIButtonBase button) {
                     float scaleY = transformComponent.GetScaleY () / data.ScaleY;
                     scaleY = -scaleY;
                     scaleYSpin.setValue (scaleY, true);
                     xyAngleSpin.setValue (360f - xyAngleSpin.getValue (), true);
                     ObjectInteractionHelper.RebuildDots (entity, (ISpotGrid) DebugTools.GetLevelEditor ());
                     Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                });
                centerButton.removeAllListeners ();
                // The button writes no position itself. Zero reaches transformComponent only
                // through the position spins' change handlers, if setValue with true runs them.
                centerButton.addListener (delegate (NIButtonBase button) {
                     positionXSpin.setValue (0f, true);
                     positionYSpin.setValue (0f, true);
                     Game2.Events.fireEvent <EditorSignalEvent> (new EditorSignalEvent ());
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing before a component has been loaded.
        /// </summary>
        public void updatePosition () {
            if (transformComponent != null) {
                positionXSpin.setValue (transformComponent.PosX, true);
                positionYSpin.setValue (transformComponent.PosY, true);
            }
        }
    }
}
