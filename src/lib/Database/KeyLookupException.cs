/*
 * Exception type that only passes a message to its base class.
 */
using System;

namespace Database
{
    public class KeyLookupException : Exception
    {
        public KeyLookupException(String message) : base(message)
        {
        }
    }
}
