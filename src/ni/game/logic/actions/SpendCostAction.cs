/*
 * Charges the feature's cost when the conditions pass. feature.spendCost does the spending, and
 * getCost supplies the list used to fire a ResourcesRemovedEvent at the entity's world position.
 */
using System.Collections.Generic;
using Application;
using Behaviours;
using Callbacks;
using EditorEvents;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.utils;
using ni.utils.calc;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "spendCost": takes the feature's cost from the game variables (and shows the spent resources over the entity).
    /// </summary>
    public class SpendCostAction : ActionBase
    {
        public override ActionBase createInstance()
        {
            return new SpendCostAction();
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
                feature.spendCost();
                List<CalcVarBase> cost = feature.getCost();
                TransformComponent transform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                // The event is skipped for an empty cost list or an entity without a
                // TransformComponent; the spending has already happened either way.
                if (cost.Count > 0 && transform != null)
                {
                    // The position is read from the transform's Target Unity object rather than
                    // from GetPosition.
                    Game2.Events.fireEvent(new ResourcesRemovedEvent(cost, transform.Target.transform.position));
                }
            }
            complete();
        }
    }
}
