// Stand-in for UnityEngine.GameObject: a named node of the object tree holding components; active state, tag, layer, scene.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Destroying;
        internal int m_SceneHandle;
        // while a clone is being built: components get no messages until the whole tree exists
        internal bool m_Building;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            Init(name, false);
        }

        public GameObject(string name, params Type[] components)
        {
            Init(name, false);
            if (components != null)
            {
                foreach (Type type in components)
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool building)
        {
            Init(name, building);
        }

        private void Init(string name, bool building)
        {
            m_Name = name ?? string.Empty;
            m_Building = building;
            m_SceneHandle = Scenes.ActiveHandle;
            Transform transform = new Transform();
            transform.m_GameObject = this;
            m_Transform = transform;
            m_Components.Add(transform);
            PlayerLoop.Register(this);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                m_Layer = value;
            }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted here, and null or empty becomes "Untagged"; Unity accepts
            // only tags defined in the project and raises an error for others.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag)
        {
            // A plain string comparison: an undefined tag simply gives false, where Unity also
            // logs an error saying the tag is not defined.
            return m_Tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (GameObject go = this; go != null; go = go.m_Transform.m_Parent == null ? null : go.m_Transform.m_Parent.m_GameObject)
                {
                    if (!go.m_ActiveSelf || go.m_Destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal int SceneHandle
        {
            get { return m_Transform.root.m_GameObject.m_SceneHandle; }
        }

        internal void MoveToScene(int handle)
        {
            m_SceneHandle = handle;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            if (wasActive != activeInHierarchy)
            {
                NotifyActivation();
            }
        }

        // tells every component in this subtree that the active state may have changed (parents first)
        internal void NotifyActivation()
        {
            if (m_Building)
            {
                return;
            }
            Component[] components = m_Components.ToArray();
            foreach (Component component in components)
            {
                if (!component.m_Destroyed && component.m_GameObject == this)
                {
                    component.OnActivationChanged();
                }
            }
            Transform[] children = m_Transform.m_Children.ToArray();
            foreach (Transform child in children)
            {
                if (!child.m_Destroyed && child.m_GameObject.m_ActiveSelf)
                {
                    child.m_GameObject.NotifyActivation();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed)
            {
                Debug.LogError("AddComponent on a destroyed GameObject");
                return null;
            }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType.IsGenericTypeDefinition)
            {
                Debug.LogError("AddComponent asking for invalid type " + (componentType == null ? "null" : componentType.FullName));
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return AddTransform(componentType);
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                AddRequired(require.m_Type0);
            }
            return AddComponentNoRequire(componentType);
        }

        internal Component AddComponentNoRequire(Type componentType)
        {
            Component component = CreateComponent(componentType);
            m_Components.Add(component);
            PlayerLoop.Register(component);
            component.OnAddedInternal();
            if (!m_Building)
            {
                component.OnActivationChanged();
            }
            return component;
        }

        private void AddRequired(Type type)
        {
            if (type == null || type.IsAbstract || GetComponent(type) != null)
            {
                return;
            }
            AddComponent(type);
        }

        // runs the component's own constructor (public or not) with gameObject already set
        private Component CreateComponent(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null)
            {
                throw new MissingMethodException("No parameterless constructor for component " + type.FullName);
            }
            // The gameObject field is set before the constructor runs, so a constructor can reach
            // its object and that object's other components, as BoxCollider's does; in Unity a
            // component's constructor cannot use gameObject.
            Component component = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            component.m_GameObject = this;
            try
            {
                ctor.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return component;
        }

        // a GameObject has one Transform; adding a RectTransform turns it into one
        private Component AddTransform(Type type)
        {
            if (type.IsInstanceOfType(m_Transform))
            {
                return type == typeof(Transform) ? m_Transform : null;
            }
            if (type != typeof(RectTransform))
            {
                Debug.LogError("Cannot add component of type " + type.FullName);
                return null;
            }
            RectTransform rect = new RectTransform();
            rect.m_GameObject = this;
            rect.TakeOver(m_Transform);
            m_Transform.m_Destroyed = true;
            m_Components[0] = rect;
            m_Transform = rect;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_Components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> results = new List<T>();
            GetComponents(results);
            return results.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component component in m_Components)
            {
                if (component is T)
                {
                    results.Add((T)(object)component);
                }
            }
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> results = new List<T>();
            CollectInChildren(results, includeInactive);
            return results.ToArray();
        }

        private void CollectInChildren<T>(List<T> results, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in m_Components)
            {
                if (component is T)
                {
                    results.Add((T)(object)component);
                }
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                child.m_GameObject.CollectInChildren(results, includeInactive);
            }
        }

        // an active GameObject by name, or by path "root/child/..." when the name holds a '/'
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in PlayerLoop.AllGameObjects())
                {
                    if (go.m_Name == name && go.activeInHierarchy)
                    {
                        return go;
                    }
                }
                return null;
            }
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject go in PlayerLoop.AllGameObjects())
            {
                if (go.m_Transform.m_Parent != null || go.m_Name != rootName)
                {
                    continue;
                }
                Transform found = string.IsNullOrEmpty(rest) ? go.m_Transform : go.m_Transform.Find(rest);
                if (found != null && found.m_GameObject.activeInHierarchy)
                {
                    return found.m_GameObject;
                }
            }
            return null;
        }
    }
}
