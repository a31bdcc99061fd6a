using Application;
using ni.serialization;
using UnityEngine;

namespace ni.game.based.ui
{
    /// <summary>
    /// A scrollable list area: a visible window of myWindowWidth x myWindowHeight (centred on the
    /// object) showing a vertical strip of grid items (getContentContainer()). The content is moved
    /// by setContentPosition (0 = top, 1 = bottom) and by the mouse wheel over the area while the
    /// wheel is enabled; items fully outside the area are deactivated.
    /// </summary>
    public class NISlideAreaNew : BaseObject
    {
        private const float WheelScrollSpeed = 10f;
        private const float ContentZ = -0.01f;

        private NIGridLayout myContent;
        private float myAreaWidth = 1f;
        private float myAreaHeight = 1f;
        private float myContentOffset;
        private bool myWheelEnabled = true;

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            base._unSerializeImpl(serializer, false);
            myAreaWidth = serializer.getFloat("myWindowWidth", 1f);
            myAreaHeight = serializer.getFloat("myWindowHeight", 1f);
            if (callOnCreate)
            {
                onCreated();
            }
        }

        protected override void onCreated()
        {
            base.onCreated();
            getContent();
            registerForUpdates();
        }

        public IGridLayout getContentContainer()
        {
            return getContent();
        }

        /// <summary>Removes all items and scrolls back to the top.</summary>
        public void resetContent()
        {
            myContentOffset = 0f;
            getContent().clearItems();
        }

        /// <summary>Scrolls to a share of the scroll range: 0 shows the top of the content, 1 its bottom.</summary>
        public void setContentPosition(float position)
        {
            myContentOffset = Mathf.Clamp01(position) * getScrollRange();
            placeContent();
        }

        public void setWheelEnabled(bool wheelEnabled)
        {
            myWheelEnabled = wheelEnabled;
        }

        protected override void onUpdateEvent()
        {
            base.onUpdateEvent();
            if (!myWheelEnabled)
            {
                return;
            }
            float wheel = Game2.Windows.getScrollWheelInput();
            if (wheel == 0f || getScrollRange() <= 0f || !isMouseOverArea() || !isWindowAccessibleForEvents())
            {
                return;
            }
            myContentOffset = Mathf.Clamp(myContentOffset - wheel * WheelScrollSpeed, 0f, getScrollRange());
            placeContent();
        }

        private NIGridLayout getContent()
        {
            if (myContent == null)
            {
                myContent = createObject<NIGridLayout>(null, true);
                myContent.name = "content";
                myContent.setAreaWidth(myAreaWidth);
                myContent.setContentChangedDelegate(onContentChanged);
                addChild(myContent, new Vector3(-myAreaWidth / 2f, myAreaHeight / 2f, ContentZ), false);
            }
            return myContent;
        }

        private void onContentChanged()
        {
            myContentOffset = Mathf.Clamp(myContentOffset, 0f, getScrollRange());
            placeContent();
        }

        private float getScrollRange()
        {
            if (myContent == null)
            {
                return 0f;
            }
            return Mathf.Max(0f, myContent.getContentHeight() - myAreaHeight);
        }

        private void placeContent()
        {
            NIGridLayout content = getContent();
            Vector3 position = new Vector3(-myAreaWidth / 2f, myAreaHeight / 2f + myContentOffset, ContentZ);
            content.transform.localPosition = position;
            content.TransformDataComponent.SetPosition(position);
            // the area shows the band [-offset - height, -offset] of the content
            content.showItemsInBand(-myContentOffset, myAreaHeight);
        }

        private bool isMouseOverArea()
        {
            Vector3 world = Game2.GameCamera().ScreenToWorldPoint(ni.ui.WindowManager.getMousePoint());
            Vector3 local = transform.InverseTransformPoint(world);
            return Mathf.Abs(local.x) <= myAreaWidth / 2f && Mathf.Abs(local.y) <= myAreaHeight / 2f;
        }
    }
}
