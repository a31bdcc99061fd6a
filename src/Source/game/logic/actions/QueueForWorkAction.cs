/*
 * Requests that an actor come and work on the given entity. It checks that every actor role that
 * uses spots has a passable path to the entity and that the feature can act. If not, it fires
 * CantDoActionsEvent. Otherwise it attaches a right-click listener that cancels the request, then
 * fires the AddEntityToQueueEvent. The feature is cast directly to ActorWorkFeature.
 */
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using System;
using System.Collections.Generic;
using Behaviours;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ni.game.logic.actions
{
    public class QueueForWorkAction : ActionBase
    {
        public override ActionBase createInstance() => new QueueForWorkAction();

        public override void process(FeatureBase feature, EditorEvents.GameEntity entityToWorkOn, Callbacks.Callback complete)
        {
            base.process(feature, entityToWorkOn, complete);
            if (!EntityUtils.isEntityValid(entityToWorkOn))
            {
                complete();
                return;
            }
            if (checkAllConditions(entityToWorkOn))
            {
                // The request is built first, so the same object reaches the refusal event, the
                // cancel event and the queue.
                var workRequest =  new AddEntityToQueueEvent((ActorWorkFeature)feature, entityToWorkOn);

                if (isPathFree((ActorWorkFeature)feature, entityToWorkOn) == false || feature.canDoActions() == false)
                {
                    Application.Game2.Events.fireEvent(new CantDoActionsEvent(workRequest));
                    complete();
                    return;
                }

                Behaviours.TransformComponent myTransform1 = entityToWorkOn.GetComponent<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId);
                BaseObject meshAnimator = myTransform1.Target();

                meshAnimator.addCollider();
                // A right-click fires the cancel event for this request and runs the name
                // component's "RbuttonClick" action events. It then removes the listener, so it
                // fires only once.
                meshAnimator.setRBClickListener(delegate
                {
                    Application.Game2.Events.fireEvent(new CancelWorkOnItemEvent(entityToWorkOn, workRequest));
                    Gameplay.NameComponent viewComponent = entityToWorkOn.GetComponent<Gameplay.NameComponent>(Gameplay.NameComponent.TypeId);
                    if (viewComponent != null)
                    {
                        viewComponent.FireActionEvents("RbuttonClick");
                    }
                    meshAnimator.setRBClickListener(null);
                });

                Application.Game2.Events.fireEvent(workRequest);
            }
            complete();
        }

        /// <summary>
        /// Returns false at the first role whose path is missing or blocked, after showing that
        /// path. Roles that ignore spots are skipped.
        /// </summary>
        bool isPathFree(ActorWorkFeature feature, EditorEvents.GameEntity entityToWorkOn)
        {
            List<Str> actorRoles = feature.getActorRoles();
            for (int i = 0; i < actorRoles.Count; i++)
            {
                if (!Application.Game2.Descriptors.getDescriptor(actorRoles[i]).isIgnoreSpots())
                {
                    var actorPath = WorkerBaseFeature.findPathTo(entityToWorkOn, out
                        WorkerBaseFeature actorFeature, actorRoles[i], feature.searchPathToDot, true);
                    List<EditorEvents.GameEntity> hinderingEntities = null;
                    if (actorPath == null || actorFeature == null ||
                        !WorkerBaseFeature.isPathPassable(actorPath, out hinderingEntities))
                    {
                        // A path blocked only by the target entity itself counts as free.
                        if (hinderingEntities != null && hinderingEntities.Count == 1 && hinderingEntities[0] == entityToWorkOn) return true;
                        WorkerBaseFeature.showImpassablePath(actorPath, actorFeature);
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
