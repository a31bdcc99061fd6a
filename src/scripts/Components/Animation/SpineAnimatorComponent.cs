/*
 * Links an entity to a SpineAnimator and serializes it as the animator's name plus the type tag
 * "spineAnimator", written before the base fields. Animator must be set before serialize, which
 * dereferences it; A() clears the reference.
 */
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;
using EditorEvents;
using Game;

namespace Gameplay
{
	public class SpineAnimatorComponent : ComponentKey
	{
		public static readonly Str SpineTypeName = Str.create("spineAnimator");

		public static readonly int SpineAnimatorComponentTypeId = TypeRegistry.A(typeof(SpineAnimatorComponent)).A();

		public SpineAnimator Animator;

		public override void A()
		{
			Animator = null;
		}

		public override void serialize(JsonSerializer json)
		{
			json.add("name", Animator.getName());
			json.add("type", SpineTypeName);
			base.serialize(json);
		}
	}
}
