/*
 * An empty serializable class with no members or data.
 */
using System;

namespace Database
{
	[Serializable]
	public class NullRecord
	{
	}
}
