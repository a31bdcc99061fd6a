using System;
using ni.utils.str;

namespace ni.utils.calc
{
    /// <summary>A named value of a VariablesList (a level start value, a window property...).</summary>
    public class Variable
    {
        /// <summary>
        /// Both fields are fixed at construction; a changed value needs a new Variable.
        /// </summary>
        private readonly Str myName;
        private readonly IComparable myValue;

        public Variable(Str name, IComparable value)
        {
            myName = name;
            myValue = value;
        }

        public Str getName()
        {
            return myName;
        }

        public IComparable getValue()
        {
            return myValue;
        }
    }
}
