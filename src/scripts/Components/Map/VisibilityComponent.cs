/*
 * Stores a Vector3 Offset that A() resets to zero; its type id is a static, non-readonly field.
 */
using EditorEvents;
using Game;
using UnityEngine;

namespace Behaviours
{
	public class OffsetComponent : ComponentKey
	{
		public static int OffsetTypeId = TypeRegistry.A(typeof(OffsetComponent)).A();

		public Vector3 Offset;

		public override void A()
		{
			Offset = Vector3.zero;
		}
	}
}
