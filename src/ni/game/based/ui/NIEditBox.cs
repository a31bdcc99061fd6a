/*
 * Shows a text value and swaps in an input field for editing it. onCreated loads the layout from
 * myWindowPath and finds the Text label, the SpinBack background and the optional SpinInputField.
 * It then listens for left clicks and Enter. A left click while hovered enters input mode, which
 * copies the value into the field and focuses it. A left click elsewhere or Enter leaves input
 * mode, which commits the field text through setValue with callbacks. Scale values read during
 * deserialization are applied to the background when onCreated runs.
 */
using System;
using Application;
using Callbacks;
using ni.events;
using ni.game.based.text;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ni.game.based.ui
{
    public class NIEditBox : BaseObject
    {
        public delegate void OnValueChangeDelegate(string value);
        public delegate string OnValueUpdateDelegate(string value);

        // HACK: for scale sprite in editor
        float scaleX = 1f;
        /// <summary>
        /// The default of 1 leaves the background at unit scale; onCreated applies both values
        /// together.
        /// </summary>
        float scaleY = 1f;

        Str myWindowPath;

        UIWindowBaseObject myEditBox;
        TextObjectTMP myValueText;
        SpriteObject mySpinBack;

        /// <summary>
        /// The committed value. It can differ from the label when the update delegate rewrites it.
        /// </summary>
        string myValue;

        /// <summary>
        /// Whether the input field is showing; it changes only when the field exists.
        /// </summary>
        bool myIsInputMode;

        OnValueChangeDelegate myValueChangeDelegate;
        OnValueUpdateDelegate myValueUpdateDelegate;

        InputFieldObject mySpinInputField;

        IListenerHolder myClickEventListener = null;

		/// <summary>
		/// Set during deserialization; decides whether scaleX and scaleY are applied.
		/// </summary>
		bool isScaleChanged = false;

        protected override void onCreated()
        {
            myEditBox = Game2.Windows.createAsControl<UIWindowBaseObject>("spinControl");
            myEditBox.loadFromFile(myWindowPath);
            addChild(myEditBox, default(Vector3), false);

            myValueText = getChildByName<TextObjectTMP>("Text");
            mySpinBack = getChildByName<SpriteObject>("SpinBack");

            // Every left click, wherever it lands, decides the mode again: over this control it
            // enters input mode, elsewhere it leaves and commits.
            myClickEventListener = listenEvents<MouseClickEvent>((MouseClickEvent evt)=>
            {
                if(evt.isLeftButtonClick) setInputMode(mySpinBack != null && isMouseHovered());
            });
            // Enter is also polled in onUpdateEvent; setInputMode ignores the second request
            // because the mode has already changed.
            listenEvents<KeyDownEvent>((KeyDownEvent evt)=>
            {
                if(evt.myKeyCode == KeyCode.KeypadEnter || evt.myKeyCode == KeyCode.Return)
                {
                    setInputMode(false);
                }
            });
            mySpinInputField = getChildByName<InputFieldObject>("SpinInputField");
            // The field starts hidden, matching myIsInputMode being false.
            if(mySpinInputField != null) mySpinInputField.setActive(false);

			// change scale only if setup in editor
			if( isScaleChanged )
			{
				TransformUtils.Set(mySpinBack.transform, new Vector3(scaleX, scaleY, 1));
			}

            // Hover tracking uses the background's box collider.
            registerHoverCollider(TransformUtils.getComponent<BoxCollider>(mySpinBack), null);
            registerForUpdates();
        }

        /// <summary>
        /// Read-only removes only the click listener, so Enter can still end an edit already in
        /// progress.
        /// </summary>
        public void setReadOnly(bool value = true)
        {
            if(value)
            {
                if(myClickEventListener != null)
                {
                    myClickEventListener.unlisten();
                    myClickEventListener = null;
                }
            } 
            else
            {
                if(myClickEventListener == null)
                {
                    myClickEventListener = listenEvents<MouseClickEvent>((MouseClickEvent evt)=>
                    {
                        if(evt.isLeftButtonClick) setInputMode(mySpinBack != null && isMouseHovered());
                    });
                }
            }
        }

        public void setInputMode(bool isInputMode)
        {
            // Asking for the current mode does nothing, so the text is committed once per edit.
            if(mySpinInputField != null && myIsInputMode != isInputMode)
            {
                if(isInputMode)
                {
                    mySpinInputField.setText(myValue);
                    mySpinInputField.setFocus();
                }
                else
                {
                    // Leaving input mode commits the field text with callbacks before the field is
                    // hidden.
                    setValue(mySpinInputField.getText(), true);
                }
                mySpinInputField.setActive(isInputMode);
                myIsInputMode = isInputMode;
            }
        }

        protected override void onUpdateEvent()
        {
            if(myIsInputMode)
            {
                if(Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.Return))
                {
                    setInputMode(false);
                }
            }

            base.onUpdateEvent();
        }

        public void setOnValueChangeDelegate(OnValueChangeDelegate valueChangeDelegate)
        {
            myValueChangeDelegate = valueChangeDelegate;
        }

        public void setOnValueUpdateDelegate(OnValueUpdateDelegate valueUpdateDelegate)
        {
            myValueUpdateDelegate = valueUpdateDelegate;
        }
        
        public void setOnValueChangedDelegate( Callback onValueChangedDelegate )
        {
            // Forwarded to the input field, so SpinInputField must exist.
            mySpinInputField.setOnValueChangedDelegate( onValueChangedDelegate );
        }

        public void setupWindowPath(Str windowPath)
        {
            myWindowPath = windowPath;
            // Sets the layout and then builds the control by calling onCreated.
            onCreated();
        }

        public void setValue(string value, bool animate = true)
        {
            // The comparison is made before assigning, so the change delegate fires only for a new
            // value; setting the same text twice fires it once.
            bool isValueChanged = myValue != value;

            myValue = value;
            myValueText.setTextAsIs(myValue);

            // With animate false, the value and label change without any delegate running.
            if(animate)
            {
                // The rewritten value is stored, but the label keeps the text set above.
                if(myValueUpdateDelegate != null)
                    myValue = myValueUpdateDelegate(myValue);
                if(isValueChanged && myValueChangeDelegate != null)
                    myValueChangeDelegate(myValue);
            }
        }

        public string getValue()
        {
            return myValue;
        }

        public string getValueFromNativeField()
        {
            // Reads the live field text, which may not be committed yet.
            return mySpinInputField.getText();
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("windowPath", myWindowPath.String);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            base._unSerializeImpl(serializer, false);

            myWindowPath = serializer.getStr("windowPath");

            // _getFloat writes into the field, defaulting to 1, and its result is stored in
            // isScaleChanged.
            isScaleChanged = serializer._getFloat("scaleX", out scaleX, 1f);
            isScaleChanged = serializer._getFloat("scaleY", out scaleY, 1f);
            
            if(callOnCreate) onCreated();
        }
    }
}
