/*
 * Implements the shared state machine, input handling and click dispatch for clickable controls. A
 * mouse down over the button's own topmost collider records a press and enters down. A mouse up
 * over it after such a press, or the configured key during updates, schedules a click job on the
 * update loop after myTimeBetweenClicksInMilliseconds. The job runs through WindowEvent.btnClick,
 * calls onBeforeClick and the registered listeners, then fires action events. Subclasses react to
 * state changes through onSetState. Enabling maps to the up or disabled state and toggles the
 * collider, and a pending job is cancelled on destroy.
 */
using System;
using Application;
using Callbacks;
using ni.events;
using ni.game.gameresources.events;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Object = UnityEngine.Object;


namespace ni.game.based.ui
{
    public class NIButtonBase : DEAD_NIContainer
    {
        /// <summary>
        /// The button passes itself to the handler, so one handler can serve several buttons.
        /// </summary>
        public delegate void onButtonPressed(NIButtonBase self);

        /// <summary>
        /// Starts at none, so the first setState to a real state always reaches onSetState.
        /// </summary>
        [SerializeField] private NIButtonStates myCurrentState = NIButtonStates.none;

        public NIButtonStates getCurrentState()
        {
            return myCurrentState;
        }

        /// <summary>
        /// Holds one pending click job. Scheduling a new click cancels one still waiting, so clicks
        /// inside the delay window produce a single action.
        /// </summary>
        Job myButtonPressedJob;

        private bool myEnabled = true;

        protected Str myHoverSound;
        protected Str myClickSound;

        /// <summary>
        /// When not empty, a click fires an ActionEvent with this name; it is serialized as
        /// buttonAction.
        /// </summary>
        public string BUTTON_ACTION = string.Empty;

        private onButtonPressed myActionDelegate;

        /// <summary>
        /// When set, each click or key press disables the button, so it acts once until
        /// setEnabled(true) is called.
        /// </summary>
        public bool myBlockRepeatedClick = false;
        public KeyCode myKeyCode;
        /// <summary>
        /// Delay passed to executeWithDelay before the click actions run.
        /// </summary>
        public int myTimeBetweenClicksInMilliseconds = 0;

        public void setBlockRepeatedClick(bool blockRepeatedClick) { myBlockRepeatedClick = blockRepeatedClick; }

        public void setTimeBetweenClicks(int timeInMilliseconds) { myTimeBetweenClicksInMilliseconds = timeInMilliseconds; }

        public void addListener(onButtonPressed handler)
        {
            myActionDelegate += handler;
        }

        public void removeListener(onButtonPressed handler)
        {
            myActionDelegate -= handler;
        }

        public void removeAllListeners()
        {
            // Drops every handler, including those added by other owners.
            myActionDelegate = null;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("buttonAction", BUTTON_ACTION);
            // Optional fields are written only when they differ from their defaults.
            if(!Str.isNullOrEmpty(myHoverSound)) serializer.add("hoverSound", myHoverSound);
            if(!Str.isNullOrEmpty(myClickSound)) serializer.add("clickSound", myClickSound);
            if(myBlockRepeatedClick) serializer.add("myBlockRepeatedClick", myBlockRepeatedClick);
            if (myKeyCode != KeyCode.None)
                serializer.add("myKeyCode", SerializerHelper.stringFromKeyCode(myKeyCode));
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // false keeps the base from calling onCreated; this class calls it once, after its own
            // fields are read.
            base._unSerializeImpl(serializer, false);

            BUTTON_ACTION = serializer.getString("buttonAction", "");
            myHoverSound = serializer.getStr("hoverSound");
            myClickSound = serializer.getStr("clickSound");
            myBlockRepeatedClick = serializer.getBool("myBlockRepeatedClick", false);
            myKeyCode = SerializerHelper.keyCodeFromString(serializer.getString("myKeyCode", string.Empty));
            
            if(callOnCreate) onCreated();

            // Cancels a click job still waiting when the button is destroyed, so its closure does
            // not run afterwards.
            addDestroyHandler(() =>
            {
                if(myButtonPressedJob != null)
                {
                    Game2.UpdateLoop.cancelJob(myButtonPressedJob);
                }
            }, null);
        }

        public override void setEnabled(bool isEnabled)
        {
            // Only a real change of myEnabled moves the state: up on enable, disabled on disable.
            if(myEnabled != isEnabled)
            {
                myEnabled = isEnabled;
                setState(isEnabled ? NIButtonStates.up : NIButtonStates.disabled);
            }

            // нужно так как в активном состоянии могут submouseup-ы
            if(!myEnabled && getCurrentState() != NIButtonStates.disabled)
                setState(NIButtonStates.disabled);

            // The collider follows the enabled flag on every call, even when nothing changed.
            setColliderEnabled(myEnabled);
        }

        public override bool isEnabled()
        {
            return myEnabled;
        }

        public bool isHovered()
        {
            return myCurrentState == NIButtonStates.hover;
        }

        public bool isPressed()
        {
            return myCurrentState == NIButtonStates.down;
        }


        /// <summary>
        /// Subclass hook, called by setState with the old and new state after myCurrentState has
        /// been updated.
        /// </summary>
        protected virtual void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
           
        }

        /// <summary>
        /// Subclass hook, run inside the click job before the listeners and events.
        /// </summary>
        protected virtual void onBeforeClick()
        {

        }

        protected void setState(NIButtonStates state)
        {
            if(myCurrentState != state)
            {
                NIButtonStates prevState = myCurrentState;
                myCurrentState = state;
                onSetState(prevState, myCurrentState);
            }
        }

        private void processKeyboard()
        {
            // Polled on every update. With myBlockRepeatedClick the button disables itself at
            // once, so on later frames this returns early and a held key cannot queue a second
            // click.
            if(!myEnabled) return;

            if(myKeyCode != KeyCode.None)
            {
                if(Game2.Windows.isKeyPressed(myKeyCode))
                {
                    if(myBlockRepeatedClick)
                    {
                        setEnabled(false);
                    }
                    createClickJob();
                }    
            }
        }

        /// <summary>
        /// The keyboard is polled before the base update runs.
        /// </summary>
        protected override void onUpdateEvent()
        {
            processKeyboard();
            base.onUpdateEvent();
        }

        /// <summary>
        /// Set by a mouse down on this button and consumed by the next mouse up, so only a press
        /// that started here can click.
        /// </summary>
        bool myWasDown;

        protected override void onMouseUp(bool isRButton = false)
        {
            if(isRButton) return;

            // The press is forgotten before the enabled and collision checks. A release away from
            // the button still clears it, so no click follows.
            bool wasDown = myWasDown;
            myWasDown = false;

            // This button's collider must be the topmost hit, so only the frontmost of overlapping
            // controls reacts.
            if(!myEnabled || Game2.Windows.getTopCollision().collider != getCollider())
                return;

            if(wasDown)
            {
                createClickJob();
            }

            // A release over the button leaves it hovered, because the pointer is still on it.
            setState(NIButtonStates.hover);
        }

        void createClickJob()
        {
            // The name is captured now, outside the delayed closure, for the buttonClick:<name>
            // event.
            var fullname = getFullnameAsWindowControl();

            if(myButtonPressedJob != null) Game2.UpdateLoop.cancelJob(myButtonPressedJob);
            myButtonPressedJob = Game2.UpdateLoop.executeWithDelay(myTimeBetweenClicksInMilliseconds, () =>
            {
                WindowEvent.btnClick(this, () =>
                {
                    Game2.GetInfoLog(LogCategories.Player)?.print("blue", "button action name: " + BUTTON_ACTION + " type: " + GetType());

                    // Mouse clicks do not disable the button when the job is scheduled, so the
                    // block flag is applied here when the job runs.
                    if(myBlockRepeatedClick)
                    {
                        setEnabled(false);
                    }
                    // Order: onBeforeClick, listeners, the named action, then buttonClick:Any and
                    // buttonClick:<fullname>.
                    onBeforeClick();
                    myActionDelegate?.Invoke(this);
                    if(!string.IsNullOrEmpty(BUTTON_ACTION))
                    {
                        Game2.Events.fireEvent(new ActionEvent(BUTTON_ACTION, this));
                    }
                    Game2.Events.fireEvent(new ActionEvent("buttonClick:Any", this));
                    Game2.Events.fireEvent(new ActionEvent("buttonClick:" + fullname, this));
                });

            }, "Button pressed", false, 0);
        }

        protected override void onMouseDown(bool isRButton = false)
        {
            if(isRButton) return;

            // Same topmost-collider rule as on mouse up. A press on a covered or disabled button
            // is not recorded.
            if(!myEnabled || Game2.Windows.getTopCollision().collider != getCollider())
                return;
                    
            myWasDown = true;
            setState(NIButtonStates.down);
        }

        protected override void onHoverEnter()
        {
            // Disabled buttons ignore hover, so they stay in the disabled state.
            if(!myEnabled) return;
            setState(NIButtonStates.hover);
        }

        protected override void onHoverLeave()
        {
            if(!myEnabled) return;
            setState(NIButtonStates.up);
        }
    }
}
