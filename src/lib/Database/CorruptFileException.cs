/*
 * Exception that DataStore.Load raises for a bad marker or a truncated structure file.
 */
using System;

namespace Database
{
	public class CorruptFileException : Exception
	{
		public CorruptFileException(String message) : base(message)
		{
		}
	}
}
