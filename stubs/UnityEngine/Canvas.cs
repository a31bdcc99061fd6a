// Stand-in for UnityEngine.Canvas, CanvasRenderer and RenderMode: UI root (a root overlay canvas spans the screen, in pixels) and UI drawing markers; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;

        public Canvas()
        {
            FitScreen();
        }

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; FitScreen(); }
        }

        // As in Unity: a screen-space overlay canvas with no canvas above it (a root canvas, wherever its object
        // hangs) is the screen: its rectangle is the screen's size and its space is screen pixels (origin at the
        // bottom left).
        internal bool IsRootOverlay
        {
            get
            {
                if (m_RenderMode != RenderMode.ScreenSpaceOverlay || gameObject == null)
                {
                    return false;
                }
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    if (t.GetComponent<Canvas>() != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private void FitScreen()
        {
            RectTransform rect = gameObject != null ? transform as RectTransform : null;
            if (rect == null || !IsRootOverlay)
            {
                return;
            }
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            rect.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            rect.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    public sealed class CanvasRenderer : Component
    {
    }
}
