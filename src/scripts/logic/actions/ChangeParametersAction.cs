/*
 * Applies configured transform, animation-speed and colour changes to an entity, either at once or
 * eased over a duration. loadFromJson reads each target value together with a flag from the JSON
 * getter, and process touches only the properties whose flag is set. With a non-zero duration,
 * process snapshots the current values and computes deltas once. A FloatTween callback then
 * rewrites the properties on each tick, and complete is called only when the tween finishes. With
 * zero duration the targets are written directly and complete runs before process returns;
 * getResultScaleX/Y supply the scale targets for both paths.
 */
using Application;
using App.Events;
using Callbacks;
using EditorEvents;
using Game;
using Gameplay;
using Behaviours;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.utils;
using UnityEngine;

namespace ni.game.logic.actions
{
	public class ChangeParametersAction : ActionBase
	{
		private int myFPS;
		private float myScaleX, myScaleY;
		private float myAngle, myXZAngle;
		private float myHue, mySaturation, myLightness, myAlpha;
		private float myRedTint, myGreenTint, myBlueTint, myAlphaTint;
		private float myXOffset, myYOffset, myZOffset;
		private float myScalePercantage;
		/// <summary>
		/// Factor applied to both scale axes, used only when neither scaleX nor scaleY is given.
		/// </summary>
		private float scalePercentage;
		private bool isFPSChanged;
		private bool isScaleXChanged, isScaleYChanged, isAngleChanged, isXZAngleChanged;
		private bool isHueChanged, isSaturationChanged, isLightnessChanged, isAlphaChanged, isRGBTChanged;
		private bool isXOffsetChanged, isYOffsetChanged, isZOffsetChanged, isScalePercentageChanged;
		private string myTween;
		private int myDuration;
		/// <summary>
		/// When set, an axis whose current scale is negative keeps that sign in its target scale;
		/// see getResultScaleX.
		/// </summary>
		private bool myKeepFlip;

		override public ActionBase createInstance()
		{
			return new ChangeParametersAction();
		}

		public override void loadFromJson(ni.serialization.JsonSerializer json)
		{
			base.loadFromJson(json);
			// Each is*Changed flag stores the getter's return for its key; process changes only
			// the properties whose flag is set.
			isFPSChanged = json.getInt("fps", out myFPS);
			isScaleXChanged = json._getFloat("scaleX", out myScaleX, 1);
			isScaleYChanged = json._getFloat("scaleY", out myScaleY, 1);
			isAngleChanged = json._getFloat("angle", out myAngle, 0);
			isXZAngleChanged = json._getFloat("xzAngle", out myXZAngle, 0);
			isXOffsetChanged = json._getFloat("xOffset", out myXOffset, 0);
			isYOffsetChanged = json._getFloat("yOffset", out myYOffset, 0);
			isZOffsetChanged = json._getFloat("zOffset", out myZOffset, 0);
			isScalePercentageChanged = json._getFloat("scalePercentage", out scalePercentage, 1);

			int hue;
			isHueChanged = json.getInt("hue", out hue);
			// Hue, saturation, lightness and alpha arrive as integers and are converted to the
			// renderer's HSBA units before being stored.
			myHue = ColorValueConverter.FromHueInt(hue);

			int saturation;
			isSaturationChanged = json.getInt("saturation", out saturation);
			mySaturation = ColorValueConverter.FromSaturationPercent(saturation);

			int lightness;
			isLightnessChanged = json.getInt("lightness", out lightness);
			myLightness = ColorValueConverter.FromLightnessPercent(lightness);

			int alpha;
			isAlphaChanged = json.getInt("alpha", out alpha, 100);
			myAlpha = ColorValueConverter.FromAlphaPercent(alpha);

			// The four tint channels share one flag, so if any tint key sets it, process writes
			// all four channels, including the ones not given, with whatever was read for them
			// here.
			isRGBTChanged = json._getFloat("redTint", out myRedTint, 1);
			isRGBTChanged |= json._getFloat("greenTint", out myGreenTint, 1);
			isRGBTChanged |= json._getFloat("blueTint", out myBlueTint, 1);
			isRGBTChanged |= json._getFloat("alphaTint", out myAlphaTint, 0);

			// Duration is in milliseconds, and 0 selects the immediate path in process.
			myTween = json.getString("tween", "EaseExponential.easeOut");
			myDuration = json.getInt("duration", 0);

			myKeepFlip = json.getBool("keepFlip", false);
		}

		public override void process(FeatureBase feature, GameEntity entity, Callback complete)
		{
			base.process(feature, entity, complete);
			// An invalid entity or failed conditions end the action at once with no changes.
			if ( ! EntityUtils.isEntityValid(entity))
			{
				complete();
				return;
			}

			if ( ! checkAllConditions(entity))
			{
				complete();
				return;
			}

			var tdc = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);

			var visualObject = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
			var meshAnimator = visualObject.MeshAnimator();

			// Current HSBA is captured once, and channels whose flag is clear are written back
			// from this snapshot, both on each tween tick and in the immediate path.
			var oldHSBA = meshAnimator.rendererHolder.getHSBA();
			var newRGBT = new Vector4(myRedTint, myGreenTint, myBlueTint, myAlphaTint);

			// All deltas below are fixed from the values at start, so other changes made to these
			// properties during the tween are overwritten on each tick.
			if (myDuration != 0)
			{
				var oldScaleX = tdc.GetScaleX();
				var oldScaleY = tdc.GetScaleY();

				var deltaScaleX = getResultScaleX(tdc) - oldScaleX;
				var deltaScaleY = getResultScaleY(tdc) - oldScaleY;

				var deltaAngle = myAngle - tdc.GetAngle();
				var deltaXZAngle = myXZAngle - tdc.GetXzAngle();
				var deltaFPS = myFPS - meshAnimator.getCurrentSequenceFPS();

				var deltaHue = myHue - oldHSBA.x;
				var deltaSaturation = mySaturation - oldHSBA.y;
				var deltaLightness = myLightness - oldHSBA.z;
				var deltaAlpha = myAlpha - oldHSBA.w;

				var oldX = tdc.PosX;
				var oldY = tdc.PosY;
				var oldZ = tdc.PosZ;

				var deltaRGBT = newRGBT - meshAnimator.rendererHolder.getRGBT();

				// The tween is built with values 1 and 0, and every formula in the callback yields
				// the start value at v = 1 and the target at v = 0. For example, an angle going
				// from 30 to 90 has a delta of 60, so at v = 0.5 it is 90 - 60 * 0.5 = 60. The
				// duration is divided by 1000 to turn milliseconds into the tween's time unit.
				ITween tween = new FloatTween(myDuration / 1000.0f, 1f, 0,
					getTweenFunction(myTween), value =>
					{
						var v = (float) value;

						if (isFPSChanged)
						{
							// FPS is truncated to an integer on each tick. Going from 30 to 10
							// gives a delta of -20, so at v = 0.5 the FPS is 10 - (int)(-10) = 20.
							var newFPS = myFPS - (int) (deltaFPS * v);
							meshAnimator.setCurrentSequenceFPS(newFPS);
						}

						// Only the axes whose flag is set are interpolated; the other axis keeps
						// its start scale.
						if (isScaleXChanged && isScaleYChanged)
						{
							var newScaleX = oldScaleX + deltaScaleX * (1 - v);
							var newScaleY = oldScaleY + deltaScaleY * (1 - v);
							tdc.SetScale(newScaleX, newScaleY);
						}
						else if (isScaleXChanged)
						{
							var newScaleX = oldScaleX + deltaScaleX * (1 - v);
							tdc.SetScale(newScaleX, oldScaleY);
						}
						else if (isScaleYChanged)
						{
							var newScaleY = oldScaleY + deltaScaleY * (1 - v);
							tdc.SetScale(oldScaleX, newScaleY);
						}
						else if (isScalePercentageChanged)
						{
							// Percentage scaling applies the full factor to the start scale on
							// every tick, so it takes effect on the first tick and is not eased.
							tdc.SetScale(oldScaleX * scalePercentage, oldScaleY * scalePercentage);
						}

						if (isAngleChanged)
						{
							var angle = myAngle - deltaAngle * v;
							tdc.SetAngle(angle);
						}

						if (isXZAngleChanged)
						{
							var angleXZ = myXZAngle - deltaXZAngle * v;
							tdc.SetXzAngle(angleXZ);
						}

						// Offsets are added to the start position rather than replacing it. With
						// xOffset 5 from x = 2, the entity passes x = 4.5 at v = 0.5 and ends at x
						// = 7.
						if (isXOffsetChanged || isYOffsetChanged || isZOffsetChanged)
						{
							tdc.SetPositionXYZ(
								oldX + myXOffset * (1 - v),
								oldY + myYOffset * (1 - v),
								oldZ + myZOffset * (1 - v)
							);
						}

						// The shader is refreshed only when a colour property was written on this
						// tick.
						bool needUpdate = false;

						if (isHueChanged || isSaturationChanged || isLightnessChanged || isAlphaChanged)
						{
							var hue = myHue - deltaHue * v;
							var sat = mySaturation - deltaSaturation * v;
							var light = myLightness - deltaLightness * v;
							var a = myAlpha - deltaAlpha * v;

							meshAnimator.rendererHolder.setHSBA(
								new Vector4(
									isHueChanged ? hue : oldHSBA.x
									, isSaturationChanged ? sat : oldHSBA.y
									, isLightnessChanged ? light : oldHSBA.z
									, isAlphaChanged ? a : oldHSBA.w
								)
							);
							needUpdate = true;
						}

						if (isRGBTChanged)
						{
							meshAnimator.rendererHolder.setRGBT(
								newRGBT - deltaRGBT * v
							);
							needUpdate = true;
						}

						if (needUpdate)
						{
							meshAnimator.rendererHolder.updateShader();
						}
					}
					);

				// complete is deferred to the tween's completion, so the caller's continuation
				// waits for the whole duration.
				tween.SetOnCompleted(() =>
					{
						complete();
					}
				);
				// The handler is hooked on the mesh animator's destruction and acts on the tween
				// only when IsRunning reports false.
				meshAnimator.addDestroyHandler(
					new HookHandler(() =>
					{
						if ( ! tween.IsRunning())
						{
							tween.Start(false);
							tween.destroy();
						}
					})
				);

				// Once restarted, the tween is handed to the global tween manager, which drives
				// the callback above.
				tween.Restart();
				Application.TweenManager.AddTween(tween);
			}
			else
			{
				if (isFPSChanged)
				{
					meshAnimator.setCurrentSequenceFPS(myFPS);
				}

				// Either axis flag sends both axes through getResultScale*, which returns the
				// current scale for the axis that was not given.
				if (isScaleXChanged || isScaleYChanged)
				{
					tdc.SetScale(
						getResultScaleX(tdc),
						getResultScaleY(tdc)
					);
				}
				else if (isScalePercentageChanged)
				{
					tdc.SetScale(tdc.GetScaleX() * scalePercentage, tdc.GetScaleY() * scalePercentage);
				}

				if (isAngleChanged)
				{
					tdc.SetAngle(myAngle);
				}

				if (isXZAngleChanged)
				{
					tdc.SetXzAngle(myXZAngle);
				}

				if (isXOffsetChanged || isYOffsetChanged || isZOffsetChanged)
				{
					// Offsets are added once to the current position.
					tdc.SetPositionXYZ(
						tdc.PosX + myXOffset,
						tdc.PosY + myYOffset,
						tdc.PosZ + myZOffset
					);
				}

				bool needUpdate = false;

				if (isHueChanged || isSaturationChanged || isLightnessChanged || isAlphaChanged)
				{
					meshAnimator.rendererHolder.setHSBA(
						new Vector4(
							isHueChanged ? myHue : oldHSBA.x
							, isSaturationChanged ? mySaturation : oldHSBA.y
							, isLightnessChanged ? myLightness : oldHSBA.z
							, isAlphaChanged ? myAlpha : oldHSBA.w
						)
					);
					needUpdate = true;
				}

				if (isRGBTChanged)
				{
					meshAnimator.rendererHolder.setRGBT(newRGBT);
					needUpdate = true;
				}

				if (needUpdate)
				{
					meshAnimator.rendererHolder.updateShader();
				}

				complete();
			}
		}


		/// <summary>
		/// Maps the configured tween name to an easing function; unknown names, including null,
		/// fall back to linear.
		/// </summary>
		private EasingFunction getTweenFunction(string tweenString)
		{
			switch (tweenString)
			{
				case "EaseExponential.easeIn":
					return Ease.EaseIn;
				case "EaseExponential.easeOut":
					return Ease.EaseOut;
				case "EaseExponential.easeInOut":
					return Ease.EaseInOut;
				case "EaseExponential.easeOutIn":
					return Ease.EaseOutIn;

				case "EaseQuadratic.easeIn":
					return EaseKind.EaseIn;
				case "EaseQuadratic.easeOut":
					return EaseKind.EaseOut;
				case "EaseQuadratic.easeInOut":
					return EaseKind.EaseInOut;
				case "EaseQuadratic.easeOutIn":
					return EaseKind.EaseOutIn;

				case "EaseLinear.easeNone":
					return Easing.Linear;
			}

			return Easing.Linear;
		}

		/// <summary>
		/// Target X scale is the configured value when given, negated when keepFlip is on and the
		/// current X scale is negative (current -2 and scaleX 1.5 give -1.5). Otherwise it is the
		/// current X scale, unchanged.
		/// </summary>
		private float getResultScaleX(TransformComponent tdc)
		{
			if (isScaleXChanged)
			{
				if (myKeepFlip && tdc.GetScaleX() < 0)
				{
					return -myScaleX;
				}
				return myScaleX;
			}

			return tdc.GetScaleX();
		}

		/// <summary>
		/// Same rule as getResultScaleX, applied to the Y axis.
		/// </summary>
		private float getResultScaleY(TransformComponent tdc)
		{
			if (isScaleYChanged)
			{
				if (myKeepFlip && tdc.GetScaleY() < 0)
				{
					return -myScaleY;
				}
				return myScaleY;
			}

			return tdc.GetScaleY();
		}
	}
}
