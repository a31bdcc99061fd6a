/*
 * Copies a calculation variable's value into the result variable as a float. The id comes from the
 * value of the script variable named by calcvar. MainLogic is searched first and GameplayLogic
 * second. The expression completes in one call.
 */
using Application;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.manuscript.expressions.functions {
    public class GetCalcVar : BinaryFunctionExpression {

        /// <summary>
        /// Name of a script variable whose value is the calc variable id. It is not the id itself.
        /// </summary>
        private string myCalcVar;

        #region Constructor
        public GetCalcVar() : base( "getCalcVar" ) { }
        #endregion

        #region Class methods
        public override IManuscriptExpression create() {
            return new GetCalcVar();
        }

        public override IManuscriptExpression clone() {
            GetCalcVar clone = ( GetCalcVar ) base.clone();
            clone.myCalcVar = myCalcVar;
            return clone;
        }

        public override void serialize(serialization.JsonSerializer serializer) {
            base.serialize( serializer );

            // calcvar is always written, even when empty.
            serializer.add( "calcvar", myCalcVar );
        }

        public override void unSerialize(serialization.JsonSerializer serializer) {
            myCalcVar = serializer.getString( "calcvar", "" );
            base.unSerialize( serializer );
        }

        public override bool execute ( Manuscript script, float deltaTime ) {
            // The id is read indirectly, through the script variable named by myCalcVar.
            Str id = Str.create( script.getVar( myCalcVar ).getValue() );
            CalcVarBase value = Game2.MainLogic.getVariable( id );
            // GameplayLogic is consulted only when MainLogic has no variable with this id, so
            // MainLogic wins when both have one.
            if ( value == null ) {
                value = Game2.GameplayLogic.getVariable( id );
            }

            // The stored value goes through TypeConvert.asFloat, so the result variable always
            // receives a float.
            script.getVar( myResultVarName ).setValue( TypeConvert.asFloat( value.getValue() ) );

            return true;
        }
        #endregion
    }
}
