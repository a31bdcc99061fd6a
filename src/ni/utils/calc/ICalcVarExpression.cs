namespace ni.utils.calc
{
    /// <summary>An arithmetic expression over variables.</summary>
    public interface ICalcVarExpression
    {
        /// <summary>Computes the expression from the current values of its variables.</summary>
        float calculate();
    }
}
