using System;
using System.Collections;
using System.Collections.Generic;
using ni.serialization;
using ni.utils.str;

namespace ni.utils.calc
{
    /// <summary>
    /// Named values, one per name, in the order they were first added. In JSON it is a flat object whose keys are
    /// the names and whose values are numbers: {"window.size.x": 800, "3stars.level.time": 60}
    /// (whole numbers are read as long, others as float).
    /// </summary>
    public class VariablesList : ISerializable
    {
        public delegate void VariableDelegate(Variable variable);

        private readonly List<Variable> myVariables = new List<Variable>();

        /// <summary>Adds the variable; one with the same name is replaced in its place.</summary>
        public void addVariable(Variable variable)
        {
            int index = indexOf(variable.getName());
            if (index >= 0)
            {
                myVariables[index] = variable;
            }
            else
            {
                myVariables.Add(variable);
            }
        }

        /// <summary>The value of the named variable, or null if there is none.</summary>
        public IComparable getVariableValue(Str name)
        {
            int index = indexOf(name);
            return index >= 0 ? myVariables[index].getValue() : null;
        }

        /// <summary>The live list of variables.</summary>
        public List<Variable> getVariablesList()
        {
            return myVariables;
        }

        public void forEach(VariableDelegate action)
        {
            for (int i = 0; i < myVariables.Count; i++)
            {
                action(myVariables[i]);
            }
        }

        public void serialize(JsonSerializer serializer)
        {
            for (int i = 0; i < myVariables.Count; i++)
            {
                Variable variable = myVariables[i];
                if (variable.getValue() != null)
                {
                    serializer.add(variable.getName().String, variable.getValue());
                }
            }
        }

        public void unSerialize(JsonSerializer serializer)
        {
            IEnumerator keys = serializer.getKeys();
            while (keys.MoveNext())
            {
                string key = (string)keys.Current;
                addVariable(new Variable(Str.create(key), (IComparable)serializer.getValue(key)));
            }
        }

        private int indexOf(Str name)
        {
            for (int i = 0; i < myVariables.Count; i++)
            {
                if (myVariables[i].getName() == name)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
