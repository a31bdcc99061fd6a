/*
 * Drives a mesh button's look from the state machine of NIButtonBaseMesh. On load it runs
 * onCreated once and then starts in the up or disabled state. Each state change goes through
 * onSetState, which shows the frame of the state, moves the TextObjectTMP children down or back,
 * and then calls the delegates added with addOnSetStateDelegate. Hover, click and reactivation add
 * sounds and a state refresh on top of the base behaviour.
 */
using Application;
using ni.game.based.text;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based.ui
{
    /// <summary>
    /// The mesh button: shows the frame of its state (up 0, hover 1, down 2, disabled 3), lowers its
    /// texts a little while pressed and plays the hover and click sounds (its own, or the defaults
    /// of the Configuration).
    /// </summary>
    public class NIButtonMesh : NIButtonBaseMesh
    {
        private const float PressedTextOffset = 0.01f;

        public delegate void OnSetStateDelegate(NIButtonStates previousState, NIButtonStates currentState);

        private OnSetStateDelegate myOnSetStateDelegate;
        private bool myTextPressed;

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // The base runs with false so onCreated runs at most once, here, before the first
            // state is set.
            base._unSerializeImpl(serializer, false);

            if (callOnCreate)
            {
                onCreated();
            }

            // Without this call no frame is set until the first state change.
            setState(isEnabled() ? NIButtonStates.up : NIButtonStates.disabled);
        }

        public void addOnSetStateDelegate(OnSetStateDelegate onSetStateDelegate)
        {
            // Delegates are combined with +=, so each one added is called in turn, and none can be
            // removed.
            myOnSetStateDelegate += onSetStateDelegate;
        }

        protected override void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
            if (currentState != NIButtonStates.none)
            {
                // The none state (-1) is not a frame index, so the current frame stays as it is.
                setFrame((int)currentState);
            }

            // The flag ensures the texts move only once per press. For example, down then down
            // again shifts them once, and leaving down for any state (hover, up, disabled) shifts
            // them back by the same 0.01.
            if (!myTextPressed && currentState == NIButtonStates.down)
            {
                myTextPressed = true;
                shiftTexts(-PressedTextOffset);
            }
            else if (myTextPressed && currentState != NIButtonStates.down)
            {
                myTextPressed = false;
                shiftTexts(PressedTextOffset);
            }

            // Listeners are called after the frame and texts are updated, so they see the button
            // in its new state.
            if (myOnSetStateDelegate != null)
            {
                myOnSetStateDelegate(previousState, currentState);
            }
        }

        private void shiftTexts(float offsetY)
        {
            forEachChildren<TextObjectTMP>((BaseObject child) =>
            {
                Vector3 childPosition = child.transform.localPosition;
                child.transform.localPosition = new Vector3(childPosition.x, childPosition.y + offsetY, childPosition.z);
                // The stored transform data gets the same Y as the transform, so the texts' data
                // matches what is shown.
                child.TransformDataComponent.PosY = childPosition.y + offsetY;
                return true;
            });
        }

        protected override void onBeforeClick()
        {
            base.onBeforeClick();
            // The sound plays here without checking isEnabled, unlike the hover sound.
            playSound(myClickSound, Configuration.GetDefaultButtonClickSound());
        }

        protected override void onHoverEnter()
        {
            base.onHoverEnter();
            if (isEnabled())
            {
                playSound(myHoverSound, Configuration.GetDefaultButtonHoverSound());
            }
        }

        protected override void onSetActive(bool isActive)
        {
            base.onSetActive(isActive);

            if (isActive && isEnabled())
            {
                // When the button is shown again, the state is refreshed from where the mouse is
                // now. It is not left at what it was when hidden. A disabled button is not
                // touched.
                setState(isMouseHoveredDeeply() ? NIButtonStates.hover : NIButtonStates.up);
            }
        }

        private static void playSound(Str ownSound, Str defaultSound)
        {
            // The button's own sound wins. If it has none, the configured default is used, and if
            // that is also empty nothing plays.
            Str sound = Str.isNullOrEmpty(ownSound) ? defaultSound : ownSound;
            if (!Str.isNullOrEmpty(sound))
            {
                Game2.GameRegistry.PlaySound(sound.String, false, 0, false);
            }
        }
    }
}
