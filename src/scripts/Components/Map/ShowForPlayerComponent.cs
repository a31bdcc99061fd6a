/*
 * Holds a BaseObject reference and an IsAttached flag; A() sets them back to null and false.
 */
using EditorEvents;
using Game;
using ni.game.based;

namespace Behaviours
{
	public class ObjectReferenceComponent : ComponentKey
	{
		public static readonly int ObjectReferenceTypeId = TypeRegistry.A(typeof(ObjectReferenceComponent)).A();

		public BaseObject Reference;

		public bool IsAttached;

		public override void A()
		{
			Reference = null;
			IsAttached = false;
		}
	}
}
