/*
 * Puts a checkmark on an entity when the action's conditions pass and reports completion on every
 * path, including when the entity is invalid.
 */
using ni.utils;
using ni.game.logic.features;
using Callbacks;
using EditorEvents;

namespace ni.game.logic.actions
{
    public class AddCheckmarkAction : ActionBase
    {
        public AddCheckmarkAction() : base()
        { }

        public override ActionBase createInstance()
        {
            return new AddCheckmarkAction();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);

            // An invalid entity completes at once, without evaluating any conditions.
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }

            if (checkAllConditions(entity))
            {
                EntityUtils.addCheckmark(entity);
            }
            complete();
        }
    }
}
