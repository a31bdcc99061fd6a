/*
 * Holds a FloatDelegate curve; both its initial value and the value A() resets it to return 0.
 */
using Callbacks;
using EditorEvents;
using Game;

namespace Gameplay
{
	public class CurveSampler : ComponentKey
	{
		public static readonly int CurveSamplerTypeId = TypeRegistry.A(typeof(CurveSampler)).A();

		public FloatDelegate Curve = () => 0f;

		public override void A()
		{
			Curve = () => 0f;
		}
	}
}
