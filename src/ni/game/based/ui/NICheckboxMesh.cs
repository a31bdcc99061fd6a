/*
 * Implements a checkbox on top of NIButtonBaseMesh. The checked flag is kept here and combined
 * with the base's current state into one frame index. Each state change, check change, or mesh
 * change recomputes the frame through updateFrame.
 */
using Application;
using ni.serialization;
using ni.utils.str;

namespace ni.game.based.ui
{
    /// <summary>
    /// The mesh checkbox: a button that toggles its checked state when pressed (before its listeners
    /// get the click) and shows the frame of its state, + 4 when checked.
    /// </summary>
    public class NICheckboxMesh : NIButtonBaseMesh
    {
        private const int CheckedFrameOffset = 4;

        private bool myChecked;

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            base._unSerializeImpl(serializer, false);

            // The flag defaults to false when the key is missing, so repeated clicks are allowed.
            myBlockRepeatedClick = serializer.getBool("myBlockRepeatedClick", false);

            if (callOnCreate)
            {
                onCreated();
            }

            setState(isEnabled() ? NIButtonStates.up : NIButtonStates.disabled);
        }

        public void setChecked(bool isChecked)
        {
            myChecked = isChecked;
            updateFrame();
        }

        public bool isChecked()
        {
            return myChecked;
        }

        protected override void onBeforeClick()
        {
            // Toggling happens here, before the click reaches listeners, so they already read the
            // new isChecked value.
            setChecked(!myChecked);
            playSound(myClickSound, Configuration.GetDefaultCheckboxClickSound());
        }

        protected override void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
            // The arguments are ignored; updateFrame reads the current state and checked flag
            // itself.
            updateFrame();
        }

        public override void setMesh(Str resName)
        {
            base.setMesh(resName);
            // A new mesh starts at its own frame, so the frame for the state and check is applied
            // again.
            updateFrame();
        }

        private void updateFrame()
        {
            if (myMeshAnimator == null)
            {
                return;
            }

            int frame = (int)getCurrentState();
            if (frame < 0)
            {
                // none (-1) falls back to the up frame.
                frame = 0;
            }

            if (myChecked)
            {
                // For example, hover checked gives frame 1 + 4 = 5, and disabled checked gives 3 +
                // 4 = 7.
                frame += CheckedFrameOffset;
            }

            setFrame(frame);
        }

        protected override void onHoverEnter()
        {
            base.onHoverEnter();
            if (isEnabled())
            {
                playSound(myHoverSound, Configuration.GetDefaultCheckboxHoverSound());
            }
        }

        private static void playSound(Str ownSound, Str defaultSound)
        {
            Str sound = Str.isNullOrEmpty(ownSound) ? defaultSound : ownSound;
            if (!Str.isNullOrEmpty(sound))
            {
                Game2.GameRegistry.PlaySound(sound.String, false, 0, false);
            }
        }
    }
}
