/*
 * ArgumentException subtype carrying a message and the offending parameter name.
 */
using System;

namespace Database
{
	public class InvalidTypeException : ArgumentException
	{
		public InvalidTypeException(String message, String paramName) : base(message, paramName)
		{
		}
	}
}
