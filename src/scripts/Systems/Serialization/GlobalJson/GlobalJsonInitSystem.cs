/*
 * A serializable class with only an empty public parameterless constructor.
 */
using System;

namespace Database
{
	[Serializable]
	public class SentinelRecord
	{
		public SentinelRecord()
		{
		}
	}
}
