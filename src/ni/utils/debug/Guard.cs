using System;

namespace ni.utils.debug
{
    /// <summary>Checks that stop with an exception when a value that must be there is null.</summary>
    public static class Guard
    {
        /// <summary>Throws ArgumentNullException when the argument is null; description names it or says what is wrong.</summary>
        public static void NullArgument(object value, string description)
        {
            if (value == null)
            {
                throw new ArgumentNullException(description);
            }
        }

        /// <summary>Throws NullReferenceException with the message when a local value is null.</summary>
        public static void NullLocalVariable(object value, string message)
        {
            if (value == null)
            {
                throw new NullReferenceException(message);
            }
        }
    }
}
