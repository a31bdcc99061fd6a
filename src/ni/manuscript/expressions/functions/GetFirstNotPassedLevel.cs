/*
 * Stores LogicHelper.getFirstNotPassedLevel in the result variable and completes in one call.
 */
using ni.game.logic;

namespace ni.manuscript.expressions.functions {
    public class GetFirstNotPassedLevel : BinaryFunctionExpression {
        public GetFirstNotPassedLevel() : base("getFirstNotPassedLevel") {
        }

        public override IManuscriptExpression create() {
            return new GetFirstNotPassedLevel();
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            // The level value is computed fresh on each execution.
            script.getVar( myResultVarName ).setValue( LogicHelper.getFirstNotPassedLevel() );
            return true;
        }
    }
}
