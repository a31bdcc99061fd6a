// Stand-in for UnityEngine.EventSystems.EventSystem, BaseInput and StandaloneInputModule: selection tracking, and left clicks on the graphics of root overlay canvases.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        // As in Unity: the first enabled EventSystem, or null when the game has not added one.
        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        // whether a graphic of a root overlay canvas is under the pointer
        public bool IsPointerOverGameObject()
        {
            return TopGraphicUnder(Input.mousePosition) != null;
        }

        // As in Unity: the old selection gets OnDeselect, the new one OnSelect.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                if (m_CurrentSelected != null)
                {
                    foreach (IDeselectHandler handler in m_CurrentSelected.GetComponents<IDeselectHandler>())
                    {
                        handler.OnDeselect(pointer);
                    }
                }
                m_CurrentSelected = selected;
                if (m_CurrentSelected != null)
                {
                    foreach (ISelectHandler handler in m_CurrentSelected.GetComponents<ISelectHandler>())
                    {
                        handler.OnSelect(pointer);
                    }
                }
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        private GameObject m_PressedHandler;

        // As Unity's input module with the canvases' GraphicRaycasters: a left click (the button down and up over the
        // same control) on a graphic of a screen-space overlay canvas at the root of the scene goes to the nearest
        // IPointerClickHandler at or above the topmost graphic under the pointer; masks clip what they hold.
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            if (Input.GetMouseButtonDown(0))
            {
                m_PressedHandler = ClickHandlerUnder(Input.mousePosition);
            }
            if (Input.GetMouseButtonUp(0))
            {
                GameObject pressed = m_PressedHandler;
                m_PressedHandler = null;
                GameObject handler = ClickHandlerUnder(Input.mousePosition);
                if (handler != null && handler == pressed)
                {
                    PointerEventData data = new PointerEventData(this);
                    foreach (IPointerClickHandler click in handler.GetComponents<IPointerClickHandler>())
                    {
                        click.OnPointerClick(data);
                    }
                }
            }
        }

        private static GameObject TopGraphicUnder(Vector3 point)
        {
            GameObject top = null;
            foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
            {
                if (canvas.isActiveAndEnabled && canvas.IsRootOverlay && canvas.GetComponent<UI.GraphicRaycaster>() != null)
                {
                    FindTopGraphic(canvas.transform, point, ref top);
                }
            }
            return top;
        }

        private static GameObject ClickHandlerUnder(Vector3 point)
        {
            GameObject top = TopGraphicUnder(point);
            for (Transform t = top != null ? top.transform : null; t != null; t = t.parent)
            {
                if (t.GetComponent<IPointerClickHandler>() != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        // the last graphic under the point in drawing order (the tree in order: later siblings and children on top)
        private static void FindTopGraphic(Transform t, Vector3 point, ref GameObject top)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            RectTransform rect = t as RectTransform;
            if (rect != null && (t.GetComponent<UI.Mask>() != null || t.GetComponent<UI.RectMask2D>() != null) && !Contains(rect, point))
            {
                return;
            }
            UI.Graphic graphic = t.GetComponent<UI.Graphic>();
            if (graphic != null && graphic.enabled && rect != null && Contains(rect, point))
            {
                top = t.gameObject;
            }
            foreach (Transform child in t)
            {
                FindTopGraphic(child, point, ref top);
            }
        }

        private static bool Contains(RectTransform rect, Vector3 point)
        {
            Rect local = rect.rect;
            Vector3 a = rect.TransformPoint(new Vector3(local.xMin, local.yMin, 0f));
            Vector3 b = rect.TransformPoint(new Vector3(local.xMax, local.yMax, 0f));
            return point.x >= Mathf.Min(a.x, b.x) && point.x <= Mathf.Max(a.x, b.x) && point.y >= Mathf.Min(a.y, b.y) && point.y <= Mathf.Max(a.y, b.y);
        }

        protected virtual void OnEnable()
        {
            if (!s_EventSystems.Contains(this))
            {
                s_EventSystems.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            s_EventSystems.Remove(this);
        }
    }

    public class BaseInput : MonoBehaviour
    {
    }

    public class StandaloneInputModule : MonoBehaviour
    {
    }
}
