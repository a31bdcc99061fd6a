using Game;
using ni.game.logic;

namespace ni.utils.calc
{
    /// <summary>Makes the condition named by a trigger's "op".</summary>
    public static class CalcConditionFabric
    {
        public const string OP_AND = "and";

        /// <summary>"and" → AndCondition, "==" "!=" "&gt;" "&gt;=" "&lt;" "&lt;=" → CompareCondition.</summary>
        public static ICalcCondition create(LogicManager logicManager, string op)
        {
            if (op == OP_AND)
            {
                return new AndCondition(logicManager);
            }

            if (CompareCondition.isCompareOp(op))
            {
                return new CompareCondition(logicManager, op);
            }

            throw new ValidationException("Unknown condition op: \"" + op + "\"");
        }
    }
}
