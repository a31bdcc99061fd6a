// Stand-in for UnityEngine.Component and Behaviour: parts attached to a GameObject; a Behaviour can be enabled or disabled.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject == null ? null : m_GameObject.transform; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        internal override string GetNameInternal()
        {
            return m_GameObject == null ? base.GetNameInternal() : m_GameObject.name;
        }

        internal override void SetNameInternal(string value)
        {
            if (m_GameObject == null)
            {
                base.SetNameInternal(value);
            }
            else
            {
                m_GameObject.name = value;
            }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }

        // just added to its GameObject (before Awake)
        internal virtual void OnAddedInternal()
        {
        }

        // the owner's active state in the hierarchy changed, or the component was just added or is being destroyed
        internal virtual void OnActivationChanged()
        {
        }

        // the component is being destroyed (after OnDisable, before it is marked destroyed)
        internal virtual void OnDestroyingInternal()
        {
        }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_GameObject != null && !m_Destroyed && !m_GameObject.m_Building)
                {
                    OnActivationChanged();
                }
            }
        }

        internal void SetEnabledQuiet(bool value)
        {
            m_Enabled = value;
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }
}
