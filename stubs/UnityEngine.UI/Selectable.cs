// Stand-in for UnityEngine.UI.Selectable and ColorBlock: interactable state and tint colours, kept as given.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public float colorMultiplier;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block;
                block.normalColor = new Color(1f, 1f, 1f, 1f);
                block.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                block.colorMultiplier = 1f;
                return block;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        private Graphic m_TargetGraphic;

        public bool interactable { get; set; } = true;

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        // As in Unity: the target graphic seen as an Image.
        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        /// <summary>
        /// Only the flag counts in this stub, whereas Unity also returns false under a CanvasGroup
        /// that is not interactable.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return interactable;
        }
    }
}
