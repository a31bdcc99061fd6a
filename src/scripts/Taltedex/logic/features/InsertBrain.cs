/*
 * An action that, when configured with a startBrainTask name, gives the entity's brain the
 * behaviour tree of that name through UnitsManager, then completes at once.
 */
namespace taltedex.logic.features {
    using Callbacks;
    using EditorEvents;
    using ni.ai.b3;
    using ni.events;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.game.units;
    using ni.serialization;
    using ni.utils.str;

    public class InsertBrain : ActionBase {
        private Str myStartBrainTask;

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            myStartBrainTask = json.getStr("startBrainTask");
        }

        public override ActionBase createInstance() {
            return new InsertBrain();
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);

            // An empty or missing task name leaves the brain untouched but still completes; no
            // conditions are checked before assigning.
            if (!Str.isNullOrEmpty(myStartBrainTask)) {
                UnitsManager.setTaskToBrain(entity, AIEngine.getBTree(myStartBrainTask));
            }

            complete.Invoke();
        }
    }
}
