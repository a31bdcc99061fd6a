/*
 * Takes a mesh animator from the pool by resource name and places its entity at a dot on the
 * current entity. After setting the default sequence, it adds the animator to the grid-ground
 * layer and moves the entity to the dot with a small z nudge. It then gives the entity a
 * work-state component and the action's object name, and binds it to the descriptors.
 * PushDestroyObjectAction undoes these steps and returns the animator to the pool.
 */
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using Gameplay;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class PopCreateObjectAction : ActionBase
    {
        Str myResName;
        Str myDot;

        public override ActionBase createInstance() => new PopCreateObjectAction();

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            myResName = actionJson.getStr("meshName");
            myDot = actionJson.getStr("dot");
        }

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity))
            {
                MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(myResName, false);
                meshAnimator.setSequence(meshAnimator.getDefaultSequence());

                EditorEvents.GameEntity newEntity = meshAnimator.getEntity();

                Gameplay.MeshAnimatorComponent cmp = newEntity.GetComponent<Gameplay.MeshAnimatorComponent>(Gameplay.MeshAnimatorComponent.TypeId);

                // All placement and setup happen only if the pooled entity has a mesh animator
                // component.
                if (cmp != null)
                {
                    MeshAnimator componentAnimator = cmp.MeshAnimator();

                    componentAnimator.drawGizmos(Color.red);
                    ((EELevelObject)LevelObject.getLevelObject()).GridgroundLayer.addChild(componentAnimator, Vector3.zero, false);

                    Behaviours.TransformComponent tc = newEntity.GetComponent<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId);
                    tc.SetPosition(Gameplay.DotManager.GetDotPosition(entity, myDot));
                    // z is nudged by -0.005 after the dot position is applied, and ApplyTransform
                    // pushes the change out.
                    tc.PosZ -= 0.005f;
                    tc.ApplyTransform();

                    // The work-state component is added before binding, so it is present when the
                    // descriptors bind the entity.
                    newEntity.AddComponent(Application.Game2.Tweener.Create<Gameplay.WorkStateComponent>());
                    // The name key is the inherited object name, so name-based lookups such as
                    // DoOnNearestAction's can find this entity.
                    newEntity.GetComponent<Gameplay.NameComponent>(Gameplay.NameComponent.TypeId).SetNameKey(myObjName);
                    Application.Game2.Descriptors.bindEntity(newEntity);
                }
            }
            complete();
        }
    }
}
