// Stand-in for UnityEngine.RectTransform: a Transform with a 2D rectangle (anchors in the parent's rectangle, pivot, size).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        internal RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { Vector2 anchored = anchoredPosition; m_AnchorMin = value; anchoredPosition = anchored; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { Vector2 anchored = anchoredPosition; m_AnchorMax = value; anchoredPosition = anchored; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        // like Unity at runtime: anchoredPosition stays, so the rectangle moves around the new pivot
        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { Vector2 anchored = anchoredPosition; m_Pivot = value; anchoredPosition = anchored; }
        }

        // the parent's rectangle (zero-sized at the origin without a RectTransform parent)
        private Rect ParentRect
        {
            get
            {
                RectTransform parentRect = m_Parent as RectTransform;
                return parentRect == null ? new Rect(0f, 0f, 0f, 0f) : parentRect.rect;
            }
        }

        // the point in the parent's space the anchors give for the pivot
        private Vector2 AnchorReference
        {
            get
            {
                Rect parentRect = ParentRect;
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(parentRect.x + parentRect.width * ax, parentRect.y + parentRect.height * ay);
            }
        }

        /// <summary>
        /// Here localPosition is the stored value and anchoredPosition is worked out from it, so
        /// when the parent's rectangle is resized or moved, anchoredPosition changes and
        /// localPosition stays; in Unity the layout keeps anchoredPosition and moves localPosition
        /// instead.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference;
                return new Vector2(m_LocalPosition.x - reference.x, m_LocalPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, m_LocalPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect parentRect = ParentRect;
                float width = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentRect.width;
                float height = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentRect.height;
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 anchored = anchoredPosition;
                return new Vector2(anchored.x - m_SizeDelta.x * m_Pivot.x, anchored.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 offset = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
                sizeDelta = new Vector2(m_SizeDelta.x - offset.x, m_SizeDelta.y - offset.y);
                Vector2 anchored = anchoredPosition;
                anchoredPosition = new Vector2(anchored.x + offset.x * (1f - m_Pivot.x), anchored.y + offset.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 anchored = anchoredPosition;
                return new Vector2(anchored.x + m_SizeDelta.x * (1f - m_Pivot.x), anchored.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 offset = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
                sizeDelta = new Vector2(m_SizeDelta.x + offset.x, m_SizeDelta.y + offset.y);
                Vector2 anchored = anchoredPosition;
                anchoredPosition = new Vector2(anchored.x + offset.x * m_Pivot.x, anchored.y + offset.y * m_Pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect parentRect = ParentRect;
            int i = (int)axis;
            Vector2 delta = m_SizeDelta;
            if (i == 0)
            {
                delta.x = size - (m_AnchorMax.x - m_AnchorMin.x) * parentRect.width;
            }
            else
            {
                delta.y = size - (m_AnchorMax.y - m_AnchorMin.y) * parentRect.height;
            }
            sizeDelta = delta;
        }
    }
}
