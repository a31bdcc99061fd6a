using System;
using Application;
using Callbacks;
using UnityEngine;

namespace ni.game.based.ui
{
    /// <summary>
    /// The slider logic shared by NIScrollMesh and NIScroll: a thumb moved along the track of its
    /// owner (horizontally, or vertically when the track is taller than wide). Percentage 0 is the
    /// left (bottom) end of the track, 1 the right (top) end.
    /// </summary>
    internal sealed class ScrollThumbDriver
    {
        private readonly BaseObject myOwner;
        private readonly Func<Bounds> myTrackBounds;
        private BaseObject myThumb;
        private float myPercentage;
        private bool myIsDragged;
        private float myGrabOffset;

        public Callback myChangeScrollDelegate;
        public Callback myChangeCompletedScrollDelegate;

        /// <param name="trackBounds">the track, in the owner's local space.</param>
        public ScrollThumbDriver(BaseObject owner, Func<Bounds> trackBounds)
        {
            myOwner = owner;
            myTrackBounds = trackBounds;
        }

        public BaseObject getThumb()
        {
            return myThumb;
        }

        /// <summary>The thumb's mouse events are handed to the owner too, so dragging it drives the slider.</summary>
        public void setThumb(BaseObject thumb)
        {
            myThumb = thumb;
            if (myThumb != null)
            {
                myThumb.setWindowEventsHandler(myOwner);
            }
            placeThumb();
        }

        public float getPercentage()
        {
            return myPercentage;
        }

        public bool isDragged()
        {
            return myIsDragged;
        }

        /// <summary>Moves the thumb; the change delegate is told when the percentage changed.</summary>
        public void setPercentage(float percentage)
        {
            percentage = Mathf.Clamp01(percentage);
            bool changed = percentage != myPercentage;
            myPercentage = percentage;
            placeThumb();
            if (changed && myChangeScrollDelegate != null)
            {
                myChangeScrollDelegate();
            }
        }

        /// <summary>Mouse pressed on the thumb (grab it) or on the track (jump the thumb there).</summary>
        public void press(Vector3 mouseScreenPoint)
        {
            if (myIsDragged)
            {
                // the same press, seen late by the track when the dragged thumb leaves the mouse: keep the grab
                return;
            }
            myIsDragged = true;
            float mouseAxis = getAxisPosition(mouseScreenPoint);
            if (myThumb != null && myThumb.isMouseHovered())
            {
                myGrabOffset = mouseAxis - getAxisPositionFromPercentage(myPercentage);
            }
            else
            {
                myGrabOffset = 0f;
                setPercentage(getPercentageFromAxisPosition(mouseAxis));
            }
        }

        public void drag(Vector3 mouseScreenPoint)
        {
            if (!myIsDragged)
            {
                return;
            }
            setPercentage(getPercentageFromAxisPosition(getAxisPosition(mouseScreenPoint) - myGrabOffset));
        }

        /// <summary>Mouse released: the change-completed delegate is told once per press.</summary>
        public void release()
        {
            if (!myIsDragged)
            {
                return;
            }
            myIsDragged = false;
            if (myChangeCompletedScrollDelegate != null)
            {
                myChangeCompletedScrollDelegate();
            }
        }

        private bool isVertical()
        {
            Vector3 size = myTrackBounds().size;
            return size.y > size.x;
        }

        private float getTrackMin()
        {
            Bounds bounds = myTrackBounds();
            return isVertical() ? bounds.min.y : bounds.min.x;
        }

        private float getTrackMax()
        {
            Bounds bounds = myTrackBounds();
            return isVertical() ? bounds.max.y : bounds.max.x;
        }

        private float getAxisPositionFromPercentage(float percentage)
        {
            float min = getTrackMin();
            return min + (getTrackMax() - min) * percentage;
        }

        private float getPercentageFromAxisPosition(float position)
        {
            float min = getTrackMin();
            float length = getTrackMax() - min;
            if (length <= 0f)
            {
                return 0f;
            }
            return Mathf.Clamp01((position - min) / length);
        }

        /// <summary>The mouse position along the track axis, in the owner's local space.</summary>
        private float getAxisPosition(Vector3 mouseScreenPoint)
        {
            Vector3 world = Game2.GameCamera().ScreenToWorldPoint(mouseScreenPoint);
            Vector3 local = myOwner.transform.InverseTransformPoint(world);
            return isVertical() ? local.y : local.x;
        }

        private void placeThumb()
        {
            if (myThumb == null || !myThumb.isAlive())
            {
                return;
            }
            Transform ownerTransform = myOwner.transform;
            Transform thumbTransform = myThumb.transform;
            Vector3 inOwner = ownerTransform.InverseTransformPoint(thumbTransform.position);
            float axis = getAxisPositionFromPercentage(myPercentage);
            if (isVertical())
            {
                inOwner.y = axis;
            }
            else
            {
                inOwner.x = axis;
            }
            thumbTransform.position = ownerTransform.TransformPoint(inOwner);
            myThumb.TransformDataComponent.SetPosition(thumbTransform.localPosition);
        }
    }
}
