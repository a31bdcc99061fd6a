/*
 * Exception type that only passes a message to its base class.
 */
using System;

namespace Database
{
	public class IndexException : Exception
	{
		public IndexException(String message) : base(message)
		{
		}
	}
}
