/*
 * Destroys the BaseObject held in the first manuscript variable. A null or non-BaseObject value is
 * skipped, and the expression always completes at once.
 */
using ni.game.based;
using ni.utils;

namespace ni.manuscript.expressions.functions {
    public class DestroyExpression : BinaryFunctionExpression {
        public DestroyExpression() : base("destroy") {
        }

        public override IManuscriptExpression create() {
            return new DestroyExpression();
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            // The 'as' cast turns any other type into null, so such values fall through to the
            // return without error.
            BaseObject firObject = script.getVar( myVar1 ).getValueAsObject() as BaseObject;
            if ( firObject != null ) {
                firObject.destroy();
            }

            return true;
        }
    }
}
