/*
 * Edits per-animation settings kept in AnimatorRegistry, keyed by the animator's name and full
 * sequence name, rather than on one entity. LoadFromEntity reads the FPS and category for the
 * component's animator and attaches three handlers. An FPS change is pushed to every matching
 * animator in the level and written to the registry. A category change is written to the registry.
 * A sequence pick switches the animator and shows that sequence's FPS. apply saves the registry,
 * and GetWidth resets every sequence of the animator to 30 FPS, drops its category and saves.
 */
using System.Collections.Generic;
using App.Trees;
using EditorEvents;
using Behaviours;
using Gameplay;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.utils;
using ni.utils.str;
using Application;
using UnityEngine;
using Game;

namespace Editor.Panels
{
    public class MeshAnimatorGlobalsPanel : FoldablePanel
    {
        private static readonly Str windowPath = Str.create("Data/Windows/EditorMeshAnimatorGlobalProperties");

        private NISpinControl fpsSpin;

        private NIDropDownList categoryDropDown;

        private NIDropDownList sequenceDropDown;

        /// <summary>
        /// Animator set by LoadFromEntity; the FPS and category handlers read this field when they
        /// fire, not when they were attached.
        /// </summary>
        private MeshAnimator meshAnimator;

        protected override void onCreated()
        {
            componentName = "MeshAnimatorGlobals";
            windowPanel = Game2.Windows.createAsControl<UIWindowBaseObject>(componentName);
            windowPanel.loadFromFile(windowPath);
            addChild(windowPanel);
            base.onCreated();
            fpsSpin = getChildByName<NISpinControl>("FPSSpin");
            categoryDropDown = getChildByName<NIDropDownList>("MoveToCategoryDropDownList");
            sequenceDropDown = getChildByName<NIDropDownList>("SequenceDropDownList");
        }

        public void LoadFromEntity(MeshAnimatorComponent component)
        {
            // A folded panel skips the whole load, including the assignment of meshAnimator.
            if (UpdateFolded())
            {
                return;
            }
            meshAnimator = component.MeshAnimator;
            int fPSFromRegistry = AnimatorRegistry.getFPSFromRegistry(meshAnimator.getName().String, meshAnimator.getCurrentSequenceName(shortString: false).String);
            // The registry returns -1 when it holds no FPS for this animator and sequence; the
            // spin then shows 30.
            if (fPSFromRegistry != -1)
            {
                fpsSpin.setValue(fPSFromRegistry, animate: false);
            }
            else
            {
                fpsSpin.setValue(30f, animate: false);
            }
            // The value is truncated to int. The same FPS goes both to the matching entities and
            // to the registry, keyed by the full sequence name.
            fpsSpin.setOnValueChangeDelegate(delegate(float value)
                {
                    ApplyFpsToEntities(meshAnimator.getName(), meshAnimator.getCurrentSequenceName(shortString: false), (int)value);
                    AnimatorRegistry.setFPSToRegistry(meshAnimator.getName().String, meshAnimator.getCurrentSequenceName(shortString: false).String, (int)value);
                });
            categoryDropDown.initialize(AnimatorRegistry.getCategories());
            categoryDropDown.setSelectedItem(Str.create(AnimatorRegistry.getCategory(meshAnimator.getName())));
            categoryDropDown.setOnSelectItemDelegate(delegate
                {
                    AnimatorRegistry.setObjectCategoryToRegistry(meshAnimator.getName().String, categoryDropDown.getSelectedItem().String);
                });
            sequenceDropDown.initialize(meshAnimator.getSequences());
            // Local copy captured by the sequence handler. The (bool) check skips both the handler
            // and the initial selection when the animator converts to false.
            MeshAnimator localMeshAnimator = meshAnimator;
            if ((bool)localMeshAnimator)
            {
                sequenceDropDown.setOnSelectItemDelegate(delegate
                {
                    meshAnimator.setSequence(sequenceDropDown.getSelectedItemIndex());
                    int fPSFromRegistry2 = AnimatorRegistry.getFPSFromRegistry(meshAnimator.getName().String, meshAnimator.getCurrentSequenceName(shortString: false).String);
                    if (fPSFromRegistry2 == -1)
                    {
                        // Without a registry entry, the FPS falls back to the sequence's own
                        // myFPS, looked up by the short name. This differs from the fixed 30 used
                        // during the load.
                        fPSFromRegistry2 = (int)localMeshAnimator.getSequence(meshAnimator.getCurrentSequenceName(shortString: true)).myFPS;
                    }
                    fpsSpin.setValue(fPSFromRegistry2);
                });
                sequenceDropDown.setSelectedItemIndex(localMeshAnimator.getCurrentSequenceIndex());
            }
        }

        /// <summary>
        /// The handlers only call the registry's set methods; this writes those changes out through
        /// saveRegistry.
        /// </summary>
        public override void apply()
        {
            AnimatorRegistry.saveRegistry();
        }

        /// <summary>
        /// Walks every layer of the current level, each layer's entities from last to first. It
        /// sets the sequence FPS on every animator whose entity's type name equals objectName.
        /// Returns at once when the current level object is not an EELevelObject.
        /// </summary>
        private void ApplyFpsToEntities(Str objectName, Str sequenceName, int fps)
        {
            EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;
            if (!(bool)levelObject)
            {
                return;
            }
            for (int j = 0; j < Configuration.GetLayersNumber(); j++)
            {
                List<GameEntity> entities = levelObject.getEntities(j);
                for (int num = entities.Count - 1; num >= 0; num--)
                {
                    EntityHandle entity = entities[num];
                    NameComponent nameComponent = entity.GetComponent<NameComponent>(NameComponent.TypeId);
                    if (objectName == nameComponent.TypeName && entity.HasComponent(MeshAnimatorComponent.TypeId))
                    {
                        MeshAnimator animator = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId).MeshAnimator;
                        if ((bool)animator)
                        {
                            animator.setSequenceFPS(sequenceName, fps);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes 30 FPS for every sequence of the loaded animator, removes its category and saves
        /// immediately, without waiting for apply. meshAnimator must already be set by
        /// LoadFromEntity.
        /// </summary>
        public new void GetWidth()
        {
            IndexedList<Str> sequences = meshAnimator.getSequences();
            for (int i = 0; i < sequences.GetCount(); i++)
            {
                AnimatorRegistry.setFPSToRegistry(meshAnimator.getName().String, sequences.GetAt(i).String, 30);
            }
            AnimatorRegistry.removeObjectCategoryFromRegistry(meshAnimator.getName().String);
            AnimatorRegistry.saveRegistry();
        }
    }
}
