/*
 * Edits the runtime state of one MeshAnimator: current sequence, camera index (shown as
 * orientation), FPS of the current sequence, and three flags. onCreated finds the controls and
 * attaches one handler to each. LoadFromEntity or LoadAnimator then stores the animator and fills
 * the controls from it. Every handler, and UpdateOrientationRange, first checks the stored
 * animator, so after reset clears it, control changes have no effect until the next load.
 */
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.based.ui;
using ni.ui;
using ni.utils;
using ni.utils.str;
using Application;
using Callbacks;
using UnityEngine;
using Game;

namespace Editor.Panels
{
    public class MeshAnimatorPanel : FoldablePanel
    {
        private static readonly Str windowPath = Str.create("Data/Windows/EditorMeshAnimatorComponentPanel");

        private NIDropDownList sequenceList;

        private NISpinControl orientationSpin;

        private NISpinControl fpsSpin;

        private NICheckbox useAlphaWithColliderCheckbox;

        private NICheckbox enableAtRuntimeCheckbox;

        private NICheckbox stopAnimationCheckbox;

        /// <summary>
        /// Animator the handlers act on; set by LoadAnimator and cleared by reset.
        /// </summary>
        private MeshAnimator meshAnimator;

        protected override void onCreated()
        {
            componentName = "MeshAnimatorComponent";
            windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
            windowPanel.loadFromFile(windowPath);
            addChild(windowPanel);
            base.onCreated();
            sequenceList = getChildByName<NIDropDownList>("MeshAnimatorSequenceList");
            orientationSpin = getChildByName<NISpinControl>("OrientationSpinControl");
            fpsSpin = getChildByName<NISpinControl>("FpsSpinControl");
            useAlphaWithColliderCheckbox = getChildByName<NICheckbox>("UseAlphaWithColliderCheckbox");
            enableAtRuntimeCheckbox = getChildByName<NICheckbox>("EnableAtRuntimeCheckbox");
            stopAnimationCheckbox = getChildByName<NICheckbox>("StopAnimationCheckbox");
            sequenceList.setOnSelectItemDelegate(OnSequenceSelected);
            orientationSpin.setOnValueChangeDelegate(OnOrientationChanged);
            fpsSpin.setOnValueChangeDelegate(OnFpsChanged);
            useAlphaWithColliderCheckbox.addListener(OnUseAlphaWithColliderPressed);
            enableAtRuntimeCheckbox.addListener(OnEnableAtRuntimePressed);
            stopAnimationCheckbox.addListener(OnStopAnimationPressed);
        }

        /// <summary>
        /// Drops the animator after the base reset, so later control events do nothing.
        /// </summary>
        public override void reset()
        {
            base.reset();
            meshAnimator = null;
        }

        /// <summary>
        /// Returns false only when the entity has no MeshAnimatorComponent; otherwise returns the
        /// result of LoadAnimator.
        /// </summary>
        public bool LoadFromEntity(EntityHandle entity)
        {
            MeshAnimatorComponent component = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            if (component != null)
            {
                return LoadAnimator(component.MeshAnimator);
            }
            return false;
        }

        /// <summary>
        /// The animator is stored before the fold check, so the handlers use it even while the
        /// panel is folded. A folded panel returns true without refreshing the controls. Returns
        /// false when the animator converts to false.
        /// </summary>
        public bool LoadAnimator(MeshAnimator animator)
        {
            meshAnimator = animator;
            if (UpdateFolded())
            {
                return true;
            }
            if ((bool)animator)
            {
                sequenceList.initialize(animator.getSequences());
                sequenceList.setSelectedItemIndex(animator.getCurrentSequenceIndex());
                UpdateOrientationRange(animator);
                fpsSpin.setValue(animator.getCurrentSequenceFPS(), animate: false);
                useAlphaWithColliderCheckbox.setChecked(animator.rendererHolder.useAlphaWithCollider);
                enableAtRuntimeCheckbox.setChecked(animator.DeltaTimeUpdaterComponent.EnableAtRuntime);
                stopAnimationCheckbox.setChecked(animator.DeltaTimeUpdaterComponent.StopAnimation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Caps the orientation spin at the last camera index: 4 cameras give a range up to 3, and
        /// 0 cameras give a maximum of 0. The spin is then moved, with animation, to the animator's
        /// current camera index.
        /// </summary>
        private void UpdateOrientationRange(MeshAnimator animator)
        {
            if ((bool)animator && (bool)orientationSpin)
            {
                if (animator.getCamerasCount() >= 1)
                {
                    orientationSpin.setMaxValue(animator.getCamerasCount() - 1, false);
                }
                else
                {
                    orientationSpin.setMaxValue(0f, false);
                }
                orientationSpin.setValue(animator.getCameraIndex(), animate: true);
            }
        }

        /// <summary>
        /// The camera range is recomputed after the sequence switch. MeshAnimatorChangedEvent is
        /// then fired, and the spin shows the new sequence's FPS.
        /// </summary>
        private void OnSequenceSelected()
        {
            if ((bool)meshAnimator)
            {
                meshAnimator.setSequence(sequenceList.getSelectedItemIndex());
                UpdateOrientationRange(meshAnimator);
                Game2.Events.fireEvent(new MeshAnimatorChangedEvent());
                fpsSpin.setValue(meshAnimator.getCurrentSequenceFPS(), animate: false);
            }
        }

        private void OnOrientationChanged(float value)
        {
            if ((bool)meshAnimator)
            {
                // The value is truncated to int, so 2.9 selects camera 2.
                meshAnimator.setCameraIndex((int)value);
            }
        }

        private void OnFpsChanged(float value)
        {
            if ((bool)meshAnimator)
            {
                meshAnimator.setCurrentSequenceFPS((int)value);
            }
        }

        /// <summary>
        /// Copies the checkbox state into the loaded animator's renderer holder.
        /// </summary>
        private void OnUseAlphaWithColliderPressed(NIButtonBase button)
        {
            if ((bool)meshAnimator)
            {
                meshAnimator.rendererHolder.useAlphaWithCollider = useAlphaWithColliderCheckbox.isChecked();
            }
        }

        private void OnEnableAtRuntimePressed(NIButtonBase button)
        {
            if ((bool)meshAnimator)
            {
                meshAnimator.DeltaTimeUpdaterComponent.EnableAtRuntime = enableAtRuntimeCheckbox.isChecked();
            }
        }

        /// <summary>
        /// Besides setting the flag, checking the box calls Finish(null) on the entity's
        /// AnimationComponent and unchecking it calls MarkReady. This keeps the component's state
        /// in line with the checkbox.
        /// </summary>
        private void OnStopAnimationPressed(NIButtonBase button)
        {
            if ((bool)meshAnimator)
            {
                meshAnimator.DeltaTimeUpdaterComponent.StopAnimation = stopAnimationCheckbox.isChecked();
                AnimationComponent animation = meshAnimator.getEntity().GetComponent<AnimationComponent>(AnimationComponent.TypeId);
                if (stopAnimationCheckbox.isChecked())
                {
                    animation.Finish(null);
                }
                else
                {
                    animation.MarkReady();
                }
            }
        }
    }
}
