/*
 * Groups sub-conditions under one op and passes listening and serialization down to each of them,
 * leaving only check() to subclasses such as AndCondition. unSerialize rebuilds the list from the
 * "conditions" array: it creates each child through CalcConditionFabric from the child's own "op",
 * then lets the child read the rest of its object, so nested composites recurse. Because
 * unSerialize releases the old listeners and replaces the children, startListen must be called
 * again afterwards for changes to be reported.
 */
using System;
using System.Collections.Generic;
using ni.game.logic;
using ni.serialization;

namespace ni.utils.calc
{
    /// <summary>
    /// A condition made of sub-conditions: {"op": "and", "conditions": [{"op": "&gt;=", ...}, ...]}.
    /// Listening listens to every sub-condition (onChange gets the sub-condition that changed).
    /// </summary>
    public abstract class CompositeCondition : ICalcCondition
    {
        private readonly LogicManager myLogicManager;
        private readonly string myOp;
        /// <summary>
        /// Children in JSON order; serialize and AndCondition.check walk them in this order.
        /// </summary>
        private readonly List<ICalcCondition> myConditions = new List<ICalcCondition>();

        protected CompositeCondition(LogicManager logicManager, string op)
        {
            myLogicManager = logicManager;
            myOp = op;
        }

        /// <summary>
        /// Returns the live list. Adding to it changes what check() sees and what serialize writes,
        /// but a child added after startListen is not listened to until startListen is called
        /// again.
        /// </summary>
        public List<ICalcCondition> getConditions()
        {
            return myConditions;
        }

        public void startListen(Action<ICalcCondition> onChange)
        {
            for (int i = 0; i < myConditions.Count; i++)
            {
                // The same callback goes to each child; a nested composite passes it on, so
                // onChange ends up registered on every leaf condition.
                myConditions[i].startListen(onChange);
            }
        }

        public void stopListen()
        {
            for (int i = 0; i < myConditions.Count; i++)
            {
                myConditions[i].stopListen();
            }
        }

        public abstract bool check();

        public string getOp()
        {
            return myOp;
        }

        /// <summary>
        /// A composite compares nothing itself, so this and getCalcVar return null.
        /// </summary>
        public IComparable getValue()
        {
            return null;
        }

        public CalcVarBase getCalcVar()
        {
            return null;
        }

        public void serialize(JsonSerializer serializer)
        {
            serializer.add("op", myOp);
            JsonSerializer.Array conditions = serializer.addArray("conditions");
            for (int i = 0; i < myConditions.Count; i++)
            {
                myConditions[i].serialize(conditions.addItem());
            }
        }

        public void unSerialize(JsonSerializer serializer)
        {
            // The children are about to be discarded, so their listeners are released before the
            // list is cleared.
            stopListen();
            myConditions.Clear();

            JsonSerializer.Array conditions = serializer.getArray("conditions");
            // A missing array leaves the composite empty; for AndCondition that makes check()
            // return true.
            if (conditions == null)
            {
                return;
            }

            for (int i = 0; i < conditions.size(); i++)
            {
                JsonSerializer item = conditions.getItem(i);
                // The child kind comes from the child's own "op", which defaults to an empty
                // string when the key is absent.
                ICalcCondition condition = CalcConditionFabric.create(myLogicManager, item.getString("op", ""));
                condition.unSerialize(item);
                myConditions.Add(condition);
            }
        }
    }

    /// <summary>True when all sub-conditions are true (also when there are none).</summary>
    public class AndCondition : CompositeCondition
    {
        public AndCondition(LogicManager logicManager) : base(logicManager, CalcConditionFabric.OP_AND)
        {
        }

        /// <summary>
        /// Stops at the first false child, so later children are not evaluated: with children
        /// [true, false, X], it returns false without calling X.check().
        /// </summary>
        public override bool check()
        {
            List<ICalcCondition> conditions = getConditions();
            for (int i = 0; i < conditions.Count; i++)
            {
                if (!conditions[i].check())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
