/*
 * Waits until an entity with a given object name exists, then stores it in the result variable.
 * The name is read from the first variable on each call. findAll stores the list from
 * NameComponent.FindEntitiesByName, otherwise the first match. Each unsuccessful call adds
 * deltaTime to a timer. At the timeout the expression jumps to the label held in the goto
 * variable, or completes if none is set. clear zeroes the timer whenever the expression finishes.
 */
using System.Collections.Generic;
using EditorEvents;
using Game;
using Gameplay;
using ni.game.based;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;

namespace ni.manuscript.expressions.functions {
    public class FindByNameComponentExpression : BinaryFunctionExpression {
        private string myGoto;
        /// <summary>
        /// Millisecond timeout string. Empty or "-1" turns into float.MaxValue, which means the
        /// wait has no limit.
        /// </summary>
        private string myTimeout;
        
        private bool myFindAll;

        private float myTimeoutFloat;

        /// <summary>
        /// Seconds waited so far. It is not copied by clone, and clear resets it.
        /// </summary>
        private float myCurrentTimeout;

        #region Constructor
        public FindByNameComponentExpression() : base( "findByObjName" ) { }
        #endregion

        #region Class methods
        public override IManuscriptExpression create() {
            return new FindByNameComponentExpression();
        }

        public override IManuscriptExpression clone() {
            FindByNameComponentExpression clone = ( FindByNameComponentExpression ) base.clone();
            clone.myGoto = myGoto;
            clone.myTimeout = myTimeout;
            clone.myFindAll = myFindAll;
            clone.myTimeoutFloat = myTimeoutFloat;
            return clone;
        }

        public override void serialize(JsonSerializer serializer) {
            base.serialize( serializer );

            if(myFindAll) {
                serializer.add( "findAll", myFindAll );
            }
            
            if(!string.IsNullOrEmpty(myGoto)) {
                serializer.add( "goto", myGoto );
            }
            
            if(!string.IsNullOrEmpty(myTimeout)) {
                serializer.add( "timeout", myTimeout );
            }
            
        }

        public override void unSerialize(JsonSerializer serializer) {
            myFindAll = serializer.getBool("findAll", false);
            myGoto = serializer.getString( "goto", "" );
            myTimeout = serializer.getString( "timeout", "" );
            if(string.IsNullOrEmpty(myTimeout) || myTimeout == "-1") {
                myTimeoutFloat = float.MaxValue;
            } else {
                // Milliseconds are converted to seconds. For example, "500" becomes 0.5, so with
                // 0.2 s frames the timeout is reached on the third miss.
                myTimeoutFloat = myTimeout.ParseToFloat() / 1000f;
            }
            base.unSerialize( serializer );
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            VarExpression string1 = script.getVar( myVar1 );

            if ( myFindAll ) {
                List<GameEntity> list = NameComponent.FindEntitiesByName( Str.create( string1.getValue() ) );
                // An empty list counts as not found, so in findAll mode the expression waits for
                // at least one match.
                if ( list.Count > 0 ) {
                    script.getVar( myResultVarName ).setObjectValue( list );
                    clear();
                    return true;
                }
            } else {
                EntityHandle object1 = NameComponent.FindFirstEntity( Str.create( string1.getValue() ) );
                if ( object1 != null ) {
                    script.getVar( myResultVarName ).setObjectValue( object1 );
                    clear();
                    return true;
                }
            }

            // Each call that finds nothing adds its frame time here before the timeout check.
            myCurrentTimeout += deltaTime;

            if ( myCurrentTimeout >= myTimeoutFloat ) {
                // myGoto names a variable. Its current value is the label passed to gotoLabel.
                if ( !string.IsNullOrEmpty( myGoto ) ) {
                    VarExpression val = script.getVar( myGoto );
                    clear();
                    return script.gotoLabel( val.getValue() );
                }

                clear();
                return true;
            }

            // false keeps the expression running on later calls.
            return false;
        }

        public override void clear () {
            base.clear();
            myCurrentTimeout = 0f;
        }
        #endregion
    }
}
