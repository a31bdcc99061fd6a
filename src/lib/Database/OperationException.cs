/*
 * Exception type that only passes a message to its base class.
 */
using System;

namespace Database
{
    public class OperationException : Exception
    {
        public OperationException(String message) : base(message)
        {
        }
    }
}
