/*
 * Runs a nested list of actions on the candidate entity closest to the current one. Candidates are
 * either every entity with the configured role or, when an object name is set, the entities with
 * that name. getNearestTarget picks the one at the smallest 2D distance. processAllActions then
 * runs the child actions on it, handing over the original complete callback.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using System.Collections.Generic;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class DoOnNearestAction : ActionBase
    {
        /// <summary>
        /// Child actions, parsed in order from the "actions" array through ActionFabric.
        /// </summary>
        App.Trees.IndexedList<ActionBase> myActions = new App.Trees.IndexedList<ActionBase>(8);
        Str myRole;

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);

            JsonSerializer.Array actionsJson = json.getArray("actions");
            if (actionsJson != null)
            {
                for (int i = 0; i < actionsJson.size(); i++)
                {
                    JsonSerializer j = actionsJson.getItem(i);
                    myActions.Add(ActionFabric.loadFromJson(j));
                }
            }

            myRole = json.getStr("role");
        }

        public override ActionBase createInstance() => new DoOnNearestAction();

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                List<EditorEvents.GameEntity> roleEntities;

                // A non-empty object name takes priority over the role.
                if (Str.isNullOrEmpty(myObjName))
                {
                    roleEntities = Application.Game2.Descriptors.getEntitiesWithRole(myRole);
                }
                else
                {
                    roleEntities = Gameplay.NameComponent.GetEntitiesByName(myObjName);
                }

                // With no candidates, the child actions are skipped and the chain continues.
                if (roleEntities == null || roleEntities.Count == 0)
                {
                    complete();
                    return;
                }

                processAllActions(feature, myActions, getNearestTarget(entity, roleEntities), complete);
            }
            else
            {
                complete();
            }
        }

        /// <summary>
        /// Compares squared distances, which rank candidates the same as real distances without a
        /// square root. Ties keep the earlier index. The list must be non-empty, because index 0 is
        /// returned when nothing beats the start value. For example, from (0,0), targets at (3,4)
        /// and (1,1) give 25 and 2, so the second is returned.
        /// </summary>
        static EditorEvents.GameEntity getNearestTarget(EditorEvents.GameEntity entity, List<EditorEvents.GameEntity> targets)
        {
            int loc = 0;
            float distance = float.MaxValue;

            Behaviours.TransformComponent myTransform1 = entity.GetComponent<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId);
            Vector2 entityPosition = myTransform1.GetPosition2D();

            for (int i = 0; i < targets.Count; i++)
            {
                Behaviours.TransformComponent myTransform2 = targets[i].GetComponent<Behaviours.TransformComponent>(Behaviours.TransformComponent.TransformComponentTypeId);
                Vector2 targetPosition = myTransform2.GetPosition2D();

                float newDist = (entityPosition - targetPosition).sqrMagnitude;
                if (newDist < distance)
                {
                    distance = newDist;
                    loc = i;
                }
            }

            return targets[loc];
        }
    }
}
