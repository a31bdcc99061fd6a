/*
 * Exception with no message; it carries no data beyond its type.
 */
using System;

namespace Database
{
    public class EmptyDatabaseException : Exception
    {
        public EmptyDatabaseException()
        {
        }
    }
}
