/*
 * Links an entity to a SplineAnimator and serializes it as the animator's name and the
 * "splineAnimator" type tag, both written before the base component's fields. Animator must be
 * non-null when serialize runs; A() sets it back to null.
 */
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;
using EditorEvents;
using Game;

namespace Gameplay
{
	public class SplineAnimatorComponent : ComponentKey
	{
		public static readonly Str SplineTypeName = Str.create("splineAnimator");

		public static readonly int SplineAnimatorComponentTypeId = TypeRegistry.A(typeof(SplineAnimatorComponent)).A();

		public SplineAnimator Animator;

		public override void A()
		{
			Animator = null;
		}

		public override void serialize(JsonSerializer json)
	    {
	        json.add("name", Animator.getName());
	        json.add("type", SplineTypeName);
	        base.serialize(json);
	    }
	}
}
