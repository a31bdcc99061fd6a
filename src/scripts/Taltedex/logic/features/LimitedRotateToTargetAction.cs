/*
 * An action that turns an entity's mesh animator toward the first entity with a configured role.
 * It picks a camera index from the direction to that target's dot. The maxChange setting limits
 * the choice: 1 picks among 5, 6 and 7, 2 picks among 4 to 7 and 0, and any other value fixes the
 * index at 6. Each sector is bounded by a pair of stored direction vectors tested with
 * areVectorsClockwise.
 */
namespace taltedex.logic.features {
    using Application;
    using Behaviours;
    using Callbacks;
    using EditorEvents;
    using Game;
    using Gameplay;
    using ni.animation.mesh;
    using ni.events;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.serialization;
    using ni.utils;
    using ni.utils.math;
    using ni.utils.str;
    using UnityEngine;

    public class LimitedRotateToTargetAction : ActionBase {
        private Str myTargetRole;
        private Str myTargetDot;
        /// <summary>
        /// Boundary pairs for each camera index. A direction falls in a sector when it is not
        /// clockwise of the Left vector but is clockwise of the Right vector. Some pairs share a
        /// vector, for example camera4Right and camera5Left, so neighbouring sectors meet at a
        /// common boundary.
        /// </summary>
        private static Vector2 camera4Left = new Vector2(0.0f, 1.0f);
        private static Vector2 camera4Right = new Vector2(-0.9238795f, -0.3826834f);
        private static Vector2 camera5Left = new Vector2(-0.9238795f, -0.3826834f);
        private static Vector2 camera5Right = new Vector2(0.3826834f, -0.9238795f);
        private static Vector2 camera6Left = new Vector2(-0.3826834f, -0.9238795f);
        private static Vector2 camera6Right = new Vector2(0.3826834f, -0.9238795f);
        private static Vector2 camera7Left = new Vector2(-0.3826834f, -0.9238795f);
        private static Vector2 camera7Right = new Vector2(0.9238795f, -0.3826834f);
        private static Vector2 camera0Left = new Vector2(0.9238795f, -0.3826834f);
        private static Vector2 camera0Right = new Vector2(0.0f, 1.0f);
        /// <summary>
        /// Defaults to 0, which selects the fixed-index branch in setCamera.
        /// </summary>
        private int myMaxChange;

        public override ActionBase createInstance() {
            return new LimitedRotateToTargetAction();
        }

        public override void loadFromJson(JsonSerializer actionJson) {
            base.loadFromJson(actionJson);
            myTargetRole = actionJson.getStr("targetRole");
            myTargetDot = actionJson.getStr("targetDot");
            myMaxChange = actionJson.getInt("maxChange", 0);
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);
            var followingObjects = Game2.Descriptors.getEntitiesWithRole(myTargetRole);
            // Only the first entity with the role is used; with none, the entity is left unchanged
            // and the action just completes.
            if (followingObjects != null && followingObjects.Count > 0) {
                entity.A(typeof(SteeringHeading));
                // The direction is the target dot position minus this entity's 2D position, so it
                // points from the entity toward the target.
                var targetPosition = (Vector2)DotManager.GetDotPosition((EntityHandle)followingObjects[0], myTargetDot);
                var thisEntityPosition = entity.a<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition2D();
                var delta = targetPosition - thisEntityPosition;
                var dogger = entity.a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                setCamera(dogger.MeshAnimator(), delta);
            }
            complete.Invoke();
        }

        private void setCamera(MeshAnimator meshAnimator, Vector2 direction) {
            if (myMaxChange == 1) {
                // With maxChange 1, index 5 uses the span from camera4Left to camera5Right and
                // index 6 its own sector; anything outside both falls through to 7.
                if (!camera4Left.areVectorsClockwise(direction) && camera5Right.areVectorsClockwise(direction)) {
                    meshAnimator.setCameraIndex(5);
                }
                else if (!camera6Left.areVectorsClockwise(direction) && camera6Right.areVectorsClockwise(direction)) {
                    meshAnimator.setCameraIndex(6);
                }
                else {
                    meshAnimator.setCameraIndex(7);
                }
            }
            else if (myMaxChange == 2) {
                // Sectors are tried in order 4, 5, 6, 7; a direction in none of them gets index 0.
                if (!camera4Left.areVectorsClockwise(direction) && camera4Right.areVectorsClockwise(direction)) {
                    meshAnimator.setCameraIndex(4);
                }
                else if (!camera5Left.areVectorsClockwise(direction) && camera5Right.areVectorsClockwise(direction)) {
                    meshAnimator.setCameraIndex(5);
                }
                else if (!camera6Left.areVectorsClockwise(direction) && camera6Right.areVectorsClockwise(direction)) {
                    meshAnimator.setCameraIndex(6);
                }
                else if (!camera7Left.areVectorsClockwise(direction) && camera7Right.areVectorsClockwise(direction)) {
                    meshAnimator.setCameraIndex(7);
                }
                else {
                    meshAnimator.setCameraIndex(0);
                }
            }
            else {
                // Any maxChange other than 1 or 2, including the default 0, sets index 6 whatever
                // the direction.
                meshAnimator.setCameraIndex(6);
            }
        }
    }
}
