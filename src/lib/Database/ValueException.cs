/*
 * Exception type that only passes a message to its base class.
 */
using System;

namespace Database
{
    public class ValueException : Exception
    {
        public ValueException(String message) : base(message)
        {
        }
    }
}
