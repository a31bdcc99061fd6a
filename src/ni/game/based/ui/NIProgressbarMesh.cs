/*
 * Draws a progress value as a horizontally shrunk mesh. Min, max and current values are saved and
 * loaded under minValue, maxValue and currentValue. setValue, setMinValue and setMaxValue keep the
 * current value inside the range. updateBar turns the normalized share into an X scale and an X
 * shift of the mesh animator, so the bar's left edge stays put.
 */
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based.ui
{
    /// <summary>
    /// A mesh progress bar: the mesh is the full bar, and it is shrunk horizontally towards its left
    /// edge to the share of the current value in [minValue, maxValue].
    /// </summary>
    public class NIProgressbarMesh : MeshAnimatorObject
    {
        [SerializeField]
        private float myMinValue;
        [SerializeField]
        private float myMaxValue = 1f;
        [SerializeField]
        private float myCurrentValue;

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("minValue", myMinValue);
            serializer.add("maxValue", myMaxValue);
            serializer.add("currentValue", myCurrentValue);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // The values are read before the base load, so onCreated's updateBar, and any redraw
            // during the base load, uses the loaded values.
            myMinValue = serializer.getFloat("minValue", 0f);
            myMaxValue = serializer.getFloat("maxValue", 1f);
            myCurrentValue = serializer.getFloat("currentValue", 0f);
            base._unSerializeImpl(serializer, false);
            if (callOnCreate)
            {
                onCreated();
            }
        }

        protected override void onCreated()
        {
            base.onCreated();
            updateBar();
        }

        public override void setMesh(Str resName)
        {
            base.setMesh(resName);
            updateBar();
        }

        public void setMinValue(float minValue)
        {
            myMinValue = minValue;
            // The current value is clamped again to the new bounds, and the bar is redrawn even if
            // the value did not change, because its share did.
            setValue(myCurrentValue, true);
        }

        public void setMaxValue(float maxValue)
        {
            myMaxValue = maxValue;
            setValue(myCurrentValue, true);
        }

        public float getMaxValue()
        {
            return myMaxValue;
        }

        /// <summary>Sets the value (clamped to [min, max]); the bar is redrawn when it changed or when forced.</summary>
        public void setValue(float value, bool forceUpdateMesh = false)
        {
            // Taking min and max of the two bounds lets a reversed range work. For example, with
            // min 0 and max 10, a value of 12 becomes 10.
            value = Mathf.Clamp(value, Mathf.Min(myMinValue, myMaxValue), Mathf.Max(myMinValue, myMaxValue));
            if (myCurrentValue != value)
            {
                myCurrentValue = value;
            }
            else if (!forceUpdateMesh)
            {
                return;
            }
            updateBar();
        }

        public float getNormalizedValue()
        {
            float range = myMaxValue - myMinValue;
            // An empty range gives 0 rather than dividing by zero.
            if (range == 0f)
            {
                return 0f;
            }
            // For example, min 0, max 10, current 2.5 gives 0.25. A reversed range of min 10 and
            // max 0 gives (2.5 - 10) / -10 = 0.75.
            return Mathf.Clamp01((myCurrentValue - myMinValue) / range);
        }

        private void updateBar()
        {
            if (myMeshAnimator == null)
            {
                return;
            }

            float share = getNormalizedValue();
            // Frame bounds are local to the animator and unscaled: keep its left edge where it is.
            float leftX = myMeshAnimator.calculateFrameAABB(false).min.x;
            Transform barTransform = myMeshAnimator.transform;
            Vector3 scale = barTransform.localScale;
            Vector3 position = barTransform.localPosition;
            // The X scale is replaced by the share, not multiplied into the old scale.
            barTransform.localScale = new Vector3(share, scale.y, scale.z);
            // For example, a frame spanning -2 to 2 with share 0.25 scales to -0.5 to 0.5.
            // Shifting by -2 × 0.75 = -1.5 gives -2 to -1, so the left edge stays at -2.
            barTransform.localPosition = new Vector3(leftX * (1f - share), position.y, position.z);
            // The transform data gets the same scale and position, so it matches the drawn bar.
            myMeshAnimator.TransformDataComponent.SetScaleX(share);
            myMeshAnimator.TransformDataComponent.PosX = leftX * (1f - share);
        }
    }
}
