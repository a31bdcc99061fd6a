/*
 * Exception type that only passes a message to its base class.
 */
using System;

namespace Database
{
    public class LoadException : Exception
    {
        public LoadException(String message) : base(message)
        {
        }
    }
}
