/*
 * Carries no fields besides a static, non-readonly type id; its A() does nothing.
 */
using EditorEvents;
using Game;

namespace Behaviours
{
	public class MarkerComponent : ComponentKey
	{
		public static int MarkerTypeId = TypeRegistry.A(typeof(MarkerComponent)).A();

		public override void A()
		{
		}
	}
}
