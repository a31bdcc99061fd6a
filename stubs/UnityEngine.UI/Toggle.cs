// Stand-in for UnityEngine.UI.Toggle: on/off state and its checkmark graphic, kept as given.
namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public Graphic graphic { get; set; }

        public bool isOn { get; set; }
    }
}
