/*
 * A mesh-drawn button that keeps a visual state from hover and mouse events and turns a completed
 * left click, or a registered keyboard shortcut, into a delayed click. An accepted mouse-down sets
 * myWasDown and the down state. A mouse-up over the same collider then calls createClickJob. That
 * method schedules a job on Game2.UpdateLoop which, through WindowEvent.btnClick, calls the
 * listeners and fires ActionEvents. Serialization stores the action name, sounds, repeat-block
 * flag and key code; unserializing restores them before onCreated so shortcut registration sees
 * the key code.
 */
using System;
using Application;
using Callbacks;
using ni.events;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ni.game.based.ui
{
    public class NIButtonBaseMesh : NIContainerMesh
    {
        /// <summary>
        /// Visual state; setMesh uses its integer value as the frame index, and only values 0 to 3
        /// are applied.
        /// </summary>
        [SerializeField] private NIButtonStates myCurrentState = NIButtonStates.none;
        
        /// <summary>
        /// Pending delayed click; createClickJob cancels it before scheduling a new one, and a
        /// destroy handler added in _unSerializeImpl cancels it on destruction.
        /// </summary>
        private Job myButtonPressedJob;
        /// <summary>
        /// Multicast delegate of click listeners, called from inside the click job;
        /// removeAllListeners drops every handler at once.
        /// </summary>
        private onButtonPressed myActionDelegate;
        private bool myEnabled = true;

        /// <summary>
        /// When true, each click disables the button before the job is scheduled, so it stays
        /// disabled until setEnabled(true); unserializing defaults it to true when the key is
        /// missing.
        /// </summary>
        public bool myBlockRepeatedClick;
        /// <summary>
        /// Action name fired as an ActionEvent on click; an empty string fires nothing extra.
        /// </summary>
        public string BUTTON_ACTION = string.Empty;
        /// <summary>
        /// Shortcut key; KeyCode.None means no shortcut is registered or unregistered.
        /// </summary>
        public KeyCode myKeyCode;
        
        /// <summary>
        /// Delay in milliseconds before the click job runs; zero by default.
        /// </summary>
        public int myTimeBetweenClicksInMilliseconds;
        protected Str myHoverSound;
        protected Str myClickSound;
        private Str myShortcutActionName;
        /// <summary>
        /// Last isActiveDeeply result, so onUpdateEvent reacts only to changes.
        /// </summary>
        private bool myWasActive;
        /// <summary>
        /// Set by an accepted left mouse-down and cleared by every left mouse-up, so a click needs
        /// both to happen over the button.
        /// </summary>
        private bool myWasDown;

        public NIButtonStates getCurrentState()
        {
            return myCurrentState;
        }

        /// <summary>
        /// Frame follows the state; for any other state value the frame left by base.setMesh stays.
        /// </summary>
        public override void setMesh(Str resName)
        {
            base.setMesh(resName);

            var buttonState = (int) myCurrentState;
            if (buttonState >= 0 && buttonState < 4)
            {
                setFrame((int) myCurrentState);
            }
        }

        public void setBlockRepeatedClick(bool blockRepeatedClick)
        {
            myBlockRepeatedClick = blockRepeatedClick;
        }

        public void setTimeBetweenClicks(int timeInMilliseconds)
        {
            myTimeBetweenClicksInMilliseconds = timeInMilliseconds;
        }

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
            myActionDelegate = null;
        }

        protected override void onCreated()
        {
            base.onCreated();

            if (myKeyCode != KeyCode.None)
            {
                // Action name is the object name followed by the key name, for example "ok" and
                // KeyCode.Return give "okReturn".
                myShortcutActionName = Str.create(name + myKeyCode);

                Game2.Shortcuts.registerShortcutCombination(myKeyCode, myShortcutActionName);
                // First delegate clicks only while enabled; second delegate allows the shortcut
                // only while the button is alive, active through its parents and its window
                // accepts events.
                Game2.Shortcuts.registerShortcutAction(myShortcutActionName, delegate
                    {
                        if (!isEnabled())
                        {
                            return;
                        }

                        createClickJob();
                    },
                    delegate
                    {
                        return isAlive() && isActiveDeeply() && isWindowAccessibleForEvents();
                    },
                    false);
            }

            // Shortcut is removed on destroy under the same key-code test that registered it.
            addDestroyHandler(delegate
                              {
                                  if (myKeyCode != KeyCode.None)
                                  {
                                      Game2.Shortcuts.unRegisterShortcutAction(myShortcutActionName);
                                  }
                              });
        }

        /// <summary>
        /// Sounds, the repeat-block flag and the key code are written only when set, so loading
        /// falls back to defaults for the rest.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("buttonAction", BUTTON_ACTION);

            if (!Str.isNullOrEmpty(myHoverSound))
            {
                serializer.add("hoverSound", myHoverSound);
            }

            if (!Str.isNullOrEmpty(myClickSound))
            {
                serializer.add("clickSound", myClickSound);
            }

            if (myBlockRepeatedClick)
            {
                serializer.add("myBlockRepeatedClick", myBlockRepeatedClick);
            }
            
            if (myKeyCode != KeyCode.None)
            {
                serializer.add("myKeyCode", SerializerHelper.stringFromKeyCode(myKeyCode));
            }
        }


        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // Base is told not to call onCreated, so it runs once below, after the button fields
            // are read.
            base._unSerializeImpl(serializer, false);

            BUTTON_ACTION = serializer.getString("buttonAction", "");
            myHoverSound = serializer.getStr("hoverSound");
            myClickSound = serializer.getStr("clickSound");
            myBlockRepeatedClick = serializer.getBool("myBlockRepeatedClick", true);
            myKeyCode = SerializerHelper.keyCodeFromString(serializer.getString("myKeyCode", string.Empty));

            if (callOnCreate)
            {
                onCreated();
            }

            // Cancels a scheduled click so it cannot fire after the button is destroyed.
            addDestroyHandler(delegate
                              {
                                  if (myButtonPressedJob != null)
                                  {
                                      Game2.UpdateLoop.cancelJob(myButtonPressedJob);
                                  }
                              });
        }

        /// <summary>
        /// State changes only when the flag actually flips; the second check puts the state back to
        /// disabled if setState moved it while disabled.
        /// </summary>
        public override void setEnabled(bool isEnabled)
        {
            if (myEnabled != isEnabled)
            {
                myEnabled = isEnabled;
                setState(isEnabled ? NIButtonStates.up : NIButtonStates.disabled);
            }

            if (!myEnabled
                && getCurrentState() != NIButtonStates.disabled)
            {
                setState(NIButtonStates.disabled);
            }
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

        protected virtual void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
        }

        protected virtual void onBeforeClick()
        {
        }

        /// <summary>
        /// onSetState runs only on a real change, with the old and new state.
        /// </summary>
        public void setState(NIButtonStates state)
        {
            if (myCurrentState != state)
            {
                var previousState = myCurrentState;
                myCurrentState = state;
                onSetState(previousState, myCurrentState);
            }
        }

        protected override void onUpdateEvent()
        {
            base.onUpdateEvent();

            // On becoming active the state resets to up or disabled; becoming inactive leaves the
            // state unchanged.
            var isActive = isActiveDeeply();

            if (myWasActive != isActive)
            {
                if (isActive)
                {
                    if (myEnabled)
                    {
                        setState(NIButtonStates.up);
                    }
                    else
                    {
                        setState(NIButtonStates.disabled);
                    }
                }

                myWasActive = isActive;
            }
        }

        protected override void onMouseUp(bool isRButton = false)
        {
            if (isRButton)
            {
                return;
            }

            // Flag is read and cleared before the early returns, so a press released elsewhere
            // never counts toward a later release.
            var wasDown = myWasDown;
            myWasDown = false;

            // Release counts only if the topmost hit collider is this button's hover collider.
            if (!myEnabled ||
                Game2.Windows.getTopCollision().collider != getHoverCollider())
            {
                return;
            }

            if (wasDown)
            {
                createClickJob();
            }

            // After a release over the button it shows hover, because the pointer is still on it.
            setState(NIButtonStates.hover);
        }

        /// <summary>
        /// Queues one click after myTimeBetweenClicksInMilliseconds; a call while a job is pending
        /// cancels that job, so rapid clicks within the delay collapse into the last one.
        /// </summary>
        public void createClickJob()
        {
            if (myBlockRepeatedClick)
            {
                setEnabled(false);
            }

            // Full name is captured now, when the click is scheduled, and used for the per-control
            // event name.
            var fullName = getFullnameAsWindowControl();

            if (myButtonPressedJob != null)
            {
                Game2.UpdateLoop.cancelJob(myButtonPressedJob);
            }

            myButtonPressedJob = Game2.UpdateLoop.addJob(myTimeBetweenClicksInMilliseconds, delegate
                {
                    // Order inside the callback: listeners, then the BUTTON_ACTION event if set,
                    // then "buttonClick:Any", then "buttonClick:" plus the full name.
                    WindowEvent.btnClick(
                        this,
                        delegate
                        {
                            Game2.GetCoreLogger(LogCategories.Player)?.self_it("blue",
                                "button action name: " + BUTTON_ACTION +
                                " type: " + GetType());
                            if (myActionDelegate != null)
                            {
                                myActionDelegate(this);
                            }

                            if (!string.IsNullOrEmpty(BUTTON_ACTION))
                            {
                                Game2.Events.fireEvent(
                                    new game.gameresources.events.ActionEvent(BUTTON_ACTION,
                                        this));
                            }

                            Game2.Events.fireEvent(
                                new game.gameresources.events.ActionEvent("buttonClick:Any", this));

                            Game2.Events.fireEvent(new game.gameresources.events.ActionEvent(
                                "buttonClick:" + fullName, this));
                        });
                },
                "Button pressed");
        }

        /// <summary>
        /// Enabled and collider checks come first; a right press then exits without touching state.
        /// </summary>
        protected override void onMouseDown(bool isRButton = false)
        {
            if (!myEnabled ||
                Game2.Windows.getTopCollision().collider != getHoverCollider())
            {
                return;
            }

            if (isRButton)
            {
                return;
            }

            myWasDown = true;
            setState(NIButtonStates.down);

            // Subclass hook, run after the state is already down.
            onBeforeClick();
        }

        public void setClickSound(Str clickSound)
        {
            myClickSound = clickSound;
        }

        /// <summary>
        /// While disabled, hover changes are ignored so the disabled look stays.
        /// </summary>
        protected override void onHoverEnter()
        {
            if (!myEnabled)
            {
                return;
            }

            setState(NIButtonStates.hover);
        }

        protected override void onHoverLeave()
        {
            if (!myEnabled)
            {
                return;
            }

            setState(NIButtonStates.up);
        }

        public delegate void onButtonPressed(NIButtonBaseMesh self);
    }
}
