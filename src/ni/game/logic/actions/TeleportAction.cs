/*
 * Places an entity instantly at a dot on a target entity. The target is either the entity itself
 * or the entity recorded in its work queue's AddEntityEvent. UnitsManager.placeEntityAtDot does
 * the placement with the configured pivot and offset options. The transform is then applied at
 * once so the new position takes effect. Settings come from loadFromJson, and complete is called
 * whether or not a move happened.
 */
using Behaviours;
using Callbacks;
using EditorEvents;
using ni.game.logic.features;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.str;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "teleport": puts the entity at once on the dot "targetDot" of its work target (or of itself with
    /// "selfTarget"), shifted by x/y/zOffset; the instant counterpart of forceMoveToDot.
    /// </summary>
    public class TeleportAction : ActionBase
    {
        private Str myTargetDot;
        private bool mySelfTarget;
        private bool mySuperposePivots;
        private float myXOffset;
        private float myYOffset;
        private float myZOffset;

        public override ActionBase createInstance()
        {
            return new TeleportAction();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myTargetDot = actionJson.getStr("targetDot");
            mySelfTarget = actionJson.getBool("selfTarget", false);
            mySuperposePivots = actionJson.getBool("superposePivots", false);
            // Offsets default to 0, so an action without them lands exactly on the dot; they are
            // passed unchanged to placeEntityAtDot.
            myXOffset = actionJson.getFloat("xOffset", 0);
            myYOffset = actionJson.getFloat("yOffset", 0);
            myZOffset = actionJson.getFloat("zOffset", 0);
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
                GameEntity target = null;
                if (mySelfTarget)
                {
                    target = entity;
                }
                else
                {
                    WorkQueueComponent wqc = entity.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
                    // Without a WorkQueueComponent or a recorded AddEntityEvent there is no
                    // target, and nothing moves.
                    if (wqc != null && wqc.AddEntityEvent != null)
                    {
                        target = wqc.AddEntityEvent.myEntity;
                    }
                }

                // A dead or missing target leaves the entity where it is.
                if (target != null && target.isAlive())
                {
                    UnitsManager.placeEntityAtDot(entity, myTargetDot, target, mySuperposePivots, myXOffset, myYOffset, myZOffset);
                    TransformComponent transform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                    if (transform != null)
                    {
                        transform.ApplyTransform();
                    }
                }
            }
            complete();
        }
    }
}
