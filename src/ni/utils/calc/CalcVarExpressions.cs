/*
 * Arithmetic expression nodes built over other expressions, each of which writes its outcome into
 * an optional result variable when it is calculated. ResultExpression.calculate() runs the
 * subclass's compute(), stores the float through the result variable's setValue, so that
 * variable's listeners fire before calculate() returns, and then returns the unrounded float.
 * Binary nodes calculate left before right. Because operands are expressions too, a nested node
 * also stores its own intermediate result in its own result variable.
 */
namespace ni.utils.calc
{
    /// <summary>
    /// An expression that, when calculated, also stores its result in a result variable
    /// (int result variables keep it rounded; the float result is returned as it is).
    /// </summary>
    public abstract class ResultExpression : ICalcVarExpression
    {
        private readonly CalcVarBase myResult;

        protected ResultExpression(CalcVarBase result)
        {
            myResult = result;
        }

        public float calculate()
        {
            // Example: an AddExpression with a CalcVarInt result, left 2 and right 0.6 stores 3 in
            // the variable but returns 2.6 to its caller.
            float value = compute();
            // A null result makes the node a plain calculation with no side effect.
            if (myResult != null)
            {
                myResult.setValue(value);
            }

            return value;
        }

        protected abstract float compute();
    }

    /// <summary>result = left + right.</summary>
    public class AddExpression : ResultExpression
    {
        private readonly ICalcVarExpression myLeft;
        private readonly ICalcVarExpression myRight;

        public AddExpression(CalcVarBase result, ICalcVarExpression left, ICalcVarExpression right) : base(result)
        {
            myLeft = left;
            myRight = right;
        }

        protected override float compute()
        {
            // Left is evaluated first, which matters when evaluating one operand stores into a
            // variable that the other operand reads.
            return myLeft.calculate() + myRight.calculate();
        }
    }

    /// <summary>result = left - right.</summary>
    public class MinusExpression : ResultExpression
    {
        private readonly ICalcVarExpression myLeft;
        private readonly ICalcVarExpression myRight;

        public MinusExpression(CalcVarBase result, ICalcVarExpression left, ICalcVarExpression right) : base(result)
        {
            myLeft = left;
            myRight = right;
        }

        protected override float compute()
        {
            return myLeft.calculate() - myRight.calculate();
        }
    }

    /// <summary>result = left * right.</summary>
    public class MulExpression : ResultExpression
    {
        private readonly ICalcVarExpression myLeft;
        private readonly ICalcVarExpression myRight;

        public MulExpression(CalcVarBase result, ICalcVarExpression left, ICalcVarExpression right) : base(result)
        {
            myLeft = left;
            myRight = right;
        }

        protected override float compute()
        {
            return myLeft.calculate() * myRight.calculate();
        }
    }

    /// <summary>result = right.</summary>
    public class AssignmentExpression : ResultExpression
    {
        private readonly ICalcVarExpression myRight;

        public AssignmentExpression(CalcVarBase result, ICalcVarExpression right) : base(result)
        {
            myRight = right;
        }

        protected override float compute()
        {
            return myRight.calculate();
        }
    }
}
