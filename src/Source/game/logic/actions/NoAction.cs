/*
 * Completes immediately and does nothing else. It bypasses the base loading, the base processing
 * and all conditions.
 */
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic.actions
{
    public class NoAction : ActionBase
    {
        public override ActionBase createInstance() => new NoAction();

        public override void loadFromJson(JsonSerializer actionJson)
        {
        }

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            complete();
        }
    }
}
