/*
 * Container sized to a mesh animator's current frame: its width and height are the frame bounds
 * times the animator's local scale, and layout recentres the animator in that box.
 */
using ni.animation.mesh;
using ni.utils.math;
using ni.serialization;
using UnityEngine;

namespace ni.ui
{
	public class NIMAContainer : NIContainer
	{

		private MeshAnimator myMeshAnimator;

		public void initSize(MeshAnimator meshAnimator)
		{
			myMeshAnimator = meshAnimator;
			Vector3 scale = myMeshAnimator.transform.localScale;
			Bounds aabb = myMeshAnimator.calculateFrameAABB();
			setWindowWidth((aabb.max.x - aabb.min.x) * scale.x);
			setWindowHeight((aabb.max.y - aabb.min.y) * scale.y);
			addChild(myMeshAnimator);
		}

		public MeshAnimator MeshAnimator {
			get { return myMeshAnimator; }
			set { myMeshAnimator = value; }
		}

		public void applyAlignment()
		{
			if (myMeshAnimator != null) {
				Vector3 scale = myMeshAnimator.transform.localScale;
				Bounds aabb = myMeshAnimator.calculateFrameAABB();
				setWindowWidth((aabb.max.x - aabb.min.x) * scale.x);
				setWindowHeight((aabb.max.y - aabb.min.y) * scale.y);
				// The centre is rounded to two decimals; e.g. a 3 × 1.5 frame at scale 1 puts the
				// animator at (1.5, 0.75, -0.001).
				myMeshAnimator.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(getWindowWidth()/2, 2), NIMathUtils.roundXdigits(getWindowHeight()/2,2), -0.001f);
			} else {
				// With no animator the container collapses to zero size and empty bounds.
				setMaxAABB(new Bounds());
				setWindowWidth(0);
				setWindowHeight(0);
			}
		}

		public override void layout()
		{
			setCalcVars(Parent);
			applyAlignment();
		}
	}
}
