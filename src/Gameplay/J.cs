using System.Collections.Generic;
using ni.game.based;
using ni.serialization;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// A vertical list of rows inside a window of the mesh animation editor (LayerPartContainerScroll,
    /// SequenceContainerScroll): the rows stand one under the other from the top of the list, each as high as
    /// given when added. When the layout gives the list a height (myWindowHeight), only the rows inside it are
    /// shown and the mouse wheel scrolls them.
    /// </summary>
    public class J : BaseObject
    {
        /// <summary>
        /// Every row gets this same local z. It is not multiplied by the row index.
        /// </summary>
        private const float RowDepthStep = -0.0001f;

        private readonly List<BaseObject> myRows = new List<BaseObject>();
        private readonly List<float> myRowHeights = new List<float>();
        private float myViewHeight;
        private float myScroll;

        /// <summary>takes all rows out of the list (they are not destroyed)</summary>
        public void clearRows()
        {
            for (int i = 0; i < myRows.Count; i++)
            {
                detach(myRows[i]);
            }
            myRows.Clear();
            myRowHeights.Clear();
            myScroll = 0f;
        }

        /// <summary>adds a row at the bottom</summary>
        public void addRow(BaseObject item, float rowHeight)
        {
            insertRow(myRows.Count, item, rowHeight);
        }

        /// <summary>the place of a row in the list (-1 when not in it)</summary>
        public int indexOfRow(BaseObject item)
        {
            return myRows.IndexOf(item);
        }

        /// <summary>puts a row at that place of the list</summary>
        public void insertRow(int index, BaseObject item, float rowHeight)
        {
            if (item == null)
            {
                return;
            }
            // An item already in the list is moved, not added twice. The index is shifted when the
            // item sat before it. For example, [A,B,C] with insertRow(2, A) gives [B,A,C]. The
            // index is then clamped to 0..Count.
            int old = myRows.IndexOf(item);
            if (old >= 0)
            {
                myRows.RemoveAt(old);
                myRowHeights.RemoveAt(old);
                if (old < index)
                {
                    index--;
                }
            }
            if (index < 0)
            {
                index = 0;
            }
            if (index > myRows.Count)
            {
                index = myRows.Count;
            }
            myRows.Insert(index, item);
            myRowHeights.Insert(index, rowHeight);
            if (item.getParent() != this)
            {
                addChild(item, Vector3.zero, true);
            }
            // Made active first; relayout hides it again if it falls outside the view.
            item.setActive(true);
            relayout();
        }

        /// <summary>takes a row out of the list (it is not destroyed)</summary>
        public void removeRow(BaseObject item)
        {
            int index = myRows.IndexOf(item);
            if (index < 0)
            {
                return;
            }
            myRows.RemoveAt(index);
            myRowHeights.RemoveAt(index);
            detach(item);
            relayout();
        }

        public float getContentHeight()
        {
            float height = 0f;
            for (int i = 0; i < myRowHeights.Count; i++)
            {
                height += myRowHeights[i];
            }
            return height;
        }

        /// <summary>scrolls the rows by that height (positive: down the list)</summary>
        public void scroll(float delta)
        {
            // With no view height, scrolling stays at 0. Otherwise it runs from 0 to content minus
            // view. For example, ten 0.45 rows in a 2.0 view can scroll up to 2.5.
            float max = myViewHeight > 0f ? Mathf.Max(0f, getContentHeight() - myViewHeight) : 0f;
            myScroll = Mathf.Clamp(myScroll + delta, 0f, max);
            relayout();
        }

        protected override void onMouseWheel(float wheel)
        {
            // One wheel notch moves by the first row's height, or 0.45 with no rows. A positive
            // wheel value scrolls up the list.
            float step = myRowHeights.Count > 0 ? myRowHeights[0] : 0.45f;
            scroll(-wheel * step);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // 0 or a missing value shows all rows and disables scrolling.
            myViewHeight = serializer.getFloat("myWindowHeight", 0f);
            base._unSerializeImpl(serializer, callOnCreate);
        }

        private void detach(BaseObject item)
        {
            if (item == null || !item.isAlive())
            {
                return;
            }
            if (item.getParent() == this)
            {
                removeChild(item);
            }
            item.setActive(false);
        }

        private void relayout()
        {
            // Rows are laid out downward from myScroll. A row shows when its top is at or below 0
            // and its bottom is within the view, plus a 0.0001 tolerance. For example, with scroll
            // 0.9, 0.45 rows and a 1.0 view, only rows 2 and 3 show.
            float y = myScroll;
            for (int i = 0; i < myRows.Count; i++)
            {
                BaseObject row = myRows[i];
                float height = myRowHeights[i];
                row.transform.localPosition = new Vector3(0f, y, RowDepthStep);
                if (myViewHeight > 0f)
                {
                    row.setActive(y <= 0f && -(y - height) <= myViewHeight + 0.0001f);
                }
                y -= height;
            }
        }
    }
}
