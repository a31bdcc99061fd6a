/*
 * ArgumentException that CreateTable raises when the table name already exists.
 */
using System;

namespace Database
{
    public class DuplicateTableException : ArgumentException
    {
        public DuplicateTableException(String message, String paramName) : base(message, paramName)
        {
        }
    }
}
