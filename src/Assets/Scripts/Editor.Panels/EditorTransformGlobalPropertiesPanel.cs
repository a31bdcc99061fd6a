/*
 * Edits scale and angle values shared by every entity of one object type, stored as TransformData
 * per type name. LoadTransformValues fills the three spins from that type's data. It registers
 * handlers that change each matching entity relative to the old shared value before storing the
 * new one. applyToEntities finds the matching entities on every layer of the current editor level.
 * apply saves the data; GetWidth strips the shared values from every entity and resets the data,
 * and GetHeight does the same and then saves.
 */
using Application;
using Game;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.utils.str;
using Gameplay;
using Behaviours;
using EditorEvents;
using UnityEngine;
using System.Collections.Generic;
namespace Editor.Panels {
    public class  TransformGlobalsPanel : FoldablePanel {
        private static readonly Str layoutPath = Str.create("Data/Windows/EditorTransformGlobalProperties");
        private NISpinControl scaleXSpin;
        private NISpinControl scaleYSpin;
        private NISpinControl angleSpin;
        /// <summary>
        /// Type name set by LoadTransformValues and read by the handlers, GetWidth and preparation
        /// at the moment they run.
        /// </summary>
        private Str currentObjectType;
        protected override void onCreated () {
            componentName = "TransformPanelGlobals";
            windowPanel = Game2.Windows.createAsControl <UIWindowBaseObject> (componentName);
            windowPanel.loadFromFile (layoutPath);
            addChild (windowPanel, Vector3.zero, false);
            base.onCreated ();
            scaleXSpin = getChildByName <NISpinControl> ("ScaleXSpin");
            scaleYSpin = getChildByName <NISpinControl> ("ScaleYSpin");
            angleSpin = getChildByName <NISpinControl> ("AngleSpin");
        }

        public void LoadTransformValues (Str objectTypeName, TransformComponent transformComponent) {
            if (UpdateFolded ()) {
                return;
            }
            currentObjectType = objectTypeName;
            TransformData data = TransformComponent.GetOrCreateTransformData (currentObjectType);
            scaleXSpin.setValue (data.ScaleX, false);
            // Each entity's scale is multiplied by new over old shared value, so the entity's own
            // factor survives. With data.ScaleX at 2, an entity at 4 and a new value of 3, the
            // entity becomes 3 × 4 / 2 = 6. data.ScaleX is updated only after applyToEntities,
            // because the ratio needs the old value.
            scaleXSpin.setOnValueChangeDelegate (delegate (float value) {
                 TransformEntityAction action = delegate (TransformComponent entityTransform) {
                     entityTransform.SetScaleX (value * entityTransform.GetScaleX () / data.ScaleX);
                 };
                 applyToEntities (currentObjectType, new TransformEntityAction (action));
                 data.ScaleX = value;
            });
            scaleYSpin.setValue (data.ScaleY, false);
            scaleYSpin.setOnValueChangeDelegate (delegate (float value) {
                 TransformEntityAction action = delegate (TransformComponent entityTransform) {
                     entityTransform.SetScaleY (value * entityTransform.GetScaleY () / data.ScaleY);
                 };
                 applyToEntities (currentObjectType, new TransformEntityAction (action));
                 data.ScaleY = value;
            });
            angleSpin.setValue (data.Angle, true);
            // The angle is normalised first, and the difference from the old shared angle is added
            // to every matching entity; an old 10 and a new 30 add 20. The spin is then set to the
            // normalised value, which is also returned.
            angleSpin.setOnValueUpdateDelegate (delegate (float value) {
                 value = TransformComponent.NormalizeAngle (value);
                 float delta = value - data.Angle;
                 TransformEntityAction action = delegate (TransformComponent entityTransform) {
                     entityTransform.SetAngle (entityTransform.GetAngle () + delta);
                 };
                 applyToEntities (currentObjectType, new TransformEntityAction (action));
                 data.Angle = value;
                 angleSpin.setValue (value, false);
                 return value;
            });
        }

        public delegate void TransformEntityAction (TransformComponent p0);
        /// <summary>
        /// Matches entities by reference identity of the type-name Str, not by its text, so only
        /// the same Str instance counts. Layers are walked from 0 up to
        /// Configuration.GetLayersNumber, and each layer's list from its end. Nothing happens when
        /// the current level is not an EELevelObject.
        /// </summary>
        public void applyToEntities (ni.utils.str.Str objectType, TransformEntityAction transformDataDelegate) {
            EELevelObject level = LevelObject.getLevelObject () as EELevelObject;
            if (level != null) {
                for(int layer = 0; layer < Configuration.GetLayersNumber(); layer++)
                {
                    List < GameEntity > entities = level.getEntities (layer);
                    for (int j = entities.Count - 1; j >= 0; j--) {
                        EntityHandle entity = entities[j];
                        NameComponent nameComponent = entity.a <NameComponent> (NameComponent.TypeId);
                        if (ReferenceEquals (objectType, nameComponent.TypeName ())) {
                            TransformComponent entityTransform = entity.a <TransformComponent> (TransformComponent.TransformComponentTypeId);
                            if (transformDataDelegate != null) {
                                transformDataDelegate (entityTransform);
                            }
                        }
                    }
                }
            }
        }

        public override void apply () {
            TransformComponent.SaveTransformData ();
        }

        /// <summary>
        /// preparation must run before the reset, because it divides and subtracts using the
        /// current shared values.
        /// </summary>
        public void GetWidth () {
            preparation ();
            TransformComponent.GetOrCreateTransformData (currentObjectType).ResetTransformData ();
        }

        public void GetHeight () {
            GetWidth ();
            TransformComponent.SaveTransformData ();
        }

        /// <summary>
        /// Removes the shared transform from each matching entity in three passes: scales divided
        /// by data.ScaleX and data.ScaleY, and angle reduced by data.Angle. For example, a scale of
        /// 6 with a shared 2 becomes 3.
        /// </summary>
        private void preparation () {
            TransformData data = TransformComponent.GetOrCreateTransformData (currentObjectType);
            applyToEntities (currentObjectType, delegate (TransformComponent entityTransform) {
                 entityTransform.SetScaleX (entityTransform.GetScaleX () / data.ScaleX);
            });
            applyToEntities (currentObjectType, delegate (TransformComponent entityTransform) {
                 entityTransform.SetScaleY (entityTransform.GetScaleY () / data.ScaleY);
            });
            applyToEntities (currentObjectType, delegate (TransformComponent entityTransform) {
                 entityTransform.SetAngle (entityTransform.GetAngle () - data.Angle);
            });
        }
    }
}
