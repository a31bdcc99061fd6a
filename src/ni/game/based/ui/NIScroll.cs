using Application;
using Callbacks;
using UnityEngine;

namespace ni.game.based.ui
{
    /// <summary>
    /// The sprite slider (sibling of NIButton/NICheckbox): its box (window size) is the track, its
    /// first NIButtonBase child the thumb. Works like NIScrollMesh; the mouse wheel over it moves
    /// the thumb too while the wheel is enabled.
    /// </summary>
    public class NIScroll : ni.ui.DEAD_NIContainer
    {
        private ScrollThumbDriver myDriver;
        private bool myWheelEnabled = true;

        private ScrollThumbDriver getDriver()
        {
            if (myDriver == null)
            {
                myDriver = new ScrollThumbDriver(this, getTrackBounds);
            }
            return myDriver;
        }

        protected override void onCreated()
        {
            base.onCreated();
            // the box of the window size is the track: it takes the presses and the wheel
            applyModifications();
            registerHoverCollider(getCollider());
            BaseObject thumb = null;
            forEachChildren<NIButtonBase>((BaseObject child) =>
            {
                thumb = child;
                return false;
            }, true);
            if (thumb != null)
            {
                // the thumb is dragged, not clicked: it must not disable itself after a release
                ((NIButtonBase)thumb).setBlockRepeatedClick(false);
            }
            getDriver().setThumb(thumb);
        }

        private Bounds getTrackBounds()
        {
            return new Bounds(Vector3.zero, new Vector3(getWindowWidth(), getWindowHeight(), 0f));
        }

        public void setPercentage(float percentage)
        {
            getDriver().setPercentage(percentage);
        }

        public float getPercentage()
        {
            return getDriver().getPercentage();
        }

        public void setChangeScrollDelegate(Callback changeScrollDelegate)
        {
            getDriver().myChangeScrollDelegate = changeScrollDelegate;
        }

        public bool getWheelEnabled()
        {
            return myWheelEnabled;
        }

        public void setWheelEnabled(bool wheelEnabled)
        {
            myWheelEnabled = wheelEnabled;
        }

        protected override void onMouseWheel(float wheel)
        {
            base.onMouseWheel(wheel);
            if (myWheelEnabled)
            {
                getDriver().setPercentage(getDriver().getPercentage() + wheel);
            }
        }

        protected override void onMouseDown(bool isRButton = false)
        {
            base.onMouseDown(isRButton);
            if (!isRButton)
            {
                getDriver().press(ni.ui.WindowManager.getMousePoint());
            }
        }

        protected override void onDrag(Vector3 delta, Vector3 mouse)
        {
            base.onDrag(delta, mouse);
            getDriver().drag(mouse);
        }

        protected override void onMouseUp(bool isRButton = false)
        {
            base.onMouseUp(isRButton);
            if (!isRButton)
            {
                getDriver().release();
            }
        }

        protected override void onStopDrag()
        {
            base.onStopDrag();
            getDriver().release();
        }

        protected override void onUpdateEvent()
        {
            base.onUpdateEvent();
            if (getDriver().isDragged() && !Game2.Windows.isLBPressed())
            {
                getDriver().release();
            }
        }
    }
}
