/*
 * Moves entities with an active SpotPath along its waypoints in 2D, one step per tick. The step
 * length comes from the entity's CurveSampler scaled to frame time and capped, and waypoints
 * already within a step are skipped. The entity then moves toward the next waypoint while its
 * heading and layer, taken from the waypoint's z, are updated. The path ends, and Group runs, when
 * the index passes the last waypoint or Link returns true.
 */
using System.Collections.Generic;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using ni.ai.steering;
using ni.utils.math;
using UnityEngine;

namespace Gameplay
{
    public class PathFollowSystem : DynamicSystem
    {
        private const float MAX_MOVE_SPEED = 0.25f;

        public PathFollowSystem() : base(Game2.Tweener.All(typeof(SpotPath), typeof(TransformComponent), typeof(CurveSampler), typeof(FlagComponent)).get(), 0)
        {
        }

        protected override void Tick(EntityHandle entity, float deltaTime)
        {
            // Flagged entities ignore the given deltaTime and use the game's scaled delta.
            if (entity.get<FlagComponent>(FlagComponent.FlagTypeId).IsFlagged)
            {
                deltaTime = GameTime.ScaledDeltaTime();
            }

            SpotPath _followByPath = entity.get<SpotPath>(SpotPath.SpotPathTypeId);
            if (!_followByPath.IsActive)
            {
                return;
            }

            List<Vector3> path = _followByPath.waypoints;
            int pathIterator = _followByPath.Index;
            // An empty path ends at once; otherwise the end comes on the tick after the snap below
            // leaves Index at path.Count, clearing IsActive and running Group once.
            if (pathIterator >= path.Count || (_followByPath.Link != null && _followByPath.Link.Invoke()))
            {
                _followByPath.IsActive = false;
                if (_followByPath.Group != null)
                {
                    _followByPath.Group.Invoke();
                }
                return;
            }

            LayerComponent layer = entity.get<LayerComponent>(LayerComponent.LayerTypeId);
            TransformComponent positionComponent = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            Vector2 curPosition = positionComponent.GetPosition2D();

            // Example: a curve value of 0.01 at 60 fps (deltaTime 1/60) gives 0.01 per tick; a
            // value of 0.5 would give 0.5 and is capped to 0.25.
            float _speedByTime = entity.get<CurveSampler>(CurveSampler.CurveSamplerTypeId).Curve.Invoke() * deltaTime * 60f;
            if (_speedByTime > MAX_MOVE_SPEED)
            {
                _speedByTime = MAX_MOVE_SPEED;
            }

            // speedVector is (s, s), so the test below compares squared distance with 2s²,
            // skipping waypoints closer than about 1.41 times the step.
            Vector2 speedVector = Vector2.one * _speedByTime;
            bool hasNextWayPoint = false;

            for (; pathIterator < path.Count; pathIterator++)
            {
                Vector2 wayPoint = path[pathIterator];
                Vector2 grad = new Vector2(wayPoint.x - curPosition.x, wayPoint.y - curPosition.y);
                if (grad.sqrMagnitude > speedVector.sqrMagnitude)
                {
                    hasNextWayPoint = true;
                    break;
                }
            }
            // Index is saved before moving, so skipped waypoints are not visited again.
            _followByPath.Index = pathIterator;

            if (hasNextWayPoint)
            {
                Vector3 wayPointVector = path[pathIterator];
                Vector2 direction = new Vector2(wayPointVector.x - curPosition.x, wayPointVector.y - curPosition.y);
                Vector2 step = direction.normalized * _speedByTime;

                SteeringHeading orientation = entity.get<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
                if (orientation != null)
                {
                    // The y difference is doubled only for LastHeading; the movement step uses the
                    // undoubled direction.
                    Vector2 orientationVector = new Vector2(wayPointVector.x - curPosition.x, (wayPointVector.y - curPosition.y) * 2f);
                    orientation.LastHeading = SteeringVelocityUtils.vectorToOrientation(orientationVector);
                    // A zero step is a zero vector with no direction, so the normalized direction
                    // sets the heading instead.
                    if (NIMathUtils.equal(_speedByTime, 0f))
                    {
                        orientation.SetHeadingFromDirection(direction.normalized, true);
                    }
                    else
                    {
                        orientation.SetHeadingFromDirection(step, true);
                    }
                }

                float nextX = curPosition.x + step.x;
                float nextY = curPosition.y + step.y;
                positionComponent.PosX = nextX;
                positionComponent.PosY = nextY;
                // The layer comes from the z of the waypoint being approached, cast to int, and is
                // set before it is reached.
                if (layer != null) layer.SetLayerNumber((int) wayPointVector.z);
                return;
            }

            // No waypoint is farther than one step: snap to the last point and take its layer;
            // Index now equals path.Count.
            Vector3 lastPoint = path[path.Count - 1];
            positionComponent.PosX = lastPoint.x;
            positionComponent.PosY = lastPoint.y;
            if (layer != null) layer.SetLayerNumber((int) lastPoint.z);
        }
    }
}
