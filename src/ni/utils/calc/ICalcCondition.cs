using System;
using ni.serialization;

namespace ni.utils.calc
{
    /// <summary>
    /// A condition over variables (level triggers, achievements, tasks). Written to / read from the trigger's JSON
    /// object: "op" names the kind (see CalcConditionFabric) and the other keys depend on it.
    /// </summary>
    public interface ICalcCondition : ISerializable
    {
        /// <summary>
        /// Starts watching the variables: onChange is called after every change of a watched variable, with the
        /// (innermost) condition whose variable changed; the caller then tests check().
        /// </summary>
        void startListen(Action<ICalcCondition> onChange);

        void stopListen();

        /// <summary>Whether the condition holds for the current values.</summary>
        bool check();

        /// <summary>The op as written in JSON (">=", "and"...).</summary>
        string getOp();

        /// <summary>The value the variable is compared with (null for and/or).</summary>
        IComparable getValue();

        /// <summary>The compared variable (null for and/or).</summary>
        CalcVarBase getCalcVar();
    }
}
