/*
 * Contract for writing a raw value to a binary stream and reading it back as a Value.
 */
using System;
using System.IO;
using Resources;

namespace Database
{
	abstract class ValueSerializer
	{
		public abstract Value Read(BinaryReader reader);
		public abstract void Write(BinaryWriter writer, Object value);
	}
}
