namespace ni.utils.calc
{
    /// <summary>A change of variables, done when committed.</summary>
    public abstract class CalcVarOperation
    {
        /// <summary>
        /// A Set reads its expression only here, so commits run in sequence see the results of
        /// earlier ones.
        /// </summary>
        public abstract void commit();

        /// <summary>Sets the target variable to the value of the expression (computed at commit time).</summary>
        public class Set : CalcVarOperation
        {
            private readonly CalcVarBase myTarget;
            private readonly ICalcVarExpression myExpression;

            public Set(CalcVarBase target, ICalcVarExpression expression)
            {
                myTarget = target;
                myExpression = expression;
            }

            public override void commit()
            {
                myTarget.setValue(myExpression.calculate());
            }
        }
    }
}
