namespace ni.utils.calc
{
    /// <summary>
    /// Makes the expression of one "name&lt;op&gt;value" operation (see SerializerHelper): left is the variable
    /// that is changed, right the operand, result the variable that receives the outcome.
    /// </summary>
    public static class CalcVarExpressionCreator
    {
        public delegate ICalcVarExpression OPDelegate(CalcVarBase result, VariableExpression left, VariableExpression right);

        /// <summary>left + right.</summary>
        public static ICalcVarExpression createAddOperation(CalcVarBase result, VariableExpression left, VariableExpression right)
        {
            return new AddExpression(result, left, right);
        }

        /// <summary>left - right.</summary>
        public static ICalcVarExpression createMinusOperation(CalcVarBase result, VariableExpression left, VariableExpression right)
        {
            return new MinusExpression(result, left, right);
        }

        /// <summary>left * right.</summary>
        public static ICalcVarExpression createMulOperation(CalcVarBase result, VariableExpression left, VariableExpression right)
        {
            return new MulExpression(result, left, right);
        }

        /// <summary>right (left is ignored).</summary>
        public static ICalcVarExpression createAssignmentOperation(CalcVarBase result, VariableExpression left, VariableExpression right)
        {
            return new AssignmentExpression(result, right);
        }
    }
}
