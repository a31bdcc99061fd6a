/*
 * An action that spawns a projectile of a configured role at the thrower and flies it along a
 * generated arc to a dot on the work request's target. During the flight a FloatTween grows it
 * from scale 0.2 to the configured scale and, if isRotating, turns it. On arrival, or when its
 * mesh animator is destroyed, Start(false) and destroy(false) are called on the tween if it is not
 * running. Arrival then runs actionsAtPlace on the projectile with the original completion
 * callback and actionsAtPlaceOnTarget on the target.
 */
namespace taltedex.logic.features {

    using App.Events;
    using App.Trees;
    using Application;
    using Behaviours;
    using TweenManager = Application.TweenManager;
    using Callbacks;
    using EditorEvents;
    using Game;
    using Gameplay;
    using ni.events;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.game.logic.workqueue;
    using ni.game.units;
    using ni.serialization;
    using ni.utils;
    using ni.utils.math;
    using ni.utils.str;
    using UnityEngine;

    public class ThrowObject : ActionBase {
        /// <summary>
        /// Returned by the speed curve set in flyToTarget.
        /// </summary>
        private float mySpeed = 0.04f;
        private float myXOffset;
        private float myYOffset;
        private float myZOffset;
        /// <summary>
        /// The scale reached at the tween's t = 0; defaults to 0.6 on both axes.
        /// </summary>
        private float myScaleX = 0.6f;
        private float myScaleY = 0.6f;
        private Str targetDot;
        private Str myRole;
        /// <summary>
        /// When true, the projectile's angle is driven by the tween as well as its scale.
        /// </summary>
        private bool isRotating = true;

        private IndexedList<ActionBase> myActions = new IndexedList<ActionBase>(8);
        private IndexedList<ActionBase> myActionsOnTarget = new IndexedList<ActionBase>(8);

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);

            mySpeed = json.getFloat("speed", 0.04f);
            myXOffset = json.getFloat("xOffset", 0f);
            myYOffset = json.getFloat("yOffset", 0f);
            myZOffset = json.getFloat("zOffset", 0f);
            targetDot = json.getStr("targetDot");
            myScaleX = json.getFloat("scaleX", 0.6f);
            myScaleY = json.getFloat("scaleY", 0.6f);
            myRole = json.getStr("role");
            isRotating = json.getBool("isRotating", true);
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
            return new ThrowObject();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity)) {
                var work = entity.a<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
                var workRequest = work.AddEntityEvent;

                // No work request means no target, so the action completes at once without
                // spawning anything.
                if (workRequest != null) {
                    var newEntity = Game2.Descriptors.createAndBindEntity(myRole, false);
                    // The projectile is created with bind false, named, and only then bound
                    // through bindEntity.
                    newEntity.a<NameComponent>(NameComponent.TypeId).SetNameKey(myObjName);

                    Game2.Descriptors.bindEntity(newEntity, null, true);
                    var transform = newEntity.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
                    var dogger = newEntity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);

                    // Scale is forced to 0.2 first so the deltas below are measured from it; with
                    // the default 0.6, deltaScaleX is 0.4.
                    transform.SetScale(0.2f, 0.2f);

                    float oldScaleX = transform.GetScaleX();
                    float oldScaleY = transform.GetScaleY();
                    float deltaScaleX = myScaleX - oldScaleX;
                    float deltaScaleY = myScaleY - oldScaleY;

                    float oldAngle = transform.GetAngle();
                    // deltaAngle is what is left of a full turn: a starting angle of 30 gives 330.
                    float deltaAngle = 360f - oldAngle;
                    // Placement with the configured offsets happens before start is read below, so
                    // start reflects the placed position.
                    UnitsManager.placeEntityAtDot(newEntity, Str.Empty, entity, false, myXOffset, myYOffset, myZOffset);

                    Vector3 finish = DotManager.GetDotPosition((EntityHandle)workRequest.myEntity, targetDot);

                    // the path's z is the layer to walk on (PathFollowSystem), not the depth
                    Vector3 start = transform.GetPosition();
                    start.z = entity.a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
                    finish.z = workRequest.myEntity.a<LayerComponent>(LayerComponent.LayerTypeId).GetLayerNumber();
                    // flyToTarget uses start.z for the first half of the waypoints and finish.z
                    // for the second half and the final point.
                    flyToTarget(newEntity, start, finish);
                    ITween tween = new FloatTween(1.5f, 1f, 0f, Easing.A, (value) => {
                        var t = (float)value;
                        // At t = 1 the scale is the starting 0.2 and at t = 0 it is myScale; with
                        // the defaults, t = 0.5 gives 0.4.
                        var x = oldScaleX + deltaScaleX * (1f - t);
                        var y = oldScaleY + deltaScaleY * (1f - t);
                        transform.SetScale(x, y);

                        if (isRotating) {
                            // t = 0 gives oldAngle and t = 1 gives oldAngle - deltaAngle, that is
                            // 2 * oldAngle - 360; with oldAngle 0 this sweeps a full turn to -360.
                            var angle = oldAngle - deltaAngle * t;
                            transform.SetAngle(angle);
                        }
                    }, true);

                    // If the projectile's animator is destroyed before arrival, the same tween
                    // cleanup as on arrival runs.
                    dogger.MeshAnimator().addDestroyHandler(new ni.events.HookHandler(() => {
                        if (!tween.IsRunning()) {
                            tween.Start(false);
                            tween.destroy(false);
                        }
                    }));
                    // The tween is passed to TweenManager.A only after both cleanup hooks are
                    // attached.
                    TweenManager.A(tween);

                    newEntity.a<SpotPath>(SpotPath.SpotPathTypeId).Group = () => {
                        if (!tween.IsRunning()) {
                            tween.Start(false);
                            tween.destroy(false);
                        }
                        // complete travels with the at-place actions, so the thrower's action ends
                        // only when they finish; target actions get an empty callback.
                        ActionBase.processAllActions(feature, myActions, newEntity, complete);
                        ActionBase.processAllActions(feature, myActionsOnTarget, workRequest.myEntity, () => { });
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

        /// <summary>
        /// Builds 21 waypoints: 20 evenly spaced steps from start to finish, lifted in y into a
        /// tent-shaped arc whose height grows with the horizontal gap, plus the exact finish point.
        /// The speed curve is replaced with the fixed mySpeed.
        /// </summary>
        private void flyToTarget(GameEntity entity, Vector3 startPosition, Vector3 finishPosition) {
            entity.a<CurveSampler>((ComponentKey)Game2.Tweener.B<CurveSampler>()).Curve = () => {
                return mySpeed;
            };

            var followingPathComponents = entity.a<SpotPath>((ComponentKey)Game2.Tweener.B<SpotPath>());

            followingPathComponents.IsActive = true;

            // dX is 0 for horizontal gaps under 0.4, so short throws fly straight; otherwise it is
            // the gap minus 0.01, so a gap of 2 gives 1.99.
            var dX = Mathf.Abs(finishPosition.x - startPosition.x) < 0.4 ? 0 : -0.01f + Mathf.Abs(finishPosition.x - startPosition.x);

            var delta = new Vector3(finishPosition.x - startPosition.x, finishPosition.y - startPosition.y, startPosition.z);
            // Each step moves delta / 20, so i = 20 lands exactly on finish x and y.
            var pathPointsCount = 20;
            var xOffset = delta.x / pathPointsCount;
            var yOffset = delta.y / pathPointsCount;
                
            
            for (int i = 1; i <= pathPointsCount / 2; i++) {
                // The arc offset dX * i / 40 climbs to dX / 4 at i = 10; for a 2-unit gap the peak
                // is 0.4975 above the straight line.
                var y = startPosition.y + yOffset * i + dX * i / pathPointsCount / 2;
                var currrent = new Vector3(startPosition.x + xOffset * i, y, startPosition.z);
                followingPathComponents.waypoints.Add(currrent);
            }

            for (int i = pathPointsCount / 2 + 1; i <= pathPointsCount; i++) {
                // The offset falls back as dX * (20 - i) / 40 and reaches 0 at i = 20; these
                // points take the target's layer in z.
                var y = startPosition.y + yOffset * i + dX * (pathPointsCount-i) / pathPointsCount / 2;
                var current = new Vector3(startPosition.x + xOffset * i, y, finishPosition.z);
                followingPathComponents.waypoints.Add(current);
            }

            // The exact finish is appended last and repeats the i = 20 point in x and y.
            followingPathComponents.waypoints.Add(finishPosition);
        }
    }
}
