using System.Collections.Generic;
using ni.ui;

namespace EditorWindows
{
    /// <summary>
    /// A row of a tree list in the mesh animation editor (part rows, sequence and camera rows): a control
    /// window loaded from its layout, with the rows under it (getChildRows() — e.g. the cameras of a sequence).
    /// </summary>
    public class TreeRow : UIWindowBaseObject
    {
        private readonly List<TreeRow> myChildren = new List<TreeRow>();
        private TreeRow myParentRow;

        /// <summary>the rows under this one</summary>
        public List<TreeRow> getChildRows()
        {
            return myChildren;
        }

        /// <summary>puts a row under this one</summary>
        public void addChildRow(TreeRow child)
        {
            // Null and rows already listed here are ignored, so a row appears at most once.
            if (child == null || myChildren.Contains(child))
            {
                return;
            }
            // A row has one parent. It is taken out of its old parent's list before it joins this
            // one.
            if (child.myParentRow != null)
            {
                child.myParentRow.myChildren.Remove(child);
            }
            child.myParentRow = this;
            myChildren.Add(child);
        }

        /// <summary>whether the row is ticked (taken into the edit); a plain row is not</summary>
        public virtual bool isIncluded()
        {
            // Returns false unless a subclass overrides it.
            return false;
        }
    }
}
