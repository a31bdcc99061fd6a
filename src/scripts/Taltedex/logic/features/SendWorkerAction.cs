/*
 * An action that sends a worker entity to a target and runs follow-up actions when it arrives. The
 * target is the entity from the work queue's AddEntityEvent, or an entity stored in the worker's
 * WorkStateComponent vars when blackboardEntity is set. On arrival the SpotPath Group callback
 * runs actionsAtPlace on the worker with the original completion callback. It then turns the
 * worker toward the target, runs actionsAtPlaceOnTarget on the target and passes the blackboard
 * key to Vars.b.
 */
namespace taltedex.logic.features {

    using App.Trees;
    using Behaviours;
    using Callbacks;
    using EditorEvents;
    using Game;
    using Gameplay;
    using ni.events;
    using ni.game.logic;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.game.logic.workqueue;
    using ni.game.units;
    using ni.serialization;
    using ni.utils;
    using ni.utils.str;
    using UnityEngine;

    public class SendWorkerAction : ActionBase {
        /// <summary>
        /// Both action lists are filled once in loadFromJson, from actionsAtPlace and
        /// actionsAtPlaceOnTarget.
        /// </summary>
        private IndexedList<ActionBase> myActions = new IndexedList<ActionBase>(8);
        private IndexedList<ActionBase> myActionsOnTarget = new IndexedList<ActionBase>(8);
        private Str entityDot;
        private Str blackboardEntity;

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            blackboardEntity = json.getStr("blackboardEntity");
            entityDot = json.getStr("dot");
            var actions = json.getArray("actionsAtPlace");
            if (actions != null) {
                for (var i = 0; i < actions.size(); i++) {
                    var action = actions.getItem(i);
                    myActions.b(ActionFabric.loadFromJson(action));
                }
            }
            var actionsOnTarget = json.getArray("actionsAtPlaceOnTarget");
            if (actionsOnTarget != null) {
                for (var i = 0; i < actionsOnTarget.size(); i++) {
                    var action = actionsOnTarget.getItem(i);
                    myActionsOnTarget.b(ActionFabric.loadFromJson(action));
                }
            }
        }

        public override ActionBase createInstance() {
            return new SendWorkerAction();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity)) {
                var work = entity.a<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
                var dogger = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                var workRequest = work.AddEntityEvent;

                // Without a pending work request there is no target, so the action completes
                // immediately.
                if (workRequest != null) {
                    var blackboardComponent = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
                    // When a blackboard key is set, the stored object is cast to GameEntity and
                    // used instead of the work request's entity.
                    var targetEntity = Str.isNullOrEmpty(blackboardEntity) ? workRequest.myEntity : (GameEntity)blackboardComponent.Vars.B(blackboardEntity);

                    UnitsManager.sendCharacterToFollowTarget(entity, targetEntity, entityDot);

                    // The run sequence starts as soon as the worker is sent.
                    dogger.MeshAnimator().setSequence(SystemStrings.str_run0, ni.animation.mesh.SequenceSwitchType.Normal);

                    // complete is not called on this path; it is handed to the at-place actions,
                    // so this action ends only after the worker arrives and those actions
                    // complete.
                    entity.a<SpotPath>(SpotPath.SpotPathTypeId).Group = () => {
                        ActionBase.processAllActions(feature, myActions, entity, complete);
                        entity.rotateEntityToPoint((Vector2)DotManager.GetDotPosition((EntityHandle)targetEntity, null));
                        // Target actions get an empty callback, so their completion is not
                        // awaited.
                        ActionBase.processAllActions(feature, myActionsOnTarget, targetEntity, ()=>{ });
                        blackboardComponent.Vars.b(blackboardEntity);
                    };
                }
                else {
                    complete.Invoke();
                }
            }
            else {
                complete.Invoke();
            }
        }
    }
}
