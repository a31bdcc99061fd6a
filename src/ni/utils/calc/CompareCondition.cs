/*
 * A condition that compares one game variable with a fixed number and can report changes of that
 * variable. unSerialize must run first: it looks up the variable and reads the number, and until
 * it succeeds check() returns false and startListen watches nothing. unSerialize also drops any
 * active listener without adding it back, so a caller that wants notifications calls startListen
 * after it. The callback passes the condition itself, not the new truth value, so the result comes
 * from calling check() again.
 */
using System;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;

namespace ni.utils.calc
{
    /// <summary>
    /// Compares a variable with a number: {"op": "&gt;=", "var": "gold", "value": 100}.
    /// Ops: "==", "!=", "&gt;", "&gt;=", "&lt;", "&lt;=". The variable is looked up in the LogicManager when read
    /// (LogicManager.VariableNotFoundException if it is not there).
    /// </summary>
    public class CompareCondition : ICalcCondition
    {
        private readonly LogicManager myLogicManager;
        private readonly string myOp;
        private CalcVarBase myCalcVar;
        private float myValue;
        private ulong myListenerId;
        private bool myIsListening;

        public CompareCondition(LogicManager logicManager, string op)
        {
            if (!isCompareOp(op))
            {
                throw new ArgumentException("Not a compare op: \"" + op + "\"");
            }

            myLogicManager = logicManager;
            myOp = op;
        }

        public static bool isCompareOp(string op)
        {
            return op == "==" || op == "!=" || op == ">" || op == ">=" || op == "<" || op == "<=";
        }

        public void startListen(Action<ICalcCondition> onChange)
        {
            // Called first so that repeated startListen calls replace the listener instead of
            // adding another one.
            stopListen();
            if (myCalcVar == null)
            {
                // not read (its variable was not found): nothing to watch
                return;
            }

            myListenerId = myCalcVar.addValueListener((calcVar, oldValue, newValue) => onChange(this));
            myIsListening = true;
        }

        public void stopListen()
        {
            if (myIsListening)
            {
                myCalcVar.removeValueListener(myListenerId);
                myIsListening = false;
            }
        }

        public bool check()
        {
            if (myCalcVar == null)
            {
                return false;
            }

            float value = myCalcVar.getValue();
            switch (myOp)
            {
                case "==":
                    return value == myValue;
                case "!=":
                    return value != myValue;
                case ">":
                    return value > myValue;
                case ">=":
                    return value >= myValue;
                case "<":
                    return value < myValue;
                // The constructor accepts only the six compare ops, so this branch is reached only
                // for "<=". Example: op ">=" with value 100 is false for 99 and true for 100.
                default:
                    return value <= myValue;
            }
        }

        public string getOp()
        {
            return myOp;
        }

        public IComparable getValue()
        {
            return myValue;
        }

        public CalcVarBase getCalcVar()
        {
            return myCalcVar;
        }

        public void serialize(JsonSerializer serializer)
        {
            serializer.add("op", myOp);
            serializer.add("var", myCalcVar.getName());
            serializer.add("value", myValue);
        }

        public void unSerialize(JsonSerializer serializer)
        {
            stopListen();

            Str varName = serializer.getStr("var", Str.Empty);
            CalcVarBase calcVar = myLogicManager.tryGetVariable(varName);
            if (calcVar == null)
            {
                // On failure the earlier variable and value stay in place, but listening has
                // already been stopped.
                throw new LogicManager.VariableNotFoundException(varName);
            }

            myCalcVar = calcVar;
            // A missing "value" gives 0.
            myValue = serializer.getFloat("value", 0f);
        }
    }
}
