using System.Collections.Generic;
using ni.utils.str;

namespace ni.utils.calc
{
    /// <summary>
    /// Keeps a target variable computed from source variables: whenever one of the sources changes, the target is
    /// set to delegateCalcFunction(). calculate() does the same on demand. A source taken out of the list returned by
    /// getSourceValues() no longer drives the rule. removeRule() stops the rule for good.
    /// </summary>
    public class CalcRule
    {
        public delegate float CalcFunctionDelegate();

        /// <summary>Computes the target value; while it is null the rule does nothing.</summary>
        public CalcFunctionDelegate delegateCalcFunction;

        private readonly CalcVarBase myTarget;
        private readonly List<CalcVarBase> mySources = new List<CalcVarBase>();
        private readonly Dictionary<CalcVarBase, ulong> mySourceListenerIds = new Dictionary<CalcVarBase, ulong>();
        private bool myIsCalculating;
        private bool myIsRemoved;

        /// <summary>name: the rule's name as given by the caller (only a label; not kept).</summary>
        public CalcRule(Str name, CalcVarBase target)
        {
            myTarget = target;
        }

        /// <summary>Adds a source: from now on a change of its value recomputes the target.</summary>
        public void addSourceValue(CalcVarBase source)
        {
            if (source == null || myIsRemoved)
            {
                return;
            }

            if (!mySources.Contains(source))
            {
                mySources.Add(source);
            }

            if (!mySourceListenerIds.ContainsKey(source))
            {
                mySourceListenerIds.Add(source, source.addValueListener(onSourceChanged));
            }
        }

        /// <summary>The live list of sources (callers may remove sources from it).</summary>
        public List<CalcVarBase> getSourceValues()
        {
            return mySources;
        }

        /// <summary>Sets the target to delegateCalcFunction() now.</summary>
        public void calculate()
        {
            if (myIsRemoved || myIsCalculating || delegateCalcFunction == null || myTarget == null)
            {
                return;
            }

            myIsCalculating = true;
            try
            {
                myTarget.setValue(delegateCalcFunction());
            }
            finally
            {
                myIsCalculating = false;
            }
        }

        /// <summary>Stops listening to all sources; the target is no longer recomputed.</summary>
        public void removeRule()
        {
            foreach (KeyValuePair<CalcVarBase, ulong> pair in mySourceListenerIds)
            {
                pair.Key.removeValueListener(pair.Value);
            }

            mySourceListenerIds.Clear();
            mySources.Clear();
            myIsRemoved = true;
        }

        private void onSourceChanged(CalcVarBase source, float oldValue, float newValue)
        {
            if (!mySources.Contains(source))
            {
                // Taken out of getSourceValues() by a caller: stop listening to it.
                ulong id;
                if (mySourceListenerIds.TryGetValue(source, out id))
                {
                    source.removeValueListener(id);
                    mySourceListenerIds.Remove(source);
                }

                return;
            }

            calculate();
        }
    }
}
