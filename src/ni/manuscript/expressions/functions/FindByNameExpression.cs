/*
 * Waits until a scene object with the name in the first variable exists, and stores its BaseObject
 * component in the result variable. BaseObject._findChildByNameDeep does the search. A hit without
 * a BaseObject counts as a miss. Misses add deltaTime to a timer. At the timeout the expression
 * jumps to the label held in the goto variable, or just completes. clear zeroes the timer whenever
 * it finishes.
 */
using ni.game.based;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;

namespace ni.manuscript.expressions.functions {
    public class FindByNameExpression : BinaryFunctionExpression {
        private string myGoto;
        private string myTimeout;

        /// <summary>
        /// Timeout in seconds. It becomes float.MaxValue when the JSON string is empty or "-1".
        /// </summary>
        private float myTimeoutFloat;

        /// <summary>
        /// Seconds waited so far. clone does not copy it.
        /// </summary>
        private float myCurrentTimeout;

        #region Constructor
        public FindByNameExpression() : base( "findByName" ) { }
        #endregion

        #region Class methods
        public override IManuscriptExpression create() {
            return new FindByNameExpression();
        }

        public override IManuscriptExpression clone() {
            FindByNameExpression clone = ( FindByNameExpression ) base.clone();
            clone.myGoto = myGoto;
            clone.myTimeout = myTimeout;
            clone.myTimeoutFloat = myTimeoutFloat;
            return clone;
        }

        public override void serialize(JsonSerializer serializer) {
            base.serialize( serializer );
            if(!string.IsNullOrEmpty(myGoto)) {
                serializer.add( "goto", myGoto );
            }
            
            if(!string.IsNullOrEmpty(myTimeout)) {
                serializer.add( "timeout", myTimeout );
            }
        }

        public override void unSerialize(JsonSerializer serializer) {
            myGoto = serializer.getString( "goto", "" );
            myTimeout = serializer.getString( "timeout", "" );
            if(string.IsNullOrEmpty(myTimeout) || myTimeout == "-1") {
                myTimeoutFloat = float.MaxValue;
            } else {
                // The timeout string is in milliseconds. For example, "3000" becomes 3 seconds.
                myTimeoutFloat = myTimeout.ParseToFloat() / 1000f;
            }
            base.unSerialize( serializer );
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            VarExpression string1 = script.getVar(myVar1);
            // The lookup is repeated on every call, so an object that appears later is still
            // found.
            var transform = BaseObject._findChildByNameDeep( string1.getValue() );
            
            if ( transform != null ) {
                // A found transform with no BaseObject falls through to the timeout logic just
                // like a miss.
                BaseObject obj = transform.GetComponent<BaseObject>();
                if ( obj != null ) {
                    script.getVar( myResultVarName ).setObjectValue( obj );
                    clear();
                    return true;
                }
            }

            // Only misses reach this line.
            myCurrentTimeout += deltaTime;

            if ( myCurrentTimeout >= myTimeoutFloat ) {
                // Without a goto variable, the timeout completes the expression and leaves the
                // result variable unchanged.
                if ( !string.IsNullOrEmpty( myGoto ) ) {
                    VarExpression val = script.getVar( myGoto );
                    clear();
                    return script.gotoLabel( val.getValue() );
                }

                clear();
                return true;
            }

            // false keeps the expression waiting.
            return false;
        }
        
        public override void clear () {
            base.clear();
            myCurrentTimeout = 0f;
        }
        #endregion
    }
}
