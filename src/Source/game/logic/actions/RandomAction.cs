/*
 * Picks one child action at random and processes it in place of itself. The same complete callback
 * is passed on, so the chain resumes when that child completes.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using System;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class RandomAction : ActionBase
    {
        App.Trees.IndexedList<ActionBase> myActions = new App.Trees.IndexedList<ActionBase>(8);

        public override ActionBase createInstance() => new RandomAction();

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            JsonSerializer.Array actionsJson = actionJson.getArray("actions");
            if (actionsJson != null)
            {
                for (int i = 0; i < actionsJson.size(); i++)
                {
                    JsonSerializer j = actionsJson.getItem(i);
                    myActions.Add(ActionFabric.loadFromJson(j));
                }
            }
        }

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                // The index comes from randomNormal over 0 and the number of children loaded from
                // the "actions" array.
                int random = NIMathUtils.randomNormal(0, myActions.Size());
                myActions.Get(random).process(feature, entity, complete);
            }
            else
            {
                complete();
            }
        }
    }
}
