/*
 * Writes the action's inherited myBlackboard entries into the entity's blackboard through
 * addBlackboardValue when the conditions pass, and calls complete on every path.
 */
using Callbacks;
using EditorEvents;
using ni.game.logic.features;
using ni.utils;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "writeBlackboard": writes the "blackboard" entries ("key=value;key=$blackboard.x;key=this") into the entity's
    /// blackboard (WorkStateComponent.Vars).
    /// </summary>
    public class WriteBlackboardAction : ActionBase
    {
        public override ActionBase createInstance()
        {
            return new WriteBlackboardAction();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);
            // An invalid entity completes without writing, so a caller waiting on complete is not
            // left hanging.
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity))
            {
                addBlackboardValue(entity, null, myBlackboard, false);
            }
            complete();
        }
    }
}
