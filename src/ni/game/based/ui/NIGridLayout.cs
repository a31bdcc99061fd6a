using System.Collections.Generic;
using Application;
using Callbacks;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based.ui
{
    /// <summary>
    /// The content container of NISlideAreaNew: a grid of items, each one loaded from the item
    /// template window file and filled by the OnProvideViewDelegate given to setup(). Items are laid
    /// out row by row from the top-left corner of the container (its origin), `columns` per row.
    /// An item's size is its window size ("window.size.x/y" of the template); setItemHeight overrides
    /// the height until another template is set.
    /// </summary>
    public class NIGridLayout : BaseObject, IGridLayout
    {
        private readonly List<UIWindowBaseObject> myItems = new List<UIWindowBaseObject>();

        private uint myColumns = 1;
        private float myColumnGap;
        private float myRowGap;
        private float myItemHeight = -1f;
        private string myItemTemplatePath = string.Empty;
        private float myAreaWidth;
        private Callback myContentChangedDelegate;

        /// <summary>Width of the visible area (used for items whose template gives no width).</summary>
        public void setAreaWidth(float width)
        {
            myAreaWidth = width;
        }

        public void setContentChangedDelegate(Callback contentChangedDelegate)
        {
            myContentChangedDelegate = contentChangedDelegate;
        }

        public void setParameters(uint columns, uint rows, float columnGap, float rowGap)
        {
            myColumns = columns;
            myColumnGap = columnGap;
            myRowGap = rowGap;
        }

        public string getGridItemTemplate()
        {
            return myItemTemplatePath;
        }

        public void setItemHeight(float itemHeight)
        {
            myItemHeight = itemHeight;
        }

        public void setGridItemTemplate(string templatePath)
        {
            myItemTemplatePath = templatePath;
            myItemHeight = -1f;
        }

        /// <summary>Replaces the items by `count` new ones from the template, each filled by onProvideView.</summary>
        public void setup(uint count, OnProvideViewDelegate onProvideView)
        {
            clearItems();
            for (int id = 0; id < count; id++)
            {
                UIWindowBaseObject item = Game2.Windows.createAsControl<UIWindowBaseObject>(myItemTemplatePath);
                item.loadFromFile(Str.create(myItemTemplatePath));
                addChild(item, Vector3.zero, false);
                myItems.Add(item);
                layoutItem(id);
                if (onProvideView != null)
                {
                    onProvideView(id, item);
                }
            }
            notifyContentChanged();
        }

        /// <summary>The view of the item number index, or null when there is no such item.</summary>
        public IWindowControl getVisibleItemView(int index)
        {
            if (index < 0 || index >= myItems.Count)
            {
                return null;
            }
            return myItems[index];
        }

        /// <summary>Destroys all items.</summary>
        public void clearItems()
        {
            for (int i = myItems.Count - 1; i >= 0; i--)
            {
                UIWindowBaseObject item = myItems[i];
                if (item != null && item.isAlive())
                {
                    item.destroy();
                }
            }
            myItems.Clear();
            notifyContentChanged();
        }

        /// <summary>Height of all the rows with the gaps between them.</summary>
        public float getContentHeight()
        {
            int rowsCount = getRowsCount();
            if (rowsCount == 0)
            {
                return 0f;
            }
            return rowsCount * getItemHeight() + (rowsCount - 1) * myRowGap;
        }

        /// <summary>Activates the items that overlap the band [top - height, top] of the container's
        /// local space and deactivates the others.</summary>
        public void showItemsInBand(float top, float height)
        {
            float itemHeight = getItemHeight();
            for (int id = 0; id < myItems.Count; id++)
            {
                UIWindowBaseObject item = myItems[id];
                if (item == null || !item.isAlive())
                {
                    continue;
                }
                float itemTop = -getRow(id) * (itemHeight + myRowGap);
                float itemBottom = itemTop - itemHeight;
                bool visible = itemBottom < top && itemTop > top - height;
                if (item.isActive() != visible)
                {
                    item.setActive(visible);
                }
            }
        }

        private void notifyContentChanged()
        {
            if (myContentChangedDelegate != null)
            {
                myContentChangedDelegate();
            }
        }

        private int getColumnsCount()
        {
            return myColumns > 0 ? (int)myColumns : 1;
        }

        private int getRowsCount()
        {
            int columns = getColumnsCount();
            return (myItems.Count + columns - 1) / columns;
        }

        private int getRow(int id)
        {
            return id / getColumnsCount();
        }

        private float getItemHeight()
        {
            if (myItemHeight > 0f)
            {
                return myItemHeight;
            }
            if (myItems.Count > 0 && myItems[0] != null)
            {
                float templateHeight = myItems[0].getWindowSize().y;
                if (templateHeight > 0f)
                {
                    return templateHeight;
                }
            }
            return 1f;
        }

        private float getItemWidth()
        {
            if (myItems.Count > 0 && myItems[0] != null)
            {
                float templateWidth = myItems[0].getWindowSize().x;
                if (templateWidth > 0f)
                {
                    return templateWidth;
                }
            }
            int columns = getColumnsCount();
            return (myAreaWidth - (columns - 1) * myColumnGap) / columns;
        }

        private void layoutItem(int id)
        {
            UIWindowBaseObject item = myItems[id];
            int columns = getColumnsCount();
            float itemWidth = getItemWidth();
            float itemHeight = getItemHeight();
            int column = id % columns;
            int row = id / columns;
            Vector3 position = new Vector3(
                column * (itemWidth + myColumnGap) + itemWidth / 2f,
                -(row * (itemHeight + myRowGap) + itemHeight / 2f),
                item.transform.localPosition.z);
            item.transform.localPosition = position;
            item.TransformDataComponent.SetPosition(position);
        }
    }
}
