/*
 * ArgumentException subtype carrying a message and the offending parameter name.
 */
using System;

namespace Database
{
    public class InvalidNameException : ArgumentException
    {
        public InvalidNameException(String message, String paramName) : base(message, paramName)
        {
        }
    }
}
