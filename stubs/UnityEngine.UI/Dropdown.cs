// Stand-in for UnityEngine.UI.Dropdown: references to its caption, item label and list template, kept as given.
namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        public RectTransform template { get; set; }

        public Text captionText { get; set; }

        public Text itemText { get; set; }
    }
}
