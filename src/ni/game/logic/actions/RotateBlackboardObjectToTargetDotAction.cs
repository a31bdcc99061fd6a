/*
 * The action reads the object stored under the var key in this entity's blackboard. If that object
 * is a live GameEntity with both a SteeringHeading and a TransformComponent, it sets the heading
 * between the position of the targetDot dot on this entity and the object's own position. Any
 * missing piece skips the turn, and complete is still called once on each path.
 */
using Behaviours;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "rotateBlackboardObjectToTargetDot": turns the entity kept in this entity's blackboard under "var" (its
    /// SteeringHeading, which picks the camera) toward this entity's dot "targetDot".
    /// </summary>
    public class RotateBlackboardObjectToTargetDotAction : ActionBase
    {
        private Str myVar;
        private Str myTargetDot;

        public override ActionBase createInstance()
        {
            return new RotateBlackboardObjectToTargetDotAction();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myVar = actionJson.getStr("var");
            myTargetDot = actionJson.getStr("targetDot");
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity))
            {
                // The as cast turns any non-GameEntity value into null, which is treated like an
                // empty entry.
                GameEntity blackboardObject = EntityUtils.getObjectFromBlackboard(entity, myVar) as GameEntity;
                if (blackboardObject != null && blackboardObject.isAlive())
                {
                    SteeringHeading heading = blackboardObject.get<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
                    TransformComponent transform = blackboardObject.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                    // The heading is the value being changed, and the transform supplies the
                    // object's current position.
                    if (heading != null && transform != null)
                    {
                        // The dot is looked up on the acting entity, not on the blackboard object.
                        Vector3 targetPosition = DotManager.GetDotPosition((EntityHandle) entity, myTargetDot);
                        heading.SetHeadingBetween(targetPosition, transform.GetPosition());
                    }
                }
            }
            // The heading is only set here and not awaited, so the action completes at once.
            complete();
        }
    }
}
