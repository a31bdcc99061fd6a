/*
 * Turns an entity to face a point on another entity. On process it looks up the entities holding
 * the configured role, takes the named dot position on the first of them, and sets the entity's
 * steering heading from that point and its own position. The role and dot names come from
 * loadFromJson, so that must run before process. complete is called on every path, whether or not
 * the rotation happened.
 */
using System.Collections.Generic;
using Application;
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
    /// "rotateToTarget": turns the entity (its SteeringHeading, which picks the camera) toward the "targetDot" of the
    /// first entity with the role "targetRole".
    /// </summary>
    public class RotateToTargetAction : ActionBase
    {
        /// <summary>
        /// Role name looked up in Game2.Descriptors; only the first entity listed for it is used.
        /// </summary>
        private Str myTargetRole;
        private Str myTargetDot;

        public override ActionBase createInstance()
        {
            return new RotateToTargetAction();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myTargetRole = actionJson.getStr("targetRole");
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
                List<GameEntity> targets = Game2.Descriptors.getEntitiesWithRole(myTargetRole);
                SteeringHeading heading = entity.get<SteeringHeading>(SteeringHeading.SteeringHeadingTypeId);
                TransformComponent transform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                // Nothing turns when no entity has the role or when the entity lacks a
                // SteeringHeading or TransformComponent; the action still completes.
                if (targets != null && targets.Count > 0 && heading != null && transform != null)
                {
                    Vector3 targetPosition = DotManager.GetDotPosition((EntityHandle) targets[0], myTargetDot);
                    heading.SetHeadingBetween(targetPosition, transform.GetPosition());
                }
            }
            complete();
        }
    }
}
