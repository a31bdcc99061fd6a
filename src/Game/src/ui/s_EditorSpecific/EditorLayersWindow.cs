/*
 * Builds the editor's object previews and the properties side window for the current selection.
 * PreviewDropDownList keeps, for each dropdown button, the name of the preview it shows and the
 * object built for it. It rebuilds that object only when a different entity type or spot type is
 * requested. PropertiesWindow creates each detail panel once and hides it. On every Reset it hides
 * them all again, then shows the ones that load data from the single selected entity, or the
 * multi-selection buttons when more than one entity is selected. The private Show helpers share
 * stackOffset and the items list: each one places its panel at the current offset and then lowers
 * the offset by that panel's height.
 */
using System;
using Application;
using EditorEvents;
using EditorWindows;
using Editor.Panels;
using Game;
using Gameplay;
using ni.ui;
using ni.utils;
using ni.game;
using ni.game.based;
using UnityEngine;
using System.Collections.Generic;
using ni.utils.str;
using ni.game.based.ui;
using ni.game.based.text;

namespace Editor.Panels
{
    public class PreviewDropDownList : NIDropDownList
    {
        /// <summary>
        /// Parallel to myDropdownListButtons: slot i holds the name last shown on button i, and
        /// previewObjects slot i holds the object built for it.
        /// </summary>
        private System.Collections.Generic.List<Str> previewNames;
        private List<BaseObject> previewObjects;

        protected override void onCreated()
        {
            base.onCreated();

            // Both lists are filled to the button count so that ShowPreview and ShowSpotPreview
            // can index them directly, and an index outside the button range throws. Slots start
            // as Str.Empty and null, which marks a button with no preview yet.
            previewNames = new List<Str>(myDropdownListButtons.Count);
            previewObjects = new List<BaseObject>(myDropdownListButtons.Count);
            for (int i = 0; i < myDropdownListButtons.Count; i++)
            {
                previewNames.Add(Str.Empty);
                previewObjects.Add(null);
            }
        }

        /// <summary>
        /// Shows entity type entityTypeName inside button i's MeshPlaceHolder child, scaled to fit
        /// containerSize. A call that repeats the name cached for slot i does nothing. Otherwise
        /// the old object is destroyed and a new one is built from the resource.
        /// </summary>
        public void ShowPreview(int i, Str entityTypeName, Vector2 containerSize)
        {
            if (!previewNames[i].Equals(entityTypeName))
            {
                if (previewObjects[i] != null)
                {
                    previewObjects[i].destroy();
                }
            
                // The name is cached before the placeholder lookup, so a repeat call with this
                // name is skipped even when the button has no MeshPlaceHolder.
                previewNames[i] = entityTypeName;

                var container = myDropdownListButtons[i].getChildByName<DisplayObject>("MeshPlaceHolder");
                if (container != null)
                {
                    global::ni.game.based.BaseObject animator = ni.animation.AnimatorRegistry.createFromResource(entityTypeName);
                    AnimationComponent animationComponent = animator.getEntity().a<AnimationComponent>(AnimationComponent.TypeId);
                    if (animationComponent != null)
                    {
                        animationComponent.IsBusy(true);
                    }

                    ni.animation.mesh.MeshAnimator meshAnimator = animator as ni.animation.mesh.MeshAnimator;

                    if (meshAnimator != null)
                    {
                        // For mesh animators, the key frames of the default sequence are scanned
                        // for ParticleCommand entries before that sequence is started.
                        int sequence = meshAnimator.getDefaultSequence();
                        global::App.Trees.IndexedList<ni.animation.mesh.KeyFrame> animationFrames = meshAnimator.getSequence(sequence).myKeyFrames;
                        if (animationFrames != null)
                        {
                            for (int j = 0; j < animationFrames.A(); j++)
                            {
                                global::App.Trees.IndexedList<ni.animation.mesh.KeyFrameCommand> frameCommands = animationFrames.b(j).myCommands;
                                if (frameCommands != null)
                                {
                                    for (int k = frameCommands.A() - 1; k >= 0; k--)
                                    {
                                        if (frameCommands.b(k) is ni.animation.mesh.ParticleCommand)
                                        {
                                            frameCommands.A(frameCommands.b(k));
                                        }
                                    }
                                }
                            }
                        }

                        meshAnimator.setSequence(meshAnimator.getDefaultSequence(), ni.animation.mesh.SequenceSwitchType.Normal);
                        meshAnimator.setCameraIndex(6);
                    }

                    container.addChild(animator);

                    // Most animator types use the max AABB, while spline animators switch to the
                    // frame AABB.
                    var bounds = animator.calculateMaxAABB();

                    if (animator.getAnimatorType() == ni.game.logic.SystemStrings.str_splineAnimator)
                    {
                        bounds = animator.calculateFrameAABB();
                    }

                    // The scale fits the extents inside containerSize on both axes: containerSize
                    // (2, 1) with extents (4, 1) gives min(2/4, 1/1) = 0.5. If either extent is
                    // zero or negative, the scale stays 1 and no division happens.
                    float scale = 1;
                    if (bounds.extents.x > 0 && bounds.extents.y > 0)
                    {
                        scale = Mathf.Min(containerSize.x / bounds.extents.x, containerSize.y / bounds.extents.y);
                    }
                    // The factor multiplies the existing local scale. The position is then moved
                    // back by the scaled bounds center, so the shape rather than its pivot is
                    // centered: center (0, 2) at scale 0.5 lowers it by 1 on y.
                    animator.transform.localScale *= scale;
                    animator.transform.position -= bounds.center * scale;
                    previewObjects[i] = animator;
                }
            }
        }

        /// <summary>
        /// Shows a Spot of type spotType on button i, cached under "spot" plus the type (type 3
        /// gives spot3), so the same type on the same button is not rebuilt. Unlike ShowPreview,
        /// the name is cached only once a placeholder is found, and the spot is added without
        /// scaling.
        /// </summary>
        public void ShowSpotPreview(int i, int spotType)
        {
            Str spotName = Str.create("spot" + spotType);

            if (!previewNames[i].Equals(spotName))
            {
                if (previewObjects[i] != null)
                {
                    previewObjects[i].destroy();
                }

                var container = myDropdownListButtons[i].getChildByName<DisplayObject>("MeshPlaceHolder");
                if (container != null)
                {
                    previewNames[i] = spotName;
                    var spot = BaseObject.createObject<ni.game.based.Spot>();
                    spot.setup(0.16f);
                    spot.setType(spotType);
                    container.addChild(spot);
                    previewObjects[i] = spot;
                }
            }
        }
    }
}


namespace DetailPanels
{
    /// <summary>
    /// Properties side window for the selection. Panels are created once in onCreated and
    /// afterwards only shown, hidden and refilled, so the field references stay valid across
    /// selections.
    /// </summary>
    public class PropertiesWindow : AdditionalWindow
    {
        private DescriptorIndicator descriptorIndicator;
        private LayerPanel layerPanel;
        private DotSelectorPanel dotSelectorPanel;
        private GlobalDotPanel globalDotPanel;
        private DotPropertiesPanel dotPropertiesPanel;
        private MeshAnimatorPanel meshAnimatorPanel;
        private TagsPanel tagsPanel;
        private NameComponentPanel nameComponentPanel;
        private TransformDataPanel transformDataPanel;
        private MultipleSelectionButtonsPanel multipleSelectionButtonsPanel;
        private NICheckbox decorCheckbox;
        private ni.game.based.text.TextObjectTMP decorLabel;

        protected override void onCreated()
        {
            base.onCreated();

            // The decor checkbox and label stay hidden until ShowTitleAndDecor runs for a single
            // selected entity.
            decorCheckbox = getChildByName<NICheckbox>("DecorCheckbox");
            decorCheckbox.setActive(false);

            decorLabel = getChildByName<ni.game.based.text.TextObjectTMP>("DecorLabel");
            decorLabel.setActive(false);

            // Each panel is created once, parented to this window and hidden; Reset decides which
            // ones appear.
            descriptorIndicator = ni.game.based.BaseObject.createObject<DescriptorIndicator>();
            addChild(descriptorIndicator);
            descriptorIndicator.setActive(false);

            layerPanel = ni.game.based.BaseObject.createObject<LayerPanel>();
            addChild(layerPanel);
            layerPanel.setActive(false);

            meshAnimatorPanel = ni.game.based.BaseObject.createObject<MeshAnimatorPanel>();
            addChild(meshAnimatorPanel);
            meshAnimatorPanel.setActive(false);

            dotSelectorPanel = ni.game.based.BaseObject.createObject<DotSelectorPanel>();
            addChild(dotSelectorPanel);
            dotSelectorPanel.setActive(false);

            globalDotPanel = ni.game.based.BaseObject.createObject<GlobalDotPanel>();
            addChild(globalDotPanel);
            globalDotPanel.setActive(false);

            dotPropertiesPanel = ni.game.based.BaseObject.createObject<DotPropertiesPanel>();
            addChild(dotPropertiesPanel);
            dotPropertiesPanel.setActive(false);
       
            tagsPanel = ni.game.based.BaseObject.createObject<TagsPanel>();
            addChild(tagsPanel);
            tagsPanel.setActive(false);

            nameComponentPanel = ni.game.based.BaseObject.createObject<NameComponentPanel>();
            addChild(nameComponentPanel);
            nameComponentPanel.setActive(false);

            transformDataPanel = ni.game.based.BaseObject.createObject<TransformDataPanel>();
            addChild(transformDataPanel);
            transformDataPanel.setActive(false);

            multipleSelectionButtonsPanel = ni.game.based.BaseObject.createObject<MultipleSelectionButtonsPanel>();
            addChild(multipleSelectionButtonsPanel);
            multipleSelectionButtonsPanel.setActive(false);
        }

        /// <summary>
        /// Clears the title, hides the decor controls and the descriptor indicator, then hides
        /// every panel in items and empties the list. Removing the checkbox listeners here keeps
        /// Reset from stacking one more listener per call, because ShowTitleAndDecor adds one each
        /// time.
        /// </summary>
        public override void ClearAll()
        {
            base.ClearAll();
       
            setTextAsIs("TitleText", string.Empty);

            decorCheckbox.setActive(false);
            decorCheckbox.removeAllListeners();

            decorLabel.setActive(false);

            descriptorIndicator.setActive(false);

            foreach (var wndObj in items)
            {
                wndObj.setActive(false);
            }

            items.Clear();
        }

        /// <summary>
        /// Rebuilds the panels from the selection, with stackOffset restarting at 4.3. Panels whose
        /// load call returns false are skipped. The Show helpers place their panel at stackOffset
        /// and then lower it, so the order of the calls sets their vertical order. With no single
        /// selection and more than one entity selected, only the multi-selection buttons are shown.
        /// </summary>
        public override void Reset()
        {
            ClearAll();
            stackOffset = 4.3f;

            EntityHandle entity = SelectionManager.GetSingle();
            if (entity != null)
            {
                ShowTitleAndDecor();

                ShowDescriptorIndicator();
                if (transformDataPanel.LoadFromContext(entity))
                {
                    AddItem(transformDataPanel);
                }
                if (layerPanel.BindData(entity))
                {
                    AddItem(layerPanel);
                }

                ShowDotPanels();
                if (nameComponentPanel.LoadFromEntity(entity))
                {
                    AddItem(nameComponentPanel);
                }
                if (meshAnimatorPanel.LoadFromEntity(entity))
                {
                    AddItem(meshAnimatorPanel);
                }
                if (tagsPanel.LoadFromContext(entity))
                {
                    AddItem(tagsPanel);
                }
            }
            else
            {
                if (SelectionManager.GetCount() > 1)
                {
                    ShowMultiSelect();
                }
            }
        }

        public void updateDescriptorIndicators()
        {
            descriptorIndicator.GetWidth();
        }

        /// <summary>
        /// Puts the indicator at x 0.46 on the decor checkbox's row. It is not added to items, so
        /// ClearAll hides it separately.
        /// </summary>
        private void ShowDescriptorIndicator()
        {
            descriptorIndicator.GetWidth();
            descriptorIndicator.transform.localPosition = new UnityEngine.Vector3(0.46f, decorCheckbox.transform.localPosition.y, -0.1f);
            descriptorIndicator.setActive(true);
        }

        /// <summary>
        /// Adds the dot selector only when the single selected entity passes the DotManager.TypeId
        /// check and has a DotManager. The selector is filled from a fresh list of that manager's
        /// dots.
        /// </summary>
        private void ShowDotSelector()
        {
            var entity = SelectionManager.GetSingle();
            if (entity != null && entity.A(DotManager.TypeId))
            {
                var dotManager = entity.a<DotManager>(DotManager.TypeId);
                if (dotManager != null)
                {
                    dotSelectorPanel.RefreshDots(dotManager.CollectDots(new List<ni.game.spots.Dot>()));
                    // z starts at -0.1 and rises by 0.01 for each panel already in items, so with
                    // two panels z is -0.08 and each stacked panel gets its own depth.
                    dotSelectorPanel.transform.localPosition = new UnityEngine.Vector3(0, stackOffset, -0.1f + items.Count * 0.01f);
                    items.Add(dotSelectorPanel);
                    dotSelectorPanel.setActive(true);
                    stackOffset -= dotSelectorPanel.GetHeight();
                }
            }
        }

        /// <summary>
        /// The global dot and dot properties panels need a dot selected in the level editor and a
        /// single entity that passes the DotManager check. They are stacked right after the dot
        /// selector, with the global panel first.
        /// </summary>
        private void ShowDotPanels()
        {
            ShowDotSelector();
            var leftDot = DebugTools.GetLevelEditor().selectedDot;
            EntityHandle entity = SelectionManager.GetSingle();
            if (leftDot != null && entity != null && entity.A(DotManager.TypeId))
            {
                globalDotPanel.ShowDot(leftDot);
                globalDotPanel.transform.localPosition = new UnityEngine.Vector3(0, stackOffset, -0.1f + items.Count * 0.01f);
                items.Add(globalDotPanel);
                globalDotPanel.setActive(true);
                stackOffset -= globalDotPanel.GetHeight();

                dotPropertiesPanel.OnDotSelected(leftDot);
                dotPropertiesPanel.transform.localPosition = new UnityEngine.Vector3(0, stackOffset, -0.1f + items.Count * 0.01f);
                items.Add(dotPropertiesPanel);
                dotPropertiesPanel.setActive(true);
                stackOffset -= dotPropertiesPanel.GetHeight();
            }
        }

        /// <summary>
        /// Shows the NameComponent type name as the title and binds the decor checkbox to that
        /// component. The listener captures this entity and component, so it keeps writing to them
        /// until ClearAll removes it.
        /// </summary>
        private void ShowTitleAndDecor()
        {
            var entity = SelectionManager.GetSingle();
            var decorComponent = entity.a<NameComponent>(NameComponent.TypeId);
            setTextAsIs("TitleText", decorComponent.TypeName().String);
            decorCheckbox.setActive(true);
            decorLabel.setActive(true);
            decorCheckbox.setChecked(decorComponent.IsDecor());
            // Toggling the checkbox writes the checked state back through IsDecor and fires a
            // LayerChangedEvent carrying the entity's layer number.
            decorCheckbox.addListener(delegate (NIButtonBase e)
            {
                decorComponent.IsDecor(decorCheckbox.isChecked());
                var layerComponent = entity.a<LayerComponent>(LayerComponent.LayerTypeId);
                Game2.Events.fireEvent(new LayerChangedEvent(null, -1, layerComponent.GetLayerNumber()));
            });
        }

        public void updateTransformProperty()
        {
            if (transformDataPanel != null)
                transformDataPanel.updatePosition();
        }

        /// <summary>
        /// Re-checks the selection count, so the call does nothing when one or no entity is
        /// selected.
        /// </summary>
        public void ShowMultiSelect()
        {
            if (SelectionManager.GetCount() > 1)
            {
                multipleSelectionButtonsPanel.transform.localPosition = new UnityEngine.Vector3(0, stackOffset, -0.1f + items.Count * 0.01f);
                items.Add(multipleSelectionButtonsPanel);
                multipleSelectionButtonsPanel.setActive(true);
                stackOffset -= multipleSelectionButtonsPanel.GetHeight();
            }
        }

        public void updateSelectedDotPosition()
        {
            dotPropertiesPanel.updateSelectedDotPosition();
        }
    }
}
