/*
 * Two spin controls that each hold a float value changed by up/down buttons, the mouse wheel or
 * typed text. NISpinControlTemp builds its parts in code: three pooled background meshes, two
 * ButtonControls, a text and a hidden input field. NISpinControl loads a window layout from
 * myWindowPath and looks its parts up by child name. In both, updateValue sets the value through
 * the custom update delegate, or wraps it in cycle mode, or clamps it to [min, max]. It then shows
 * the value rounded to myRoundValue digits and calls the change delegate. Input mode shows the
 * field; leaving it parses the text back into the value.
 */
using System;
using Application;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.serialization;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ni.game.based.ui
{
    /// <summary>
    /// Spin control whose parts are created in code by createControls, called from onCreated.
    /// </summary>
    public class NISpinControlTemp : ControlTemplate
    {
        /// <summary>
        /// Pool key for the three background pieces, used both to pop them and to push them back on
        /// destroy.
        /// </summary>
        private static readonly Str str_rdbtnbg0 = Str.create("rdbtnbg0");
        private float myStep = 1f;
        private float myMaxValue = float.MaxValue;
        private float myMinValue = float.MinValue;
        /// <summary>
        /// Digit count passed to roundXdigits for the displayed text only; myValue itself is never
        /// rounded.
        /// </summary>
        private int myRoundValue = 1;
        private MeshAnimator myLeftBack;
        private MeshAnimator myCenterBack;
        private MeshAnimator myRightBack;
        private ButtonControl myDropdownButtonUp;
        private ButtonControl myDropdownButtonDown;
        private TextObjectTMP myValueText;
        private InputFieldObject mySpinInputField;
        /// <summary>
        /// Held only between setReadOnly(false) and setReadOnly(true), so the listener can be
        /// removed.
        /// </summary>
        private IListenerHolder myClickEventListener;
        private float myValue;
        private bool myIsInputMode;
        /// <summary>
        /// Set only from serialized data; when true updateValue wraps instead of clamping.
        /// </summary>
        private bool myIsCycle;
        private OnValueChangeDelegate myValueChangeDelegate;
        private OnValueUpdateDelegate myValueUpdateDelegate;
        /// <summary>
        /// Blocks entering input mode from the background pieces.
        /// </summary>
        private bool myIsReadOnly;

        /// <summary>
        /// When true at creation, onCreated turns this flag into a "pointer is over the control"
        /// marker.
        /// </summary>
        public bool IsWheelEnabled = true;

        /// <summary>
        /// The three background pieces come from the pool with frames 0, 1 and 2 as left, center
        /// and right. The center piece is stretched five times on x. The layouts form a chain in
        /// which each element is placed against the one before it, starting at this control's
        /// top-left, and layout() applies them at the end.
        /// </summary>
        private void createControls()
        {
            setCalcVars();
            drawGizmos(Color.yellow);
            myLeftBack = MeshAnimatorPool.popMeshAnimator(str_rdbtnbg0, true);
            myLeftBack.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
            myLeftBack.setFrame(0);
            myLeftBack.setCalcVars(this);
            myLeftBack.drawGizmos(Color.black);
            addChild(myLeftBack);
            myLeftBack.CheckMeshAnimationSystem = false;
            myLeftBack.registerHoverCollider(myLeftBack.getCollider());
            myLeftBack.registerForUpdates();

            myCenterBack = MeshAnimatorPool.popMeshAnimator(str_rdbtnbg0, true);
            myCenterBack.transform.localScale = new Vector3(5f, 1f, 1f);
            myCenterBack.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
            myCenterBack.setFrame(1);
            myCenterBack.setCalcVars(this);
            addChild(myCenterBack);
            myCenterBack.CheckMeshAnimationSystem = false;
            myCenterBack.registerHoverCollider(myCenterBack.getCollider());
            myCenterBack.registerForUpdates();

            myRightBack = MeshAnimatorPool.popMeshAnimator(str_rdbtnbg0, true);
            myRightBack.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
            myRightBack.setFrame(2);
            myRightBack.setCalcVars(this);
            addChild(myRightBack);
            myRightBack.CheckMeshAnimationSystem = false;
            myRightBack.registerHoverCollider(myRightBack.getCollider());
            myRightBack.registerForUpdates();

            // A left click on any background piece opens the input field unless the control is
            // read-only.
            myLeftBack.myLBClickDelegate = delegate { if (!myIsReadOnly) setInputMode(true); };
            myCenterBack.myLBClickDelegate = delegate { if (!myIsReadOnly) setInputMode(true); };
            myRightBack.myLBClickDelegate = delegate { if (!myIsReadOnly) setInputMode(true); };

            myValueText = createObject<TextObjectTMP>();
            myValueText.name = "text";
            myValueText.setFontStyle(Str.create("MyriadProSemiboldNormalBlack24"));
            myValueText.setAlignment(NITextAlignmentOptions.Left);
            // Text starts at "0", matching the default myValue of 0.
            myValueText.setTextAsIs(0.ToString());
            myValueText.applyAlignment();
            myValueText.drawGizmos(Color.cyan);
            addChild(myValueText);

            myDropdownButtonDown = AnimatorRegistry.createFromResource<ButtonControl>(Str.create("rsmallbtn4"));
            myDropdownButtonDown.initialize();
            addChild(myDropdownButtonDown);
            myDropdownButtonDown.transform.localPosition =
                TransformUtils.changedToZ(myDropdownButtonDown.transform.localPosition, -0.002f);
            myDropdownButtonDown.setButtonEnabled(true);
            myDropdownButtonDown.drawGizmos(Color.red);
            myDropdownButtonDown.setCalcVars(this);

            myDropdownButtonUp = AnimatorRegistry.createFromResource<ButtonControl>(Str.create("rsmallbtn3"));
            myDropdownButtonUp.initialize();
            addChild(myDropdownButtonUp);
            myDropdownButtonUp.transform.localPosition =
                TransformUtils.changedToZ(myDropdownButtonUp.transform.localPosition, -0.002f);
            myDropdownButtonUp.setButtonEnabled(true);
            myDropdownButtonUp.setCalcVars(this);

            mySpinInputField = createObject<InputFieldObject>();
            mySpinInputField.setSize(36f, 14f);
            mySpinInputField.setFontStyle("MyriadProSemiboldNormalBlack24");
            mySpinInputField.setPivot(new Vector2(0f, 1f));
            // Input field stays hidden until setInputMode(true).
            mySpinInputField.setActive(false);
            addChild(mySpinInputField);

            // Pieces go back to the pool under the same key they were taken with.
            addDestroyHandler(delegate
            {
                MeshAnimatorPool.pushMeshAnimator(str_rdbtnbg0, myLeftBack);
                MeshAnimatorPool.pushMeshAnimator(str_rdbtnbg0, myCenterBack);
                MeshAnimatorPool.pushMeshAnimator(str_rdbtnbg0, myRightBack);
            });

            addLayout(new LeftTopLayout(myLeftBack, this, Anchor.TOP_LEFT));
            addLayout(new RightTopLayout(myCenterBack, myLeftBack, Anchor.TOP_LEFT));
            addLayout(new RightTopLayout(myRightBack, myCenterBack, Anchor.TOP_LEFT));
            addLayout(new RightTopLayout(myDropdownButtonUp, myRightBack, Anchor.TOP_RIGHT));
            addLayout(new LeftTopLayout(myDropdownButtonDown, myDropdownButtonUp, Anchor.TOP_RIGHT));
            addLayout(new LeftTopLayout(myValueText, myDropdownButtonDown, Anchor.TOP_RIGHT));
            layout();
        }

        protected override void onCreated()
        {
            base.onCreated();

            // setCalcVars runs here and again at the start of createControls.
            setCalcVars();

            createControls();

            if (myDropdownButtonDown != null)
            {
                // Down subtracts one step and up adds one; updateValue then clamps or wraps the
                // result.
                myDropdownButtonDown.addListener(delegate
                {
                    myValue -= myStep;
                    updateValue();
                });
            }

            if (myDropdownButtonUp != null)
            {
                myDropdownButtonUp.addListener(delegate
                {
                    myValue += myStep;
                    updateValue();
                });
            }

            // Return or keypad Enter commits the typed text by leaving input mode.
            listenEvents<KeyDownEvent>(delegate(KeyDownEvent evt)
            {
                if (evt.myKeyCode == KeyCode.KeypadEnter || evt.myKeyCode == KeyCode.Return)
                {
                    setInputMode(false);
                }
            });

            // Wheel starts off and is switched on only while the pointer raycast is over the
            // control, so scrolling elsewhere does nothing. If the serialized flag was false, no
            // delegates are added and the wheel stays off.
            if (IsWheelEnabled)
            {
                IsWheelEnabled = false;
                addOnRaycastEnterDelegate(delegate { IsWheelEnabled = true; });
                addOnRaycastLeaveDelegate(delegate { IsWheelEnabled = false; });
            }

            registerForUpdates();
        }

        /// <summary>
        /// Read-only hides both buttons and, through myIsReadOnly, stops background clicks from
        /// opening the field. Buttons must already exist, so this belongs after onCreated.
        /// </summary>
        public void setReadOnly(bool value = true)
        {
            myIsReadOnly = value;
            if (value)
            {
                if (myClickEventListener != null)
                {
                    myClickEventListener.unlisten();
                    myClickEventListener = null;
                }

                myDropdownButtonDown.setActive(false);
                myDropdownButtonUp.setActive(false);
            }
            else
            {
                // A click listener is registered only when none is held, so repeated calls add no
                // duplicates.
                if (myClickEventListener == null)
                {
                    myClickEventListener = listenEvents<MouseClickEvent>(delegate(MouseClickEvent evt)
                    {
                        if (evt.isLeftButtonClick)
                        {
                        }
                    });
                }

                myDropdownButtonDown.setActive(true);
                myDropdownButtonUp.setActive(true);
            }
        }

        /// <summary>
        /// Does nothing without an input field or when the mode is unchanged. Entering copies the
        /// current value into the field. Leaving replaces commas with dots and sets the parsed
        /// value, so "2,5" becomes 2.5. setValue then clamps it and calls the change delegate.
        /// </summary>
        public void setInputMode(bool isInputMode)
        {
            if (mySpinInputField != null && myIsInputMode != isInputMode)
            {
                if (isInputMode)
                {
                    mySpinInputField.setText(myValue.ToString());
                }
                else
                {
                    NIMathUtils.TryParse(mySpinInputField.getText().Replace(",", "."), out float n);
                    setValue(n);
                }

                mySpinInputField.setActive(isInputMode);
                myIsInputMode = isInputMode;
            }
        }

        public void setOnValueChangeDelegate(OnValueChangeDelegate valueChangeDelegate)
        {
            myValueChangeDelegate = valueChangeDelegate;
        }
        public void setOnValueUpdateDelegate(OnValueUpdateDelegate valueUpdateDelegate)
        {
            myValueUpdateDelegate = valueUpdateDelegate;
        }

        public void setRoundValue(int value)
        {
            myRoundValue = value;
        }
        /// <summary>
        /// Example with min 0, max 10 and value 10: pressing up gives 11. In cycle mode 11 &gt; 10
        /// wraps to 0; otherwise the clamp gives 10. An update delegate replaces both rules, and
        /// its result is used without clamping.
        /// </summary>
        private void updateValue()
        {
            if (myValueUpdateDelegate != null)
            {
                myValue = myValueUpdateDelegate(myValue);
            }
            else if (myIsCycle)
            {
                if (myValue > myMaxValue)
                {
                    myValue = myMinValue;
                }
                else if (myValue < myMinValue)
                {
                    myValue = myMaxValue;
                }
                // After wrapping, the clamp still applies, which also covers values far beyond
                // either bound.
                myValue = Mathf.Clamp(myValue, myMinValue, myMaxValue);
            }
            else
            {
                myValue = Mathf.Clamp(myValue, myMinValue, myMaxValue);
            }

            // Text is refreshed before the change delegate runs, so the delegate sees the display
            // already updated.
            myValueText.setTextAsIs(myValue.roundXdigits(myRoundValue).ToString());

            if (myValueChangeDelegate != null)
            {
                myValueChangeDelegate(myValue);
            }

            layout();
        }

        /// <summary>
        /// Raises max when needed so min never exceeds it, then renormalises. For example, with max
        /// 5, setMinValue(8) makes max 8 and the value becomes 8 without cycling.
        /// </summary>
        public void setMinValue(float value)
        {
            myMinValue = value;
            if (myMaxValue < myMinValue)
            {
                myMaxValue = myMinValue;
            }

            updateValue();
        }

        /// <summary>
        /// Mirrors setMinValue: lowers min if it would exceed the new max, then renormalises.
        /// </summary>
        public void setMaxValue(float value)
        {
            myMaxValue = value;
            if (myMaxValue < myMinValue)
            {
                myMinValue = myMaxValue;
            }

            updateValue();
        }

        public void setStep(float value)
        {
            myStep = value;
        }

        public float getMinValue()
        {
            return myMinValue;
        }

        public float getMaxValue()
        {
            return myMaxValue;
        }

        public float getStep()
        {
            return myStep;
        }

        /// <summary>
        /// With animate false the value is stored and shown as given, with no clamping or change
        /// delegate. With animate true, updateValue overwrites the text after normalising.
        /// </summary>
        public void setValue(float value, bool animate = true)
        {
            myValue = value;
            myValueText.setTextAsIs(myValue.roundXdigits(myRoundValue).ToString());
            if (animate)
            {
                updateValue();
            }

            layout();
        }

        public float getValue()
        {
            return myValue;
        }

        /// <summary>
        /// isCycle is not written here, although _unSerializeImpl reads it.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("step", myStep);
            serializer.add("maxValue", myMaxValue);
            serializer.add("minValue", myMinValue);
            serializer.add("wheelEnabled", IsWheelEnabled);
            serializer.add("roundDigits", myRoundValue);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // Base is told not to call onCreated, so it runs once below with the restored fields.
            base._unSerializeImpl(serializer, false);

            myStep = serializer.getFloat("step", 1f);
            myMaxValue = serializer.getFloat("maxValue", float.MaxValue);
            myMinValue = serializer.getFloat("minValue", float.MinValue);
            IsWheelEnabled = serializer.getBool("wheelEnabled", true);
            myIsCycle = serializer.getBool("isCycle");
            myRoundValue = serializer.getInt("roundDigits", 1);

            if (callOnCreate)
            {
                onCreated();
            }
        }

        /// <summary>
        /// Ignored while typing. Each wheel unit moves ten steps, so step 0.5 and wheel 0.1 give
        /// +0.5. setValue with animate true then clamps the result.
        /// </summary>
        protected override void onMouseWheel(float wheel)
        {
            if (!myIsInputMode && IsWheelEnabled && wheel != 0)
            {
                setValue(myValue + myStep * wheel * 10f);
            }
        }

        public delegate void OnValueChangeDelegate(float value);

        public delegate float OnValueUpdateDelegate(float value);
    }

    /// <summary>
    /// Spin control whose parts come from a window layout file named by myWindowPath, found by
    /// child name after loading.
    /// </summary>
    public class NISpinControl : BaseObject
    {
        private float myStep = 1f;
        private float myMaxValue = float.MaxValue;
        private float myMinValue = float.MinValue;
        private int myRoundValue = 1;
        /// <summary>
        /// Layout loaded in onCreated; set by setupWindowPath or read from serialized data.
        /// </summary>
        private Str myWindowPath;
        private UIWindowBaseObject mySpinControl;
        private TextObjectTMP myValueText;
        private SpriteObject mySpinBack;
        private float myValue;
        private bool myIsInputMode;
        private bool myIsCycle;
        private OnValueChangeDelegate myValueChangeDelegate;
        private OnValueUpdateDelegate myValueUpdateDelegate;
        private NIButton myDropdownButtonUp;
        private NIButton myDropdownButtonDown;
        private InputFieldObject mySpinInputField;
        private IListenerHolder myClickEventListener;
        public bool IsWheelEnabled = true;

        protected override void onCreated()
        {
            // Window is created, filled from the layout and attached before any child lookups,
            // which depend on its contents.
            mySpinControl = Game2.Windows.createAsControl<UIWindowBaseObject>("spinControl");
            mySpinControl.loadFromFile(myWindowPath);
            addChild(mySpinControl);

            // Children are found by the names "Text", "SpinButtonDown", "SpinButtonUp", "SpinBack"
            // and "SpinInputField". The buttons and input field are null-checked; the text is used
            // unchecked by updateValue and setValue.
            myValueText = getChildByName<TextObjectTMP>("Text"); // get TextObject
            myDropdownButtonDown = getChildByName<NIButton>("SpinButtonDown");
            if (myDropdownButtonDown != null)
            {
                myDropdownButtonDown.addListener(delegate
                {
                    myValue -= myStep;
                    updateValue();
                });
            }

            myDropdownButtonUp = getChildByName<NIButton>("SpinButtonUp");
            if (myDropdownButtonUp != null)
            {
                myDropdownButtonUp.addListener(delegate
                {
                    myValue += myStep;
                    updateValue();
                });
            }

            mySpinBack = getChildByName<SpriteObject>("SpinBack"); // get SpriteObject
            // Every left click anywhere reaches this listener. It opens input mode only when
            // SpinBack exists and the mouse is over this control; otherwise it leaves input mode,
            // so clicking elsewhere commits typed text.
            myClickEventListener = listenEvents<MouseClickEvent>(delegate(MouseClickEvent evt)
            {
                if (evt.isLeftButtonClick)
                {
                    setInputMode(mySpinBack != null && isMouseHovered());
                }
            });

            listenEvents<KeyDownEvent>(delegate(KeyDownEvent evt)
            {
                if (evt.myKeyCode == KeyCode.KeypadEnter || evt.myKeyCode == KeyCode.Return)
                {
                    setInputMode(false);
                }
            });

            if (IsWheelEnabled)
            {
                IsWheelEnabled = false;
                addOnRaycastEnterDelegate(delegate { IsWheelEnabled = true; });
                addOnRaycastLeaveDelegate(delegate { IsWheelEnabled = false; });
            }

            mySpinInputField = getChildByName<InputFieldObject>("SpinInputField");
            if (mySpinInputField != null)
            {
                mySpinInputField.setActive(false);
            }

            // The hover collider is taken from SpinBack's BoxCollider.
            registerHoverCollider(TransformUtils.getComponent<BoxCollider>(mySpinBack));
            registerForUpdates();
        }

        /// <summary>
        /// While typing, held Enter keys are also polled each frame; together with the KeyDownEvent
        /// listener this can ask twice, and the second setInputMode(false) is a no-op.
        /// </summary>
        protected override void onUpdateEvent()
        {
            if (myIsInputMode)
            {
                if (Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.Return))
                {
                    setInputMode(false);
                }
            }
            base.onUpdateEvent();
        }

        /// <summary>
        /// Read-only removes the click listener, so clicks no longer toggle input mode, and hides
        /// the buttons. Turning it off restores the same listener onCreated adds, once only, and
        /// shows the buttons.
        /// </summary>
        public void setReadOnly(bool value = true)
        {
            if (value)
            {
                if (myClickEventListener != null)
                {
                    myClickEventListener.unlisten();
                    myClickEventListener = null;
                }

                myDropdownButtonDown.setActive(false);
                myDropdownButtonUp.setActive(false);
            }
            else
            {
                if (myClickEventListener == null)
                {
                    myClickEventListener = listenEvents<MouseClickEvent>(delegate(MouseClickEvent evt)
                    {
                        if (evt.isLeftButtonClick)
                        {
                            setInputMode(mySpinBack != null && isMouseHovered());
                        }
                    });
                }

                myDropdownButtonDown.setActive(true);
                myDropdownButtonUp.setActive(true);
            }
        }

        public void setInputMode(bool isInputMode)
        {
            if (mySpinInputField != null && myIsInputMode != isInputMode)
            {
                if (isInputMode)
                {
                    mySpinInputField.setText(myValue.ToString());
                }
                else
                {
                    NIMathUtils.TryParse(mySpinInputField.getText().Replace(",", "."), out float n);
                    setValue(n);
                }

                mySpinInputField.setActive(isInputMode);
                myIsInputMode = isInputMode;
            }
        }

        public void setOnValueChangeDelegate(OnValueChangeDelegate valueChangeDelegate)
        {
            myValueChangeDelegate = valueChangeDelegate;
        }
        public void setOnValueUpdateDelegate(OnValueUpdateDelegate valueUpdateDelegate)
        {
            myValueUpdateDelegate = valueUpdateDelegate;
        }

        public void setRoundValue(int value)
        {
            myRoundValue = value;
        }
        /// <summary>
        /// Same wrap-or-clamp rules as NISpinControlTemp.updateValue, without calling layout().
        /// </summary>
        private void updateValue()
        {
            if (myValueUpdateDelegate != null)
            {
                myValue = myValueUpdateDelegate(myValue);
            }
            else if (myIsCycle)
            {
                if (myValue > myMaxValue)
                {
                    myValue = myMinValue;
                }
                else if (myValue < myMinValue)
                {
                    myValue = myMaxValue;
                }
                myValue = Mathf.Clamp(myValue, myMinValue, myMaxValue);
            }
            else
            {
                myValue = Mathf.Clamp(myValue, myMinValue, myMaxValue);
            }

            myValueText.setTextAsIs(myValue.roundXdigits(myRoundValue).ToString());

            if (myValueChangeDelegate != null)
            {
                myValueChangeDelegate(myValue);
            }
        }

        /// <summary>
        /// Stores the path and then builds everything through onCreated, which needs the path to
        /// load the layout.
        /// </summary>
        public void setupWindowPath(Str windowPath)
        {
            myWindowPath = windowPath;
            onCreated();
        }

        /// <summary>
        /// Keeps min no greater than max by raising max, then renormalises the current value.
        /// </summary>
        public void setMinValue(float value)
        {
            myMinValue = value;
            if (myMaxValue < myMinValue)
            {
                myMaxValue = myMinValue;
            }

            updateValue();
        }

        /// <summary>
        /// With isUpdateValue false only the bounds change, so the current value may sit outside
        /// them until the next updateValue.
        /// </summary>
        public void setMaxValue(float value, bool isUpdateValue = true)
        {
            myMaxValue = value;
            if (myMaxValue < myMinValue)
            {
                myMinValue = myMaxValue;
            }

            if (isUpdateValue)
            {
                updateValue();
            }
        }

        public void setStep(float value)
        {
            myStep = value;
        }

        public float getMinValue()
        {
            return myMinValue;
        }

        public float getMaxValue()
        {
            return myMaxValue;
        }

        public float getStep()
        {
            return myStep;
        }

        /// <summary>
        /// With animate false the value is shown as given, unclamped and without the change
        /// delegate.
        /// </summary>
        public void setValue(float value, bool animate = true)
        {
            myValue = value;
            myValueText.setTextAsIs(myValue.roundXdigits(myRoundValue).ToString());
            if (animate)
            {
                updateValue();
            }
        }

        public float getValue()
        {
            return myValue;
        }

        /// <summary>
        /// Path is written through .String, so myWindowPath must already be set when serializing.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("windowPath", myWindowPath.String);
            serializer.add("step", myStep);
            serializer.add("maxValue", myMaxValue);
            serializer.add("minValue", myMinValue);
            serializer.add("wheelEnabled", IsWheelEnabled);
            serializer.add("roundDigits", myRoundValue);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            base._unSerializeImpl(serializer, false);

            // Path is restored before onCreated, which loads the layout from it.
            myWindowPath = serializer.getStr("windowPath");
            myStep = serializer.getFloat("step", 1f);
            myMaxValue = serializer.getFloat("maxValue", float.MaxValue);
            myMinValue = serializer.getFloat("minValue", float.MinValue);
            IsWheelEnabled = serializer.getBool("wheelEnabled", true);
            // Read here but not written by serialize; present only if the stored data already has
            // the key.
            myIsCycle = serializer.getBool("isCycle");
            myRoundValue = serializer.getInt("roundDigits", 1);

            if (callOnCreate)
            {
                onCreated();
            }
        }

        /// <summary>
        /// Same wheel rule as NISpinControlTemp: ten steps per wheel unit, off while typing,
        /// clamped through setValue.
        /// </summary>
        protected override void onMouseWheel(float wheel)
        {
            if (!myIsInputMode && IsWheelEnabled && wheel != 0)
            {
                setValue(myValue + myStep * wheel * 10f);
            }
        }

        public delegate void OnValueChangeDelegate(float value);

        public delegate float OnValueUpdateDelegate(float value);
    }
}
