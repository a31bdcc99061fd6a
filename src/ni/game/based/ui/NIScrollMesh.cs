using Application;
using Callbacks;
using UnityEngine;

namespace ni.game.based.ui
{
    /// <summary>
    /// The mesh slider. Its own mesh is the track (without a mesh, a box of the collider size
    /// centred on it); its first NIButtonBaseMesh child is the thumb ("control button"). Pressing
    /// the track jumps the thumb there, dragging moves it: the change delegate is told on every
    /// change, the change-completed delegate when the mouse is released. Its child "scrollProgress"
    /// (an NIProgressbarMesh) is filled by the window that uses it.
    /// </summary>
    public class NIScrollMesh : ni.ui.NIContainerMesh
    {
        private ScrollThumbDriver myDriver;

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
            BaseObject thumb = null;
            forEachChildren<NIButtonBaseMesh>((BaseObject child) =>
            {
                thumb = child;
                return false;
            }, true);
            if (thumb != null)
            {
                // the thumb is dragged, not clicked: it must not disable itself after a release
                ((NIButtonBaseMesh)thumb).setBlockRepeatedClick(false);
            }
            getDriver().setThumb(thumb);
        }

        private Bounds getTrackBounds()
        {
            if (myMeshAnimator != null)
            {
                Bounds frame = myMeshAnimator.calculateFrameAABB();
                Vector3 offset = myMeshAnimator.transform.localPosition;
                return new Bounds(frame.center + new Vector3(offset.x, offset.y, 0f), frame.size);
            }
            return new Bounds(Vector3.zero, new Vector3(myColliderWidth, myColliderHeight, 0f));
        }

        public void setPercentage(float percentage)
        {
            getDriver().setPercentage(percentage);
        }

        public float getPercentage()
        {
            return getDriver().getPercentage();
        }

        public bool isDragged()
        {
            return getDriver().isDragged();
        }

        public void setChangeScrollDelegate(Callback changeScrollDelegate)
        {
            getDriver().myChangeScrollDelegate = changeScrollDelegate;
        }

        public void setChangeCompletedScrollDelegate(Callback changeCompletedScrollDelegate)
        {
            getDriver().myChangeCompletedScrollDelegate = changeCompletedScrollDelegate;
        }

        /// <summary>Shows or hides the thumb.</summary>
        public void showControlButton(bool show)
        {
            BaseObject thumb = getDriver().getThumb();
            if (thumb != null)
            {
                thumb.setActive(show);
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
