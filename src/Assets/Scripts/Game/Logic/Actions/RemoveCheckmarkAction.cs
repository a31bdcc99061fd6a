/*
 * Removes an entity's checkmark through EntityUtils.destroyCheckmark when the conditions pass,
 * mirroring AddCheckmarkAction, and reports completion on every path.
 */
using ni.utils;
using ni.game.logic.features;
using Callbacks;
using EditorEvents;

namespace ni.game.logic.actions
{
    public class RemoveCheckmarkAction : ActionBase
    {
        public RemoveCheckmarkAction() : base()
        { }

        public override ActionBase createInstance()
        {
            return new RemoveCheckmarkAction();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);

            // An invalid entity completes at once, without evaluating the conditions.
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }

            if (checkAllConditions(entity))
            {
                EntityUtils.destroyCheckmark(entity, null);
            }
            complete();
        }
    }
}
