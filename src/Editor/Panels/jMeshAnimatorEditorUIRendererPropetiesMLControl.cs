/*
 * Builds a foldable editor panel that shows and edits one mesh animator. It loads its controls
 * from a layout file and fills them from the animator when one is bound. Each user change is then
 * written straight back to that animator. Binding goes through TryBindFromContext or
 * BindMeshAnimator, which store the animator in boundAnimator, and reset clears it. Every change
 * handler reads that field and does nothing while it is null.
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

namespace Editor.Panels
{
    public class MeshAnimatorComponentPanel : FoldablePanel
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
        /// Target of every change handler. BindMeshAnimator sets it even to null or while the panel
        /// is folded.
        /// </summary>
        protected MeshAnimator boundAnimator;

        protected override void onCreated()
        {
            componentName = "MeshAnimatorComponent";
            windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
            windowPanel.loadFromFile(PanelPath);
            addChild(windowPanel);
            base.onCreated();
            // The lookups run after the layout is loaded and attached, and their results are used
            // without null checks, so each of these names has to exist in that layout file.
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
        /// The argument is read as a read-only flag: true makes the list and both spinners
        /// read-only and disables the four checkboxes, and false unlocks them all.
        /// </summary>
        public override void OnVisibilityChanged(bool readOnly)
        {
            base.OnVisibilityChanged(readOnly);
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
            boundAnimator = null;
        }

        public bool TryBindFromContext(EntityHandle entity)
        {
            // When this yields null, the && short-circuits, BindMeshAnimator is not called and
            // boundAnimator keeps its earlier animator.
            var meshAnimatorComponent = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            return meshAnimatorComponent != null && BindMeshAnimator(meshAnimatorComponent.MeshAnimator);
        }

        public virtual bool BindMeshAnimator(MeshAnimator animator)
        {
            boundAnimator = animator;

            // When UpdateFolded() returns true, the method reports success without touching the
            // controls. They keep values from an earlier binding while boundAnimator already
            // points at the new animator.
            if (UpdateFolded())
            {
                return true;
            }

            // False is returned only when the panel is not folded and the animator is null; the
            // controls are then left as they were.
            if (animator != null)
            {
                sequenceList.initialize(animator.getSequences());
                sequenceList.setSelectedItemIndex(animator.getCurrentSequenceIndex());
                UpdateOrientationRange(animator);
                fpsSpinControl.setValue(animator.getCurrentSequenceFPS(), false);
                useAlphaWithColliderCheckbox.setChecked(animator.rendererHolder.useAlphaWithCollider);
                enableAtRuntimeCheckbox.setChecked(animator.DeltaTimeUpdaterComponent.EnableAtRuntime);
                stopAnimationCheckbox.setChecked(animator.DeltaTimeUpdaterComponent.StopAnimation);
                visibleCheckbox.setChecked(animator.Visible);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Keeps the orientation spinner within the animator's camera indexes: four cameras give a
        /// maximum of 3, and zero cameras still give 0 rather than -1. The spinner is then set to
        /// the current camera index.
        /// </summary>
        private void UpdateOrientationRange(MeshAnimator animator)
        {
            if (animator != null && orientationSpinControl != null)
            {
                if (animator.getCamerasCount() >= 1)
                {
                    orientationSpinControl.setMaxValue(animator.getCamerasCount() - 1, false);
                }
                else
                {
                    orientationSpinControl.setMaxValue(0, false);
                }

                orientationSpinControl.setValue(animator.getCameraIndex(), true);
            }
        }

        private void OnSequenceSelected()
        {
            if (boundAnimator != null)
            {
                // The list was filled from getSequences, so its selected position is passed on as
                // the sequence index, with a Force switch.
                boundAnimator.setSequence(sequenceList.getSelectedItemIndex(), ni.animation.mesh.SequenceSwitchType.Force);
                // The orientation range and FPS are read again because setSequence has just
                // changed the animator's current sequence.
                UpdateOrientationRange(boundAnimator);
                fpsSpinControl.setValue(boundAnimator.getCurrentSequenceFPS(), false);
                Game2.Events.fireEvent<MeshAnimatorChangedEvent>(new MeshAnimatorChangedEvent());
            }
        }

        private void OnOrientationChanged(float value)
        {
            if (boundAnimator != null)
            {
                // The cast truncates the spinner value, so 2.9 selects camera 2.
                boundAnimator.setCameraIndex((int)value);
            }
        }

        private void OnFpsChanged(float value)
        {
            if (boundAnimator != null)
            {
                // Same truncation: a value of 23.6 sets 23 as the current sequence's FPS.
                boundAnimator.setCurrentSequenceFPS((int)value);
            }
        }

        private void OnUseAlphaWithColliderPressed(ni.game.based.ui.NIButtonBase button)
        {
            if (boundAnimator != null)
            {
                boundAnimator.rendererHolder.useAlphaWithCollider = useAlphaWithColliderCheckbox.isChecked();
            }
        }

        private void OnEnableAtRuntimePressed(ni.game.based.ui.NIButtonBase button)
        {
            if (boundAnimator != null)
            {
                boundAnimator.DeltaTimeUpdaterComponent.EnableAtRuntime = enableAtRuntimeCheckbox.isChecked();
            }
        }

        private void OnStopAnimationPressed(ni.game.based.ui.NIButtonBase button)
        {
            if (boundAnimator != null)
            {
                // The updater flag is set first. The entity's AnimationComponent then gets Finish
                // with a null first argument and a Normal switch when stopping, or MarkReady when
                // resuming.
                boundAnimator.DeltaTimeUpdaterComponent.StopAnimation = stopAnimationCheckbox.isChecked();
                // This result is dereferenced below without a null check, so toggling throws
                // unless the bound animator's entity yields an AnimationComponent.
                var animationComponent = boundAnimator.getEntity().a<AnimationComponent>(AnimationComponent.TypeId);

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
            if (boundAnimator != null)
            {
                boundAnimator.Visible = visibleCheckbox.isChecked();
            }
        }
    }
}
