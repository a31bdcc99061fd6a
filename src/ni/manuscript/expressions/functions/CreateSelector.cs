/*
 * Gives an entity held in a manuscript variable a single blue selector. It removes any selectors
 * the entity already has, then adds one keyed by SetSelectorByObjName's constants. Values that are
 * not a GameEntity are ignored, and the expression always completes in one call.
 */
using EditorEvents;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.utils.str;
using ni.utils;
using UnityEngine.Assertions;

namespace ni.manuscript.expressions.functions {
    public class CreateSelector : BinaryFunctionExpression {
        public CreateSelector() : base("createSelector") { }

        public override IManuscriptExpression create() {
            return new CreateSelector();
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            GameEntity entity = script.getVar( myVar1 ).getValueAsObject() as GameEntity;
            if ( entity != null ) {
                // Clearing first leaves the entity with only the selector added next, even if this
                // runs more than once.
                ObjectSelector.removeAllSelectsForEntity( entity );
                ObjectSelector.addObjectSelector( SetSelectorByObjName.str_SetSelectorByObjName, entity,
                    SetSelectorByObjName.str_BlueSelector );
            }


            return true;
        }
    }
}
