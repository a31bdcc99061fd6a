/*
 * ArgumentException that GetTable raises, with the unknown table name as paramName.
 */
using System;

namespace Database
{
	public class MissingTableException : ArgumentException
	{
		public MissingTableException(String message, String paramName) : base(message, paramName)
		{
		}
	}
}
