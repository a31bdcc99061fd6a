/*
 * Returns an entity's mesh animator to the pool, reversing PopCreateObjectAction. It unbinds the
 * entity from the descriptor held by its callback registry, removes the work-state and
 * callback-registry components, releases the name, and pushes the animator back under its own
 * name. The unbind comes first because it needs the registry component that is removed afterwards.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using Gameplay;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class PushDestroyObjectAction : ActionBase
    {
        public override ActionBase createInstance() => new PushDestroyObjectAction();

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
                Gameplay.FeatureCallbackRegistry component = entity.GetComponent<Gameplay.FeatureCallbackRegistry>(Gameplay.FeatureCallbackRegistry.TypeId);
                if (component != null && component.descriptor != null)
                {
                    component.descriptor.unbind(entity);
                }

                // Fetched before the other components are removed, and used last for the pool
                // push.
                Gameplay.MeshAnimatorComponent meshAnimatorComponent = entity.GetComponent<Gameplay.MeshAnimatorComponent>(Gameplay.MeshAnimatorComponent.TypeId);

                entity.RemoveComponent(typeof(Gameplay.WorkStateComponent));
                entity.RemoveComponent(typeof(Gameplay.FeatureCallbackRegistry));
                entity.GetComponent<Gameplay.NameComponent>(Gameplay.NameComponent.TypeId).Release();
                MeshAnimatorPool.pushMeshAnimator(meshAnimatorComponent.MeshAnimator().getName(), meshAnimatorComponent.MeshAnimator());
            }
            complete();
        }
    }
}
