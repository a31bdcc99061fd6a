/*
 * Stores LogicHelper.getLevelToPlay in the result variable and completes at once.
 */
using ni.game.logic;

namespace ni.manuscript.expressions.functions {
    public class GetLevelToPlay : BinaryFunctionExpression {
        public GetLevelToPlay() : base("getLevelToPlay") {
        }

        public override IManuscriptExpression create() {
            return new GetLevelToPlay();
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            // The value is fetched anew on each execution.
            script.getVar( myResultVarName ).setValue( LogicHelper.getLevelToPlay() );
            return true;
        }
    }
}
