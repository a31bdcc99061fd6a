// Stand-in for UnityEngine.UI.ScrollRect and Scrollbar: scrolling settings kept as given; nothing scrolls.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public float scrollSensitivity { get; set; } = 1f;

        public Scrollbar verticalScrollbar { get; set; }

        /// <summary>
        /// Only stored; in Unity the AutoHide modes may hide the scrollbar and resize the viewport.
        /// </summary>
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        public float verticalScrollbarSpacing { get; set; }
    }

    public class Scrollbar : Selectable
    {
    }
}
