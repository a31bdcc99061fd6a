using ni.game.based.text;
using ni.game.based.ui;
using ni.utils.str;

namespace DetailPanels
{
    /// <summary>
    /// A sequence row (or a camera row under it) of the mesh animation editor's sequence window, loaded from
    /// Data/Windows/MAEditorComponents/SequenceItem (CameraItem). Children of the layout: ItemText (the name),
    /// IncludeCheckbox (the sequence/camera takes the edited key frames), SelectCheckbox (show this one),
    /// ExpandCheckbox (show the camera rows; absent on camera rows).
    /// </summary>
    public class SequenceRow : EditorWindows.TreeRow
    {
        private Str myItemName = Str.Empty;
        private TextObjectTMP myItemText;
        private NICheckbox myIncludeCheckbox;
        private NICheckbox mySelectCheckbox;
        private NICheckbox myExpandCheckbox;

        /// <summary>
        /// Children are looked up only after base creation. A name set before this point is kept in
        /// myItemName and shown here once the text exists.
        /// </summary>
        protected override void onCreated()
        {
            base.onCreated();
            myItemText = getChildByName<TextObjectTMP>("ItemText");
            myIncludeCheckbox = getChildByName<NICheckbox>("IncludeCheckbox");
            mySelectCheckbox = getChildByName<NICheckbox>("SelectCheckbox");
            myExpandCheckbox = getChildByName<NICheckbox>("ExpandCheckbox");
            if (myItemText != null)
            {
                myItemText.setTextAsIs(myItemName.String);
            }
        }

        /// <summary>sets the name of the row (sequence name or camera index)</summary>
        public void setItemName(Str itemName)
        {
            // Null becomes Str.Empty, so getItemName never returns null.
            myItemName = itemName ?? Str.Empty;
            if (myItemText != null)
            {
                myItemText.setTextAsIs(myItemName.String);
            }
        }

        /// <summary>the name of the row</summary>
        public Str getItemName()
        {
            return myItemName;
        }

        /// <summary>ticks or clears the include box</summary>
        public void setIncluded(bool include)
        {
            // Ignored when the layout has no IncludeCheckbox.
            if (myIncludeCheckbox != null)
            {
                myIncludeCheckbox.setChecked(include);
            }
        }

        /// <summary>whether the include box is ticked</summary>
        public override bool isIncluded()
        {
            // False when the layout has no IncludeCheckbox.
            return myIncludeCheckbox != null && myIncludeCheckbox.isChecked();
        }

        /// <summary>the include box</summary>
        public NICheckbox getIncludeCheckbox()
        {
            return myIncludeCheckbox;
        }

        /// <summary>the select toggle</summary>
        public NICheckbox getSelectCheckbox()
        {
            return mySelectCheckbox;
        }

        /// <summary>shows the row as the selected one (or not)</summary>
        public void setSelected(bool selected)
        {
            if (mySelectCheckbox != null)
            {
                mySelectCheckbox.setChecked(selected);
            }
        }

        /// <summary>the expand toggle</summary>
        public NICheckbox getExpandCheckbox()
        {
            // Null when the layout has no ExpandCheckbox, as on camera rows, which then always
            // report not expanded.
            return myExpandCheckbox;
        }

        /// <summary>whether the camera rows are shown</summary>
        public bool isExpanded()
        {
            return myExpandCheckbox != null && myExpandCheckbox.isChecked();
        }
    }
}
