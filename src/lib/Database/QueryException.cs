/*
 * Exception type that only passes a message to its base class.
 */
using System;

namespace Database
{
	public class QueryException : Exception
	{
		public QueryException(String message) : base(message)
		{
		}
	}
}
