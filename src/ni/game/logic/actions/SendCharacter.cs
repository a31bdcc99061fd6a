/*
 * Sends a character to walk to the acting entity. process picks the first living entity with the
 * configured role and hands it to sendCharacter. That method makes sure the character has a
 * starting spot node, asks UnitsManager to route it to the target's dot, switches its animation to
 * running and stores a callback on its SpotPath that runs the arrival actions on the character.
 * Role, dot and arrival actions come from loadFromJson, and the fields are protected so
 * SendAllCharacters can reuse them with its own loop. process completes at once, without waiting
 * for the walk.
 */
using System.Collections.Generic;
using App.Trees;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic.features;
using ni.game.spots;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using UnityEngine;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "sendCharacter": sends a character with the role "role" running over the spots to this entity's dot "dot"
    /// (UnitsManager.sendCharacterToBase, which fires SendCharacterToBaseEvent); on arrival the "actionsAtPlace"
    /// run on the character. The action completes at once.
    /// </summary>
    public class SendCharacter : ActionBase
    {
        protected Str myRole;
        protected Str myDot;
        /// <summary>
        /// Arrival actions, built through ActionFabric in JSON order; the same list runs for every
        /// character this instance sends.
        /// </summary>
        protected readonly IndexedList<ActionBase> myActionsAtPlace = new IndexedList<ActionBase>(8);

        public override ActionBase createInstance()
        {
            return new SendCharacter();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myRole = actionJson.getStr("role");
            myDot = actionJson.getStr("dot");

            JsonSerializer.Array actions = actionJson.getArray("actionsAtPlace");
            if (actions != null)
            {
                for (int i = 0; i < actions.size(); i++)
                {
                    myActionsAtPlace.add(ActionFabric.loadFromJson(actions.getItem(i)));
                }
            }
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
                List<GameEntity> characters = Game2.Descriptors.getEntitiesWithRole(myRole);
                if (characters != null)
                {
                    for (int i = 0; i < characters.Count; i++)
                    {
                        if (characters[i].isAlive())
                        {
                            sendCharacter(feature, characters[i], entity);
                            // Only the first living match is sent; dead entries before it are
                            // passed over.
                            break;
                        }
                    }
                }
            }
            complete();
        }

        /// <summary>
        /// Returns without sending when the character has no SpotPath (logged as an error) or no
        /// spot is found near it. Otherwise the route is requested before the running animation and
        /// the arrival callback are set.
        /// </summary>
        protected void sendCharacter(FeatureBase feature, GameEntity character, GameEntity target)
        {
            SpotPath spotPath = character.get<SpotPath>(SpotPath.SpotPathTypeId);
            if (spotPath == null)
            {
                Debug.LogError("sendCharacter: " + EntityUtils.getEntityNameForLog(character) + " cannot walk (no SpotPath)");
                return;
            }
            if (spotPath.CurrentSpotNode == null)
            {
                // a character that has not walked yet starts from the spot it stands on
                TransformComponent transform = character.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                SpotNode spot = transform == null ? null : SpotManager.findNearestSpot(transform.GetPosition());
                if (spot == null)
                {
                    return;
                }
                // The nearest spot becomes the character's current node; a character that already
                // has a node keeps it.
                spotPath.CurrentSpotNode = spot;
            }

            UnitsManager.sendCharacterToBase(character, target, myDot);

            MeshAnimatorComponent meshAnimatorComponent = character.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
            if (meshAnimatorComponent != null && meshAnimatorComponent.MeshAnimator != null)
            {
                meshAnimatorComponent.MeshAnimator.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
            }
            // The delegate stored in Group runs the arrival actions on the character with this
            // action's feature and an empty completion callback, so nothing waits for them to
            // finish.
            spotPath.Group = () =>
            {
                processAllActions(feature, myActionsAtPlace, character, delegate { });
            };
        }
    }
}
