/*
 * Represents one tree row with a checkbox, up and down buttons and a text label, all found by name
 * when the row is created. The owner gets these controls through the getters to attach its own
 * listeners, and SetInteractable locks or unlocks them together.
 */
using ni.game.based.ui;
using ni.game.based.text;
using ni.utils.str;
using ni.ui;

namespace EditorWindows
{
    public class SelectableItemRow : TreeRow
    {
        private NICheckbox itemCheckbox;
        private NIButton buttonUp;
        private NIButton buttonDown;
        private TextObjectTMP itemText;
        /// <summary>
        /// Stays null until SetItemName is called; GetItemName returns this stored value, not the
        /// label's text.
        /// </summary>
        private Str itemName;

        protected override void onCreated()
        {
            itemCheckbox = getChildByName<NICheckbox>("Item");
            buttonUp = getChildByName<NIButton>("ButtonUp");
            buttonDown = getChildByName<NIButton>("ButtonDown");
            itemText = getChildByName<TextObjectTMP>("ItemText");
        }

        /// <summary>
        /// Reads and writes the checkbox directly, so onCreated must already have found the Item
        /// child.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return itemCheckbox.isChecked();
            }
            set
            {
                itemCheckbox.setChecked(value);
            }
        }

        public NICheckbox GetItemCheckbox()
        {
            return itemCheckbox;
        }

        public NIButton GetButtonUp()
        {
            return buttonUp;
        }

        public NIButton GetButtonDown()
        {
            return buttonDown;
        }

        public void SetItemName(Str name)
        {
            itemName = name;
            itemText.setText(itemName.String, "");
        }

        public Str GetItemName()
        {
            return itemName;
        }

        /// <summary>
        /// True locks the row by disabling all three controls; the label is not affected.
        /// </summary>
        public void SetInteractable(bool locked)
        {
            itemCheckbox.setEnabled(!locked);
            buttonDown.setEnabled(!locked);
            buttonUp.setEnabled(!locked);
        }
    }

    /// <summary>
    /// The method form in which callers also set SelectableItemRow.IsChecked.
    /// </summary>
    public static class SelectableItemRowExtensions
    {
        public static void IsChecked(this SelectableItemRow row, bool isChecked)
        {
            row.IsChecked = isChecked;
        }
    }
}
