/*
 * Holds a MeshAnimator reference through a setter and getter; its apply method does nothing.
 */
using System;
using ni.animation.mesh;

namespace Game
{
	[Serializable]
	public class MeshAnimatorHolder
	{
		private MeshAnimator animator;

		public void SetAnimator(MeshAnimator value)
		{
			animator = value;
		}

		public MeshAnimator GetAnimator()
		{
			return animator;
		}

		public void apply()
		{
		}
	}
}
