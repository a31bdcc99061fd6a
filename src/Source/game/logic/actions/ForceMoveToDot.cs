/*
 * Tweens an entity to a target position and then runs follow-up actions. process checks the entity
 * and its conditions. getDestinationPosition finds the target, either on the entity itself or on
 * the entity named in its work-queue request, taken from a dot or from a blackboard variable.
 * forceMoveToPosition adjusts heading and layer, builds the move tween and registers it. When the
 * tween ends, actionsAtPlace run on the moved entity with the original complete callback, and
 * actionsAtPlaceOnTarget run on the request entity.
 */
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using ni.game.spots;

namespace ni.game.logic.actions
{
    public class ForceMoveToDot : ActionBase
    {
        Str myTargetDot;
        /// <summary>
        /// Travel time in seconds. The JSON gives milliseconds, so 300 becomes 0.3.
        /// </summary>
        float myTravelTime;

        int myDeltaLayer;
        /// <summary>
        /// Layer offset taken from the dot's z. It is set in getDestinationPosition and read in
        /// forceMoveToPosition, so the two must run in that order on this instance.
        /// </summary>
        int myDotDeltaLayer;

        bool mySelfTarget;
        bool myChangeOrientation;

        bool myIsLinearMovement;

        bool myGetPositionFromBlackBoard;

        /// <summary>
        /// Added to the destination only when the tween is built, so it applies to dot and
        /// blackboard targets alike.
        /// </summary>
        Vector2 myOffset;

        App.Trees.IndexedList<ActionBase> myActions = new App.Trees.IndexedList<ActionBase>(8);
        App.Trees.IndexedList<ActionBase> myActionsOnTarget = new App.Trees.IndexedList<ActionBase>(8);

        static readonly Str str_forceMoveTween = Str.create("forceMoveTween");

        static readonly Str str_position = Str.create("Position");

        public override ActionBase createInstance() => new ForceMoveToDot();

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            myTargetDot = actionJson.getStr("targetDot");
            myTravelTime = (float)actionJson.getInt("travelTime", 300) / 1000.0f;
            mySelfTarget = actionJson.getBool("selfTarget", false);
            myChangeOrientation = actionJson.getBool("changeOrientation", false);
            myIsLinearMovement = actionJson.getBool("linear", false);
            myGetPositionFromBlackBoard = actionJson.getBool("getPositionFromBlackBoard", false);

            myOffset = new Vector2(actionJson.getFloat("xOffset", 0), actionJson.getFloat("yOffset", 0));
            myDeltaLayer = actionJson.getInt("deltaLayer", 0);

            JsonSerializer.Array actionsJson =  actionJson.getArray("actionsAtPlace");
			if (actionsJson != null)
            {
                for (int i = 0; i < actionsJson.size(); i++)
                {
                    JsonSerializer j = actionsJson.getItem(i);
                    myActions.Add(ActionFabric.loadFromJson(j));
                }
			}

			JsonSerializer.Array actionsJsonOnTarget = actionJson.getArray("actionsAtPlaceOnTarget");
			if (actionsJsonOnTarget != null)
			{
				for (int i = 0; i < actionsJsonOnTarget.size(); i++)
				{
					JsonSerializer j = actionsJsonOnTarget.getItem(i);
					myActionsOnTarget.Add(ActionFabric.loadFromJson(j));
				}
			}
		}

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
                var entityPos = entity.GetComponent<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId).GetPosition2D();
                var destinationPosition = getDestinationPosition(entity);
                forceMoveToPosition(feature, entity, complete, entityPos, destinationPosition);
                return;
            }


			complete();
		}

        Vector2 getDestinationPosition(EditorEvents.GameEntity entity)
        {
            EditorEvents.GameEntity destinationEntity = null;
            // Reset on every lookup, so a dot offset from an earlier call never carries into a
            // blackboard move or a move whose dot is missing.
            myDotDeltaLayer = 0;

            if (mySelfTarget)
            {
                destinationEntity = entity;
            }
            else
            {
                // Without selfTarget, the destination is the entity in the work-queue component's
                // current add request. A missing component or request leaves it null.
                Behaviours.WorkQueueComponent c = entity.GetComponent<Behaviours.WorkQueueComponent>(Behaviours.WorkQueueComponent.WorkQueueComponentTypeId);
                if (c != null)
                {
                    AddEntityToQueueEvent workRequest = c.AddEntityEvent;
                    if (workRequest != null)
                    {
                        destinationEntity = workRequest.myEntity;
                    }
                }
            }

            // With no destination entity the returned target is (0,0). The move still runs toward
            // that point plus the offset.
            if (destinationEntity == null)
                return Vector2.zero;

            Vector2 target;

            if (myGetPositionFromBlackBoard)
            {
                Gameplay.WorkStateComponent blackboardComponent = destinationEntity.GetComponent<Gameplay.WorkStateComponent>(Gameplay.WorkStateComponent.TypeId);
                // The key is the dot name with "Position" appended, so dot "seat" reads
                // "seatPosition". A missing key gives (0,0).
                Str positionKey = Str.create(myTargetDot.String + str_position.String);
                target = blackboardComponent.Vars.Contains(positionKey) ? (Vector2)blackboardComponent.Vars.Get(positionKey) : Vector2.zero;
            }
            else
            {
                Dot dot = Gameplay.DotManager.GetDotByData(destinationEntity, myTargetDot);
                if (dot != null)
                {
                    // The dot's z holds a layer offset, truncated to int, that forceMoveToPosition
                    // adds to the entity's layer.
                    myDotDeltaLayer = (int)dot.myPosition.z;
                }

                // The dot position is narrowed to Vector2 here, which drops its z.
                target = Gameplay.DotManager.GetDotPosition(destinationEntity, myTargetDot);
            }

            return target;
        }

        public void forceMoveToPosition(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete, Vector2 entityPos, Vector2 destinationPosition)
        {
            if (myChangeOrientation)
            {
                Gameplay.SteeringHeading v = entity.GetComponent<Gameplay.SteeringHeading>(Gameplay.SteeringHeading.SteeringHeadingTypeId);
                // The heading is set from the two positions, with the destination passed first.
                v.SetHeadingBetween(destinationPosition, entityPos);
            }

            Gameplay.LayerComponent m = entity.GetComponent<Gameplay.LayerComponent>(Gameplay.LayerComponent.LayerTypeId);
            // The layer changes before the tween starts. For example, layer 5 with deltaLayer 1
            // and a dot z of 2 becomes 8.
            m.SetLayerNumber((int)(m.GetLayerNumber() + myDeltaLayer + myDotDeltaLayer));

            Application.ITween tween;
            // Linear easing is used only when "linear" is set. Otherwise null is passed as the
            // easing.
            if (myIsLinearMovement)
            {
                tween = Application.Tweens.CreateMoveTween(entity, entityPos, destinationPosition + myOffset, true, myTravelTime, Application.Easing.Linear);
            }
            else
            {
                tween = Application.Tweens.CreateMoveTween(entity, entityPos, destinationPosition + myOffset, true, myTravelTime, null);
            }


			// A null tween completes at once, and none of the follow-up actions run.
			if (tween != null)
            {
                tween.SetOnCompleted(delegate
                {
                    // complete is handed to the at-place actions, so the chain resumes when they
                    // finish, not when the tween ends.
                    processAllActions(feature, myActions, entity, complete);
                    // The request entity is read again at tween end, so it reflects the request at
                    // that moment rather than at the start.
                    Behaviours.WorkQueueComponent cr = entity.GetComponent<Behaviours.WorkQueueComponent>(Behaviours.WorkQueueComponent.WorkQueueComponentTypeId);
                    var workerComponent = cr?.AddEntityEvent;
                    if (workerComponent != null && workerComponent.myEntity != null)
                    {
                        // Actions on the target get an empty callback, so nothing waits for them
                        // to complete.
                        processAllActions(feature, myActionsOnTarget, workerComponent.myEntity,delegate
                        {
                        });
                    }
                });
                // The tween is restarted, then registered both with the global manager and on the
                // entity's tween manager under the "forceMoveTween" key.
                tween.Restart();
                Application.TweenManager.Add(tween);
                Behaviours.TweenManager tc = entity.GetComponent<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId);
                tc.AddTween(str_forceMoveTween, tween);
            }
            else
            {
                complete();
            }
		}
    }
}
