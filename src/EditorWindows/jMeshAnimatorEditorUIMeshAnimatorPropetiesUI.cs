/*
 * Hosts the same mesh animator controls as a free-standing editor window whose position and open
 * state are kept in LevelEditorConfig under its own three keys. Binding fills the controls from an
 * animator and stores it in animator. Each control callback then writes the user's change back to
 * it and is ignored while that field is null. Unlike the foldable panel, binding always refreshes
 * the controls, and sequence changes go by name with a Normal switch.
 */
using Application;
using EditorEvents;
using Game;
using Gameplay;
using ni.events;
using ni.game.based.ui;
using ni.ui;
using ni.animation.mesh;
using UnityEngine;

namespace EditorWindows
{
    public class MeshAnimatorComponentWindow : EditorWindowBase
    {
        private static readonly ni.utils.str.Str PanelPath = ni.utils.str.Str.create("Data/Windows/MAEditorComponents/MeshAnimatorComponentPanelMAEditor");

        private NIDropDownList sequenceList;
        private NISpinControl orientationSpinControl;
        private NISpinControl fpsSpinControl;
        private NICheckbox useAlphaWithColliderCheckbox;
        private NICheckbox enableAtRuntimeCheckbox;
        private NICheckbox stopAnimationCheckbox;
        private NICheckbox visibleCheckbox;
        /// <summary>
        /// Replaced on every BindMeshAnimator call, even with null, and cleared by reset; every
        /// callback checks it before acting.
        /// </summary>
        protected MeshAnimator animator;

        /// <summary>
        /// These three keys hold the saved x, y and open flag. Renaming them loses values saved
        /// under the old names.
        /// </summary>
        public override string GetXKey()
        {
            return "MeshAnimatorComponentWindowX";
        }

        public override string GetYKey()
        {
            return "MeshAnimatorComponentWindowY";
        }

        public override string GetActiveKey()
        {
            return "MeshAnimatorComponentWindowActive";
        }

        protected override void onCreated()
        {
            // base.onCreated runs first, restoring the saved position and open state and wiring
            // the close button. The lookups that follow are not null-checked, so each name must
            // exist in the loaded layout.
            base.onCreated();
            sequenceList = getChildByName<NIDropDownList>("MeshAnimatorSequenceList");
            orientationSpinControl = getChildByName<NISpinControl>("OrientationSpinControl");
            fpsSpinControl = getChildByName<NISpinControl>("FpsSpinControl");
            useAlphaWithColliderCheckbox = getChildByName<NICheckbox>("UseAlphaWithColliderCheckbox");
            enableAtRuntimeCheckbox = getChildByName<NICheckbox>("EnableAtRuntimeCheckbox");
            stopAnimationCheckbox = getChildByName<NICheckbox>("StopAnimationCheckbox");
            visibleCheckbox = getChildByName<NICheckbox>("VisibleCheckbox");
            sequenceList.setOnSelectItemDelegate(OnSequenceSelected);
            orientationSpinControl.setOnValueChangeDelegate(OnOrientationChanged);
            fpsSpinControl.setOnValueChangeDelegate(OnFpsChanged);
            useAlphaWithColliderCheckbox.addListener(OnUseAlphaWithColliderPressed);
            enableAtRuntimeCheckbox.addListener(OnEnableAtRuntimePressed);
            stopAnimationCheckbox.addListener(OnStopAnimationPressed);
            visibleCheckbox.addListener(OnVisiblePressed);
        }

        /// <summary>
        /// The base call forwards the flag to any panels in components. Here too, true means
        /// read-only: the list and spinners lock and the checkboxes are disabled.
        /// </summary>
        public override void SetComponentsEnabled(bool readOnly)
        {
            base.SetComponentsEnabled(readOnly);
            sequenceList.setReadOnly(readOnly);
            orientationSpinControl.setReadOnly(readOnly);
            fpsSpinControl.setReadOnly(readOnly);
            useAlphaWithColliderCheckbox.setEnabled(!readOnly);
            enableAtRuntimeCheckbox.setEnabled(!readOnly);
            stopAnimationCheckbox.setEnabled(!readOnly);
            visibleCheckbox.setEnabled(!readOnly);
        }

        public override void reset()
        {
            base.reset();
            animator = null;
        }

        public bool TryBindFromContext(EntityHandle entity)
        {
            var meshAnimatorComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            // A missing MeshAnimatorComponent short-circuits to false and leaves the previous
            // animator bound.
            return meshAnimatorComponent != null && BindMeshAnimator(meshAnimatorComponent.MeshAnimator);
        }

        public virtual bool BindMeshAnimator(MeshAnimator meshAnimator)
        {
            animator = meshAnimator;

            // Returns true only for a non-null animator. A null one clears the binding, but the
            // controls keep showing the last animator's values.
            if (meshAnimator != null)
            {
                sequenceList.initialize(meshAnimator.getSequences());
                sequenceList.setSelectedItemIndex(meshAnimator.getCurrentSequenceIndex());
                UpdateOrientationRange(meshAnimator);
                fpsSpinControl.setValue(meshAnimator.getCurrentSequenceFPS(), false);
                useAlphaWithColliderCheckbox.setChecked(meshAnimator.rendererHolder.useAlphaWithCollider);
                enableAtRuntimeCheckbox.setChecked(meshAnimator.DeltaTimeUpdaterComponent.EnableAtRuntime);
                stopAnimationCheckbox.setChecked(meshAnimator.DeltaTimeUpdaterComponent.StopAnimation);
                visibleCheckbox.setChecked(meshAnimator.Visible);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The spinner maximum is the last camera index, so three cameras allow 0 to 2. With no
        /// cameras the maximum is set to 0 instead of -1.
        /// </summary>
        private void UpdateOrientationRange(MeshAnimator meshAnimator)
        {
            if (meshAnimator != null && orientationSpinControl != null)
            {
                if (meshAnimator.getCamerasCount() >= 1)
                {
                    orientationSpinControl.setMaxValue(meshAnimator.getCamerasCount() - 1, false);
                }
                else
                {
                    orientationSpinControl.setMaxValue(0, false);
                }

                orientationSpinControl.setValue(meshAnimator.getCameraIndex(), true);
            }
        }

        private void OnSequenceSelected()
        {
            // The selected item is read before the null check and used as a sequence name by both
            // setSequence and getSequence.
            var sequenceName = sequenceList.getSelectedItem();

            if (animator != null)
            {
                // The foldable panel switches by index with Force; this window switches by name
                // with SequenceSwitchType.Normal.
                animator.setSequence(sequenceName, ni.animation.mesh.SequenceSwitchType.Normal);
                UpdateOrientationRange(animator);
                // The event goes out before the FPS spinner is updated, so listeners run while the
                // spinner still shows the previous sequence's value.
                Game2.Events.fireEvent<MeshAnimatorChangedEvent>(new MeshAnimatorChangedEvent());
                // The FPS comes from the named sequence's myFPS field rather than from
                // getCurrentSequenceFPS.
                fpsSpinControl.setValue(animator.getSequence(sequenceName).myFPS, false);
            }
        }

        private void OnOrientationChanged(float value)
        {
            if (animator != null)
            {
                // The cast truncates, so a spinner value of 1.8 selects camera index 1.
                animator.setCameraIndex((int)value);
            }
        }

        private void OnFpsChanged(float value)
        {
            if (animator != null)
            {
                animator.setCurrentSequenceFPS((int)value);
            }
        }

        private void OnUseAlphaWithColliderPressed(ni.game.based.ui.NIButtonBase button)
        {
            if (animator != null)
            {
                animator.rendererHolder.useAlphaWithCollider = useAlphaWithColliderCheckbox.isChecked();
            }
        }

        private void OnEnableAtRuntimePressed(ni.game.based.ui.NIButtonBase button)
        {
            if (animator != null)
            {
                animator.DeltaTimeUpdaterComponent.EnableAtRuntime = enableAtRuntimeCheckbox.isChecked();
            }
        }

        private void OnStopAnimationPressed(ni.game.based.ui.NIButtonBase button)
        {
            if (animator != null)
            {
                // The updater flag is written before the AnimationComponent is told to Finish,
                // with a null first argument and a Normal switch, or to MarkReady.
                animator.DeltaTimeUpdaterComponent.StopAnimation = stopAnimationCheckbox.isChecked();
                // This result is dereferenced without a null check, so toggling throws unless the
                // animator's entity yields an AnimationComponent.
                var animationComponent = animator.getEntity().a<AnimationComponent>(AnimationComponent.TypeId);

                if (stopAnimationCheckbox.isChecked())
                {
                    animationComponent.Finish(null, ni.animation.mesh.SequenceSwitchType.Normal);
                }
                else
                {
                    animationComponent.MarkReady();
                }
            }
        }

        private void OnVisiblePressed(ni.game.based.ui.NIButtonBase button)
        {
            if (animator != null)
            {
                animator.Visible = visibleCheckbox.isChecked();
            }
        }
    }
}
