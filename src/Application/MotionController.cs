using System.Collections.Generic;
using Callbacks;
using ni.animation.mesh;
using ni.game.based;
using UnityEngine;

namespace Application
{
	/// <summary>
	/// Entrance animations of UI objects, on real (unpaused) time through TweenManager. Each one takes the
	/// object's final local position, starts the object a little below it and eases it up into place; then the
	/// callback runs. A new animation of an object first ends the running one (which completes); an object destroyed meanwhile is left alone.
	/// - moveTo / Move: tooltips and tutorial boxes slide up 0.3 units in 0.3 s.
	/// - checkOutAnimation: a picture being presented rises 0.3 units while it grows from 60 % to full size, in 0.5 s.
	/// </summary>
	public static class MotionController
	{
		private const float MoveOffset = 0.3f;
		private const float MoveDuration = 0.3f;
		private const float CheckOutDuration = 0.5f;
		private const float CheckOutStartScale = 0.6f;

		private static readonly Dictionary<BaseObject, ITween> myRunning = new Dictionary<BaseObject, ITween>();

		public static void Move(MeshAnimator target, Vector3 localPosition, Callback completed)
		{
			moveTo(target, localPosition, completed);
		}

		public static void moveTo(BaseObject target, Vector3 localPosition, Callback completed)
		{
			run(target, localPosition, MoveDuration, 1f, completed);
		}

		public static void checkOutAnimation(BaseObject target, Vector3 localPosition, Callback completed)
		{
			run(target, localPosition, CheckOutDuration, CheckOutStartScale, completed);
		}

		private static void run(BaseObject target, Vector3 localPosition, float duration, float startScale, Callback completed)
		{
			if (target == null)
			{
				if (completed != null)
				{
					completed();
				}
				return;
			}

			// a running animation of the object jumps to its end first (its callback runs)
			ITween previous;
			if (myRunning.TryGetValue(target, out previous))
			{
				myRunning.Remove(target);
				TweenManager.Remove(previous);
				previous.Start(false);
			}

			Vector3 scale = target.transform.localScale;
			FloatTween tween = null;
			tween = new FloatTween(duration, 0f, 1f, Easing.EaseOut, delegate(object value)
			{
				if (target == null)
				{
					return;
				}
				float factor = (float)value;
				float y = localPosition.y - MoveOffset * (1f - factor);
				target.transform.localPosition = new Vector3(localPosition.x, y, localPosition.z);
				target.TransformDataComponent.SetPositionXY(localPosition.x, y);
				if (startScale != 1f)
				{
					float s = startScale + (1f - startScale) * factor;
					target.transform.localScale = new Vector3(scale.x * s, scale.y * s, scale.z);
					target.TransformDataComponent.SetScale(scale.x * s, scale.y * s);
				}
			}, false);
			tween.SetOnCompleted(delegate
			{
				ITween current;
				if (myRunning.TryGetValue(target, out current) && current == tween)
				{
					myRunning.Remove(target);
				}
				if (target != null && completed != null)
				{
					completed();
				}
			});

			// the object starts at the beginning of the motion
			tween.Restart();
			myRunning[target] = tween;
			TweenManager.Add(tween);
			target.transform.localPosition = new Vector3(localPosition.x, localPosition.y - MoveOffset, localPosition.z);
			target.TransformDataComponent.SetPositionXY(localPosition.x, localPosition.y - MoveOffset);
			if (startScale != 1f)
			{
				target.transform.localScale = new Vector3(scale.x * startScale, scale.y * startScale, scale.z);
				target.TransformDataComponent.SetScale(scale.x * startScale, scale.y * startScale);
			}
		}
	}
}
