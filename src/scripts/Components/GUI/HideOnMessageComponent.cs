/*
 * Holds a single IsFlagged bool, which A() clears to false.
 */
using EditorEvents;
using Game;

namespace Behaviours
{
	public class FlagComponent : ComponentKey
	{
		public static readonly int FlagTypeId = TypeRegistry.A(typeof(FlagComponent)).A();

		public bool IsFlagged;

		public override void A()
		{
			IsFlagged = false;
		}
	}
}
