/*
 * Pooled three-part progress bar: a left cap, a stretched middle and a right cap over a back
 * sprite, loaded as a control from a window file. The current value is clamped to [min, max] and
 * normalized to 0..1. It is applied by scaling the middle horizontally and sliding the right cap
 * to the middle's end, so the caps keep their size. Instances are kept in static stacks per
 * resource name and are parented under one lazily created, parked holder object when created or
 * returned.
 */
using System;
using System.Collections.Generic;
using App.Trees;
using Application;
using ni.game.based;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using UnityEngine;

namespace ni.ui
{
	public class ProgressBarControl : UIWindowBase
	{
		/// <summary>
		/// Scaled by the layer count: with 100 layers this is -35, with 50 layers it is -70.
		/// </summary>
		public static readonly float PROGRESSBAR_Z = -35f * (100f / Configuration.GetLayersNumber());
		/// <summary>
		/// One stack per resource name; a control is reused only for the same resource it was
		/// loaded from.
		/// </summary>
		private static readonly KeyValueMap<Str, Stack<ProgressBarControl>> myProgressBarControlPools =
			new KeyValueMap<Str, Stack<ProgressBarControl>>();

		private MeshAnimatorObject myProgressbarBack;
		private MeshAnimatorObject myProgressbarLeftEnd;
		private float myProgressbarLeftEndRightPointX;

		private MeshAnimatorObject myProgressbarMiddle;
		private Vector3 myProgressbarMiddleLocalPosition;
		/// <summary>
		/// Middle x-scale that fills the whole gap between the caps, which is what a normalized
		/// value of 1 produces.
		/// </summary>
		private float myProgressbarMiddleMaxScale;
		private float myMaxWidthMiddle;
		private float myOriginalWidthMiddle;

		private MeshAnimatorObject myProgressbarRightEnd;
		private Vector3 myProgressbarRightEndLocalPosition;
		private float myProgressbarRightEndLeftPointX;

		private Str myResourceName;
		[SerializeField]
		private float myMinValue;
		[SerializeField]
		private float myMaxValue;
		[SerializeField]
		private float myCurrentValue;

		private static int z_index;
		public float zIndex;

		public Str resourceName {
			get { return myResourceName; }
			set { myResourceName = value; }
		}

		protected override void onCreated()
		{
			// Static counter shared by all instances. It runs 1..50 and then wraps: the
			// fifty-first control gets 0 and the next one gets 1 again.
			z_index++;
			if (z_index > 50) z_index = 0;
			zIndex = z_index;
			base.onCreated();
			myProgressbarBack = this.getChildByName<MeshAnimatorObject>("ProgressbarBack");

			myProgressbarLeftEnd = this.getChildByName<MeshAnimatorObject>("ProgressbarPart0");
			// Each edge is the part's local x plus its current frame's bound, giving edge
			// positions in the bar's local space.
			myProgressbarLeftEndRightPointX = myProgressbarLeftEnd.transform.localPosition.x +
				myProgressbarLeftEnd.myMeshAnimator.calculateFrameAABB().max.x;

			myProgressbarRightEnd = this.getChildByName<MeshAnimatorObject>("ProgressbarPart2");
			myProgressbarRightEndLocalPosition = myProgressbarRightEnd.transform.localPosition;
			myProgressbarRightEndLeftPointX = myProgressbarRightEndLocalPosition.x +
				myProgressbarRightEnd.myMeshAnimator.calculateFrameAABB().min.x;

			myProgressbarMiddle = this.getChildByName<MeshAnimatorObject>("ProgressbarPart1");
			myProgressbarMiddleLocalPosition = myProgressbarMiddle.transform.localPosition;
			myOriginalWidthMiddle = myProgressbarMiddle.getBoundsSize().x;
			// Example: a left edge at 10 and a right-cap left edge at 110 give a 100-wide gap;
			// with an original middle width of 20 the maximum scale is 5.
			myMaxWidthMiddle = myProgressbarRightEndLeftPointX - myProgressbarLeftEndRightPointX;
			myProgressbarMiddleMaxScale = myMaxWidthMiddle/myOriginalWidthMiddle;
			// Applies the value loaded by _unSerializeImpl, which reads min, max and current
			// before this runs.
			resizeBar(getNormalizedCurrentValue());
		}

		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			serializer.add("minValue", myMinValue);
			serializer.add("maxValue", myMaxValue);
			serializer.add("currentValue", myCurrentValue);
		}

		protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
		{
			myMinValue = serializer.getFloat("minValue", 0f);
			myMaxValue = serializer.getFloat("maxValue", 1f);
			myCurrentValue = serializer.getFloat("currentValue", 0f);
			// Base unserialization is told not to call onCreated, so onCreated runs only after the
			// three values above are set; the defaults are 0, 1 and 0.
			base._unSerializeImpl(serializer, false);
			if (callOnCreate) {
				onCreated();
			}
		}

		public float getNormalizedCurrentValue()
		{
			// Example: min 0, max 200 and current 50 give 0.25.
			return (myCurrentValue - myMinValue)/(myMaxValue - myMinValue);
		}

		public void setValue(float value, bool forceUpdateMesh = false)
		{
			value = Mathf.Clamp(value, myMinValue, myMaxValue);
			// A clamped value equal to the current one changes nothing unless forceUpdateMesh asks
			// for a redraw anyway.
			if (myCurrentValue != value) {
				myCurrentValue = value;
			} else if (!forceUpdateMesh) {
				return;
			}
			float normalized = getNormalizedCurrentValue();
			resizeBar(normalized);
		}

		private void resizeBar(float value)
		{
			Vector3 middleLocalScale = myProgressbarMiddle.transform.localScale;
			middleLocalScale = TransformUtils.setX(middleLocalScale, myProgressbarMiddleMaxScale*value);
			myProgressbarMiddle.transform.localScale = middleLocalScale;
			// Continuing the example: normalized 0.25 gives scale 5 × 0.25 = 1.25 and width 25, so
			// the middle is centred at 10 + 12.5 = 22.5.
			float middleCurrentWidth = myOriginalWidthMiddle*middleLocalScale.x;
			myProgressbarMiddle.transform.localPosition =
				new Vector3(myProgressbarLeftEndRightPointX + middleCurrentWidth/2,
					myProgressbarMiddleLocalPosition.y, myProgressbarMiddleLocalPosition.z);
			// The cap is placed so that its position plus its frame's min x equals the middle's
			// right edge, which is 35 in the example.
			myProgressbarRightEnd.transform.localPosition =
				new Vector3(myProgressbarLeftEndRightPointX + middleCurrentWidth -
					myProgressbarRightEnd.myMeshAnimator.calculateFrameAABB().min.x,
					myProgressbarRightEndLocalPosition.y, myProgressbarRightEndLocalPosition.z);
		}

		public override float getAlpha()
		{
			// Alpha is read from the back sprite only; setAlpha keeps all four parts equal.
			return myProgressbarBack.myMeshAnimator.rendererHolder.getHSBA().w;
		}

		public override void setAlpha(float i) {
			myProgressbarBack.myMeshAnimator.rendererHolder.setAlpha(i);
			myProgressbarLeftEnd.myMeshAnimator.rendererHolder.setAlpha(i);
			myProgressbarMiddle.myMeshAnimator.rendererHolder.setAlpha(i);
			myProgressbarRightEnd.myMeshAnimator.rendererHolder.setAlpha(i);
			myProgressbarBack.myMeshAnimator.rendererHolder.updateShader();
			myProgressbarLeftEnd.myMeshAnimator.rendererHolder.updateShader();
			myProgressbarMiddle.myMeshAnimator.rendererHolder.updateShader();
			myProgressbarRightEnd.myMeshAnimator.rendererHolder.updateShader();
		}


		private static BaseObject _progressBarControlsHolder;

		/// <summary>
		/// In context of pool, this function is strictly private
		/// </summary>
		private static ProgressBarControl createProgressBarControl(Str resourceName)
		{
			ProgressBarControl control = Game2.Windows.createAsControl<ProgressBarControl>(resourceName.String);
			control.loadFromFile(Str.create("Data/Windows/" + resourceName.String));
			// The resource name is stored on the control so pushToPool can return it to the right
			// stack.
			control.resourceName = resourceName;
			getOrCreateProgressBarControlsHolder().addChild(control);
			return control;
		}

		private static BaseObject getOrCreateProgressBarControlsHolder()
		{
			if (_progressBarControlsHolder == null) {
				// Created once, on first need, and parked; both creation and pushToPool parent
				// controls under it.
				_progressBarControlsHolder = BaseObject.createObject<BaseObject>(null, true);
				_progressBarControlsHolder.name = "ProgressBarControlsHolder";
				Game2.ParkObject(_progressBarControlsHolder);
			}
			return _progressBarControlsHolder;
		}

		public static void setProgressBarControlsHolderPosition(float x, float y) {
			BaseObject holder = getOrCreateProgressBarControlsHolder();
			Vector3 pos = holder.transform.localPosition;
			holder.transform.localPosition = new Vector3(x, y, pos.z);
		}

		public static void growPool(int size, Str resourceName)
		{
			Stack<ProgressBarControl> pool = getPool(resourceName);
			// Tops the pool up to size. A pool already holding size or more gets nothing new, and
			// controls handed out by getFromPool do not count.
			for (int i = pool.Count; i < size; i++) {
				ProgressBarControl control = createProgressBarControl(resourceName);
				control.setActive(false);
				pool.Push(control);
			}
		}

		public static ProgressBarControl getFromPool(Str resourceName)
		{
			Stack<ProgressBarControl> pool = getPool(resourceName);
			if (pool.Count == 0) {
				return createProgressBarControl(resourceName);
			}
			return pool.Pop();
		}

		public static void pushToPool(ProgressBarControl progressBarControl)
		{
			Stack<ProgressBarControl> pool = getPool(progressBarControl.resourceName);
			// Tweens are destroyed and alpha is reset to 1, so a reused control does not inherit a
			// fade from its previous use.
			EntityUtils.destroyAllTweensFromTweenComponent(progressBarControl.getEntity());
			progressBarControl.setAlpha(1f);
			pool.Push(progressBarControl);
			getOrCreateProgressBarControlsHolder().addChild(progressBarControl);
		}

		private static Stack<ProgressBarControl> getPool(Str resourceName)
		{
			Stack<ProgressBarControl> pool = myProgressBarControlPools.getValueFromMap(resourceName);
			if (pool == null) {
				pool = new Stack<ProgressBarControl>();
				myProgressBarControlPools.setValueToMap(resourceName, pool);
			}
			return pool;
		}
	}
}
