/*
 * Destroys a GameEntity from the first manuscript variable through Game2.Tweener. It acts only
 * when EntityUtils.isEntityValid accepts the entity, and always returns true.
 */
using Application;
using EditorEvents;
using ni.animation.mesh;
using ni.game.based;
using ni.utils;

namespace ni.manuscript.expressions.functions {
    public class DestroyExpressionMA : BinaryFunctionExpression {
        public DestroyExpressionMA() : base("destroyMA") {
        }

        public override IManuscriptExpression create() {
            return new DestroyExpressionMA();
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            GameEntity firObject = script.getVar( myVar1 ).getValueAsObject() as GameEntity;
            // Values that are not GameEntity become null through 'as', and reach isEntityValid
            // that way.
            if(EntityUtils.isEntityValid(firObject)) {
                Game2.Tweener.destroyEntity( firObject );
            }
            return true;
        }
    }
}
