/*
 * Holds the optional values one key frame gives a part and blends them towards the next key frame.
 * Each value has a has-flag that its property setter turns on. read sets values only for keys
 * present in the JSON, serialize writes only the flagged ones, and apply writes only the flagged
 * ones to the part's transform or renderer, leaving every other property as it is. unSerialize
 * splits one "tweens" item into a transform and a colour parameter and keeps the non-empty ones;
 * lerp is shared by both kinds.
 */
using System.Collections.Generic;
using ni.game.based;
using ni.serialization;
using UnityEngine;

namespace ni.animation.mesh
{
    /// <summary>
    /// The values a key frame of a composite animation gives to a part. Every value is optional: only the values
    /// that were set are written, interpolated towards the next key frame of the part and applied to it.
    /// In a sequence's "keyframes" each item of "tweens" holds one parameter: transform keys
    /// (x, y, z, scaleX, scaleY, angle, xzAngle) or colour keys (hue, saturation, brightness, alpha, redTint,
    /// greenTint, blueTint, tint, isBlending, hueChanges).
    /// </summary>
    public abstract class KeyParameter
    {
        /// <summary>writes the values that were set</summary>
        public abstract void serialize(JsonSerializer serializer);

        /// <summary>no value is set</summary>
        public abstract bool isEmpty();

        /// <summary>
        /// Gives the part this parameter's values, moved the fraction t (0..1) of the way towards the values of
        /// the parameter of the same kind of the next key frame (null: this parameter's values as they are).
        /// </summary>
        public abstract void apply(BaseObject part, KeyParameter next, float t);

        /// <summary>the parameters an item of "tweens" describes (a transform and/or a colour parameter)</summary>
        public static void unSerialize(JsonSerializer serializer, List<KeyParameter> parameters)
        {
            // Both kinds read the same item, each picking only its own keys, so an item with "x"
            // and "alpha" yields two parameters, the transform one added first.
            TransformParameter transform = new TransformParameter();
            transform.read(serializer);
            // Empty parameters are dropped, so an item with no known key adds nothing to the list.
            if (!transform.isEmpty())
            {
                parameters.Add(transform);
            }

            ColorParameter color = new ColorParameter();
            color.read(serializer);
            if (!color.isEmpty())
            {
                parameters.Add(color);
            }
        }

        /// <summary>
        /// Moves from towards to by t, but holds from when the next key frame has no value for this
        /// key. From 2 to 6 at t = 0.25 gives 2 + 4 * 0.25 = 3; with no next value the part keeps 2
        /// for the whole span.
        /// </summary>
        protected static float lerp(float from, bool nextHasValue, float to, float t)
        {
            if (!nextHasValue)
            {
                return from;
            }
            return from + (to - from) * t;
        }

        /// <summary>Position, scale and rotation of the part (local to its composite).</summary>
        public class TransformParameter : KeyParameter
        {
            private float myX;
            private float myY;
            private float myZ;
            /// <summary>
            /// Scale defaults to 1 so an unset scale reads as the neutral size through its getter;
            /// apply and serialize ignore unset values, so the default is never written to the part
            /// or the JSON.
            /// </summary>
            private float myScaleX = 1f;
            private float myScaleY = 1f;
            private float myAngle;
            private float myXZAngle;

            /// <summary>
            /// The setters above turn these flags on; removeZ is the only place that turns one off.
            /// </summary>
            private bool myHasX;
            private bool myHasY;
            private bool myHasZ;
            private bool myHasScaleX;
            private bool myHasScaleY;
            private bool myHasAngle;
            private bool myHasXZAngle;

            public float X { get { return myX; } set { myX = value; myHasX = true; } }
            public float Y { get { return myY; } set { myY = value; myHasY = true; } }
            public float Z { get { return myZ; } set { myZ = value; myHasZ = true; } }
            public float ScaleX { get { return myScaleX; } set { myScaleX = value; myHasScaleX = true; } }
            public float ScaleY { get { return myScaleY; } set { myScaleY = value; myHasScaleY = true; } }
            public float Angle { get { return myAngle; } set { myAngle = value; myHasAngle = true; } }
            public float XZAngle { get { return myXZAngle; } set { myXZAngle = value; myHasXZAngle = true; } }

            public bool HasZ
            {
                get { return myHasZ; }
            }

            /// <summary>forgets the depth value (parts forced up keep their own depth)</summary>
            public void removeZ()
            {
                // With the flag cleared, apply leaves the part's z alone and serialize drops "z".
                myHasZ = false;
                myZ = 0f;
            }

            public override bool isEmpty()
            {
                return !(myHasX || myHasY || myHasZ || myHasScaleX || myHasScaleY || myHasAngle || myHasXZAngle);
            }

            public override void serialize(JsonSerializer serializer)
            {
                if (myHasX) serializer.add("x", myX);
                if (myHasY) serializer.add("y", myY);
                if (myHasZ) serializer.add("z", myZ);
                if (myHasScaleX) serializer.add("scaleX", myScaleX);
                if (myHasScaleY) serializer.add("scaleY", myScaleY);
                if (myHasAngle) serializer.add("angle", myAngle);
                if (myHasXZAngle) serializer.add("xzAngle", myXZAngle);
            }

            internal void read(JsonSerializer serializer)
            {
                float value;
                // Only keys that _getFloat finds are set, so an absent key leaves its flag off
                // instead of storing 0.
                if (serializer._getFloat("x", out value)) X = value;
                if (serializer._getFloat("y", out value)) Y = value;
                if (serializer._getFloat("z", out value)) Z = value;
                if (serializer._getFloat("scaleX", out value)) ScaleX = value;
                if (serializer._getFloat("scaleY", out value)) ScaleY = value;
                if (serializer._getFloat("angle", out value)) Angle = value;
                if (serializer._getFloat("xzAngle", out value)) XZAngle = value;
            }

            public override void apply(BaseObject part, KeyParameter next, float t)
            {
                // A next parameter of another kind, or none, gives null here, and every lerp below
                // then holds this frame's value.
                TransformParameter to = next as TransformParameter;
                Transform transform = part.transform;

                // Starting from the part's current position keeps its own coordinate on axes
                // without a value; the position is written back only when at least one axis was
                // set.
                Vector3 position = transform.localPosition;
                if (myHasX) position.x = lerp(myX, to != null && to.myHasX, to != null ? to.myX : 0f, t);
                if (myHasY) position.y = lerp(myY, to != null && to.myHasY, to != null ? to.myY : 0f, t);
                if (myHasZ) position.z = lerp(myZ, to != null && to.myHasZ, to != null ? to.myZ : 0f, t);
                if (myHasX || myHasY || myHasZ)
                {
                    transform.localPosition = position;
                }

                // Only x and y scale are keyed; the part's z scale is kept.
                if (myHasScaleX || myHasScaleY)
                {
                    Vector3 scale = transform.localScale;
                    if (myHasScaleX) scale.x = lerp(myScaleX, to != null && to.myHasScaleX, to != null ? to.myScaleX : 0f, t);
                    if (myHasScaleY) scale.y = lerp(myScaleY, to != null && to.myHasScaleY, to != null ? to.myScaleY : 0f, t);
                    transform.localScale = scale;
                }

                if (myHasAngle || myHasXZAngle)
                {
                    // Unset angles come from the part's current Euler angles, so setting only
                    // "angle" keeps the xz rotation and the reverse. "angle" drives the z rotation
                    // and "xzAngle" the y rotation, while the x rotation is rebuilt as 0.
                    Vector3 euler = transform.localEulerAngles;
                    float angle = myHasAngle ? lerp(myAngle, to != null && to.myHasAngle, to != null ? to.myAngle : 0f, t) : euler.z;
                    float xzAngle = myHasXZAngle ? lerp(myXZAngle, to != null && to.myHasXZAngle, to != null ? to.myXZAngle : 0f, t) : euler.y;
                    transform.localRotation = Quaternion.Euler(0f, xzAngle, angle);
                }
            }
        }

        /// <summary>
        /// Colour of the part: hue (as the renderer keeps it), saturation and brightness in percent, alpha 0..1,
        /// RGB tint and tint strength, blending, hue replacements.
        /// </summary>
        public class ColorParameter : KeyParameter
        {
            /// <summary>
            /// Hue is kept as the renderer holds it; saturation and brightness are percentages that
            /// apply divides by 100.
            /// </summary>
            private float myHue;
            private float mySaturation;
            private float myBrightness;
            /// <summary>
            /// Alpha and the three tint channels default to 1 and tint strength to 0; like the
            /// transform defaults, they only show through the getters while unset.
            /// </summary>
            private float myAlpha = 1f;
            private float myRedTint = 1f;
            private float myGreenTint = 1f;
            private float myBlueTint = 1f;
            private float myTint;
            private bool myIsBlending;
            private List<HueChange> myHueChangeList;

            private bool myHasHue;
            private bool myHasSaturation;
            private bool myHasBrightness;
            private bool myHasAlpha;
            private bool myHasRedTint;
            private bool myHasGreenTint;
            private bool myHasBlueTint;
            private bool myHasTint;
            private bool myHasIsBlending;
            private bool myHasHueChangeList;

            public float Hue { get { return myHue; } set { myHue = value; myHasHue = true; } }
            public float Saturation { get { return mySaturation; } set { mySaturation = value; myHasSaturation = true; } }
            public float Brightness { get { return myBrightness; } set { myBrightness = value; myHasBrightness = true; } }
            public float Alpha { get { return myAlpha; } set { myAlpha = value; myHasAlpha = true; } }
            public float RedTint { get { return myRedTint; } set { myRedTint = value; myHasRedTint = true; } }
            public float GreenTint { get { return myGreenTint; } set { myGreenTint = value; myHasGreenTint = true; } }
            public float BlueTint { get { return myBlueTint; } set { myBlueTint = value; myHasBlueTint = true; } }
            public float Tint { get { return myTint; } set { myTint = value; myHasTint = true; } }
            public bool IsBlending { get { return myIsBlending; } set { myIsBlending = value; myHasIsBlending = true; } }
            /// <summary>
            /// Assigning null still turns the flag on, which is how an empty "hueChanges" array is
            /// kept.
            /// </summary>
            public List<HueChange> HueChangeList { get { return myHueChangeList; } set { myHueChangeList = value; myHasHueChangeList = true; } }

            public override bool isEmpty()
            {
                return !(myHasHue || myHasSaturation || myHasBrightness || myHasAlpha || myHasRedTint || myHasGreenTint
                         || myHasBlueTint || myHasTint || myHasIsBlending || myHasHueChangeList);
            }

            public override void serialize(JsonSerializer serializer)
            {
                if (myHasHue) serializer.add("hue", myHue);
                if (myHasSaturation) serializer.add("saturation", mySaturation);
                if (myHasBrightness) serializer.add("brightness", myBrightness);
                if (myHasAlpha) serializer.add("alpha", myAlpha);
                if (myHasRedTint) serializer.add("redTint", myRedTint);
                if (myHasGreenTint) serializer.add("greenTint", myGreenTint);
                if (myHasBlueTint) serializer.add("blueTint", myBlueTint);
                if (myHasTint) serializer.add("tint", myTint);
                if (myHasIsBlending) serializer.add("isBlending", myIsBlending);
                // A flagged list is written as an array even when null, as an empty one, so an
                // empty array survives a read and a write.
                if (myHasHueChangeList)
                {
                    JsonSerializer.Array array = serializer.addArray("hueChanges", null);
                    if (myHueChangeList != null)
                    {
                        for (int i = 0; i < myHueChangeList.Count; i++)
                        {
                            myHueChangeList[i].serialize(array.addItem());
                        }
                    }
                }
            }

            internal void read(JsonSerializer serializer)
            {
                float value;
                if (serializer._getFloat("hue", out value)) Hue = value;
                if (serializer._getFloat("saturation", out value)) Saturation = value;
                if (serializer._getFloat("brightness", out value)) Brightness = value;
                if (serializer._getFloat("alpha", out value)) Alpha = value;
                if (serializer._getFloat("redTint", out value)) RedTint = value;
                if (serializer._getFloat("greenTint", out value)) GreenTint = value;
                if (serializer._getFloat("blueTint", out value)) BlueTint = value;
                if (serializer._getFloat("tint", out value)) Tint = value;
                bool blending;
                // isBlending is read as a bool, with the same found or not-found check as the
                // floats.
                if (serializer.getBool("isBlending", out blending)) IsBlending = blending;
                // A present "hueChanges" array sets the flag even when empty; an empty array
                // stores null rather than an empty list, and apply then passes that null to the
                // renderer.
                JsonSerializer.Array hueChanges = serializer.getArray("hueChanges");
                if (hueChanges != null)
                {
                    List<HueChange> list = null;
                    if (hueChanges.size() > 0)
                    {
                        list = new List<HueChange>();
                        for (int i = 0; i < hueChanges.size(); i++)
                        {
                            HueChange hueChange = new HueChange();
                            // Each item is read by a new HueChange, kept in array order.
                            hueChange.unSerialize(hueChanges.getItem(i));
                            list.Add(hueChange);
                        }
                    }
                    HueChangeList = list;
                }
            }

            public override void apply(BaseObject part, KeyParameter next, float t)
            {
                // A part without a renderer holder gets no colour change at all.
                RendererHolder renderer = part.rendererHolder;
                if (renderer == null)
                {
                    return;
                }

                ColorParameter to = next as ColorParameter;

                // The current HSBA vector is read, only the flagged components are replaced, and
                // the vector is written back only when one of them was set; the RGBT vector below
                // works the same way.
                if (myHasHue || myHasSaturation || myHasBrightness || myHasAlpha)
                {
                    Vector4 hsba = renderer.getHSBA();
                    if (myHasHue) hsba.x = lerp(myHue, to != null && to.myHasHue, to != null ? to.myHue : 0f, t);
                    // Interpolation happens in percent and the result is scaled: a saturation of
                    // 50 becomes 0.5.
                    if (myHasSaturation) hsba.y = lerp(mySaturation, to != null && to.myHasSaturation, to != null ? to.mySaturation : 0f, t) / 100f;
                    if (myHasBrightness) hsba.z = lerp(myBrightness, to != null && to.myHasBrightness, to != null ? to.myBrightness : 0f, t) / 100f;
                    if (myHasAlpha) hsba.w = lerp(myAlpha, to != null && to.myHasAlpha, to != null ? to.myAlpha : 0f, t);
                    renderer.setHSBA(hsba);
                }

                if (myHasRedTint || myHasGreenTint || myHasBlueTint || myHasTint)
                {
                    Vector4 rgbt = renderer.getRGBT();
                    // x, y and z hold the red, green and blue tint, and w the tint strength.
                    if (myHasRedTint) rgbt.x = lerp(myRedTint, to != null && to.myHasRedTint, to != null ? to.myRedTint : 0f, t);
                    if (myHasGreenTint) rgbt.y = lerp(myGreenTint, to != null && to.myHasGreenTint, to != null ? to.myGreenTint : 0f, t);
                    if (myHasBlueTint) rgbt.z = lerp(myBlueTint, to != null && to.myHasBlueTint, to != null ? to.myBlueTint : 0f, t);
                    if (myHasTint) rgbt.w = lerp(myTint, to != null && to.myHasTint, to != null ? to.myTint : 0f, t);
                    renderer.setRGBT(rgbt);
                }

                if (myHasIsBlending)
                {
                    // Blending is switched to this frame's value, not interpolated.
                    renderer.IsBlending = myIsBlending;
                }

                if (myHasHueChangeList)
                {
                    // The list is not interpolated either; this frame's list, possibly null, is
                    // passed on.
                    renderer.setHueChangeList(myHueChangeList);
                }

                // The shader is updated once, after all the changes above, and on every apply,
                // even when no colour value was flagged.
                renderer.updateShader();
            }
        }
    }
}
