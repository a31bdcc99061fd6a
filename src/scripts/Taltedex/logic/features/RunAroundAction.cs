/*
 * An action that makes an entity wander around its current position. It can replace the speed
 * curve with a fixed value, then adds one random waypoint on a circle of the configured radius.
 * When the SpotPath Group callback fires, it waits myDelay through LateUpdateLoop.A and picks
 * another point around the same original position. Each step reads runAroundCancelFlag from the
 * entity's WorkStateComponent vars; a FinishWorkOnItemEvent for this entity writes that flag and
 * removes its own listener.
 */
namespace taltedex.logic.features {

    using Application;
    using Behaviours;
    using Callbacks;
    using EditorEvents;
    using Gameplay;
    using ni.events;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.game.logic.workqueue;
    using ni.serialization;
    using ni.utils;
    using ni.utils.math;
    using ni.utils.str;
    using UnityEngine;

    public class RunAroundAction : ActionBase {
        /// <summary>
        /// A single key used both for the cancel flag in the blackboard vars and as the name passed
        /// to LateUpdateLoop.A.
        /// </summary>
        static readonly Str strRunAroundCancelFlag = Str.create("runAroundCancelFlag");

        private bool isSpeedChanged;
        private float mySpeed;
        private float myRadius;
        private int myDelay;

        public override void loadFromJson(JsonSerializer actionJson) {
            base.loadFromJson(actionJson);

            myRadius = actionJson.getFloat("radius", 0.5f);
            myDelay = actionJson.getInt("delay", 500);

            // isSpeedChanged records whether a speed value was present; only then is the speed
            // curve replaced in process.
            isSpeedChanged = actionJson._getFloat("speed", out mySpeed);
        }

        public override ActionBase createInstance() {
            return new RunAroundAction();
        }

        override public void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);

            if (isSpeedChanged) {
                entity.a<CurveSampler>(CurveSampler.CurveSamplerTypeId).Curve = () => {
                    return mySpeed;
                };
            }

            // The position is captured once, so every later waypoint is drawn around it rather
            // than around where the entity has walked to.
            var position = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition();

            runAroundPosition(entity, position);

            var bbc = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
            ni.events.IListenerHolder finishWorkOnItemEventListenerHolder = null;
            // The holder is declared first so the lambda can refer to it and unlisten itself after
            // the first event for this entity.
            finishWorkOnItemEventListenerHolder = Game2.Events.registerListener<FinishWorkOnItemEvent>((evt) => {
                if (evt.myEntity == entity) {
                    bbc.Vars.a(strRunAroundCancelFlag, false);
                    finishWorkOnItemEventListenerHolder.unlisten();
                }
            });

            complete.Invoke();
        }

        private void runAroundPosition(GameEntity entity, Vector3 sourcePosition) {
            // The angle is rndFloat scaled by 2π. If rndFloat gives 0.25, the angle is π/2, and
            // with radius 0.5 the offset is (0, 0.5).
            float angle = NIMathUtils.rndFloat() * Mathf.PI * 2;
            float offsetX = Mathf.Cos(angle) * myRadius;
            float offsetY = Mathf.Sin(angle) * myRadius;

            // the path's z is the layer to walk on (PathFollowSystem), not the depth
            Vector3 destination = new Vector3(sourcePosition.x + offsetX, sourcePosition.y + offsetY, entity.a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber());
            WorkStateComponent bbc = entity.a<WorkStateComponent>(WorkStateComponent.TypeId);
            SpotPath followingPathComponents = entity.a<SpotPath>(SpotPath.SpotPathTypeId);
            // The spot state is reset before the new waypoint is added, and Group is reassigned on
            // every call, so only the newest callback drives the next step.
            followingPathComponents.ResetSpotState();
            followingPathComponents.IsActive = true;
            followingPathComponents.waypoints.Add(destination);
            followingPathComponents.Group = () => {
                Game2.LateUpdateLoop.A(myDelay, () => {
                    // The flag is checked again on each step: one branch schedules another point
                    // around sourcePosition, the other passes the key to Vars.b and stops the
                    // chain.
                    if (!bbc.Vars.a(strRunAroundCancelFlag)) {

                        runAroundPosition(entity, sourcePosition);
                    }
                    else {
                        bbc.Vars.b(strRunAroundCancelFlag);
                    }
                }, strRunAroundCancelFlag.String, false);
            };
        }
    }
}
