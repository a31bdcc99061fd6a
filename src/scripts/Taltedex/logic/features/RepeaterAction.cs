/*
 * An action that looks up a level string and finds the entry for its configured variable. It
 * passes LateUpdateLoop.A a callback that runs its nested actions on the entity, along with the
 * configured delay and the entry's step count. Nested actions are built from the JSON actions
 * array through ActionFabric at load time.
 */
namespace taltedex.logic.features {

    using App.Trees;
    using Application;
    using Callbacks;
    using EditorEvents;
    using ni.events;
    using ni.game.based;
    using ni.game.logic.actions;
    using ni.game.logic.features;
    using ni.serialization;
    using ni.utils;
    using ni.utils.math;
    using ni.utils.str;

    public class RepeaterAction : ActionBase {

        private Str myLevelString;
        private Str myVar;

        private IndexedList<ActionBase> myActions = new IndexedList<ActionBase>(8);

        /// <summary>
        /// Passed to LateUpdateLoop.A as the delay; 300 unless delayBetween is given.
        /// </summary>
        private int delayBetweenRepeat = 300;

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            myLevelString = json.getStr("levelString");
            myVar = json.getStr("var");
            delayBetweenRepeat = json.getInt("delayBetween", 300);

            var actions = json.getArray("actions");
            if (actions != null) {
                for (var i = 0; i < actions.size(); i++) {
                    var action = actions.getItem(i);
                    myActions.b(ActionFabric.loadFromJson(action));
                }
            }
        }

        public override ActionBase createInstance() {
            return new RepeaterAction();
        }

        override public void process(FeatureBase feature, GameEntity entity, Callback complete) {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity)) {

                Str str = LevelObject.getLevelObject().getLevelString(myLevelString);

                // An empty level string skips the search, but the action still completes.
                if (str != Str.Empty) {

                    // For example "wood+3;stone+5" with var "stone" matches the second pair and
                    // passes 5 as the count.
                    var splitString = str.String.Split(';');
                    foreach (var s in splitString) {
                        var splitPair = s.Split('+'); // в строке пары вида "имя_переменной+кол-во_шагов"
                        if (splitPair[0] == myVar.ToString()) {

                            // The nested actions get an empty completion callback, so nothing
                            // waits on them; the outer complete is invoked straight after.
                            Game2.LateUpdateLoop.A(delayBetweenRepeat, () => {
                                ActionBase.processAllActions(feature, myActions, entity, () => { });
                            }, "RepeaterAction", true, NIMathUtils.ParseToInt(splitPair[1]));
                            // Only the first matching pair is used.
                            break;
                        }
                    }
                }
            }
            complete.Invoke();
        }
    }
}
