/*
 * A changeVariables action whose variables and expressions can be rebuilt from a level string. The
 * string named by myCustomVar gets "trader" prefixed and is parsed by SerializerHelper into the
 * expression and variable lists. getType reports the changeVariables type, so lookups by that
 * type, such as getFirstChangedVariable, treat it like its base class.
 */
namespace taltedex.logic.features {

    using ni.game.based;
    using ni.game.logic;
    using ni.game.logic.actions;
    using ni.serialization;
    using ni.utils.str;

    public class TraderCounterAction : ChangeVariablesAction {

        private static readonly Str str_trader = Str.create("trader");

        public override ActionBase createInstance() {
            return new TraderCounterAction();
        }

        public override Str getType() {
            return SystemStrings.str_changeVariables;
        }

        public override void setCustomVariables(LevelObject lo) {
            var levelStr = lo.getLevelString(myCustomVar).String;
            // An empty or missing level string keeps the variables loaded from JSON.
            if (!string.IsNullOrEmpty(levelStr)) {
                // A level string "5" is parsed as "trader5".
                levelStr = str_trader.String + levelStr;

                myExpressions.b();
                // The lists are emptied before parsing, so only the parsed level-string content
                // remains in them.
                myVariables.Clear();
                SerializerHelper.createExpressionsAndVariablesFromString(levelStr, myExpressions, myVariables);
            }
        }
    }
}
