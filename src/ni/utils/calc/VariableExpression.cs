namespace ni.utils.calc
{
    /// <summary>An expression that is the current value of a variable.</summary>
    public class VariableExpression : ICalcVarExpression
    {
        private readonly CalcVarBase myVariable;

        public VariableExpression(CalcVarBase variable)
        {
            myVariable = variable;
        }

        /// <summary>
        /// Reads the variable on every call instead of keeping a copy.
        /// </summary>
        public float calculate()
        {
            return myVariable.getValue();
        }
    }
}
