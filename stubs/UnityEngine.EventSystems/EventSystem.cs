// Stand-in for UnityEngine.EventSystems.EventSystem, BaseInput and StandaloneInputModule: selection tracking, no UI raycasting.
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

        // Nothing is drawn, so no UI element can be under the pointer.
        public bool IsPointerOverGameObject()
        {
            return false;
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
