/*
 * Message-only exception that Table raises when it fails to save or load.
 */
using System;

namespace Database
{
	public class StructureException : Exception
	{
		public StructureException(String message) : base(message)
		{
		}
	}
}
