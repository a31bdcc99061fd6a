/*
 * Sets or clears the tutorial pause of gameplay through GameTime.SetPausedByTutorial. The flag is
 * the first variable's boolean value, and the expression completes at once.
 */
using Application;
using ni.game.tutorial;

namespace ni.manuscript.expressions.functions {
    public class PauseGameplayExpression : BinaryFunctionExpression {
        public PauseGameplayExpression() : base("pauseGameplayByTutorial") {
        }

        public override IManuscriptExpression create() {
            return new PauseGameplayExpression();
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            // The same expression pauses with true and resumes with false.
            GameTime.SetPausedByTutorial(script.getVar( myVar1 ).getValueAsBool());
            return true;
        }
    }
}
