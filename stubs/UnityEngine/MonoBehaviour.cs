// Stand-in for UnityEngine.MonoBehaviour: script components whose messages (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy) are found by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnableSent;
        private MessageTable m_Table;
        private Action m_Update;
        private Action m_LateUpdate;
        private Action m_OnGUI;

        internal MessageTable Table
        {
            get
            {
                if (m_Table == null)
                {
                    m_Table = MessageTable.For(GetType());
                }
                return m_Table;
            }
        }

        internal bool HasUpdate { get { return Table.Update != null; } }
        internal bool HasLateUpdate { get { return Table.LateUpdate != null; } }

        // sends Awake, OnEnable or OnDisable as the active/enabled state asks
        internal override void OnActivationChanged()
        {
            if (m_Destroyed || m_GameObject == null || m_GameObject.m_Building)
            {
                return;
            }
            bool activeInHierarchy = m_GameObject.activeInHierarchy && !m_GameObject.m_Destroying;
            if (activeInHierarchy && !m_Awoken)
            {
                m_Awoken = true;
                Send(Table.Awake);
                if (m_Destroyed || m_GameObject == null)
                {
                    return;
                }
                activeInHierarchy = m_GameObject.activeInHierarchy && !m_GameObject.m_Destroying;
            }
            bool wanted = activeInHierarchy && enabled;
            if (wanted && !m_EnableSent)
            {
                m_EnableSent = true;
                Send(Table.OnEnable);
            }
            else if (!wanted && m_EnableSent)
            {
                m_EnableSent = false;
                Send(Table.OnDisable);
            }
        }

        internal override void OnDestroyingInternal()
        {
            if (m_EnableSent)
            {
                m_EnableSent = false;
                Send(Table.OnDisable);
            }
            if (m_Awoken)
            {
                Send(Table.OnDestroy);
            }
        }

        internal bool ReadyForStart
        {
            get { return !m_Started && m_EnableSent && !m_Destroyed; }
        }

        internal void CallStart()
        {
            m_Started = true;
            Send(Table.Start);
        }

        internal void CallUpdate()
        {
            if (m_Update == null)
            {
                m_Update = Bind(Table.Update);
            }
            Run(m_Update);
        }

        internal void CallLateUpdate()
        {
            if (m_LateUpdate == null)
            {
                m_LateUpdate = Bind(Table.LateUpdate);
            }
            Run(m_LateUpdate);
        }

        internal void CallOnGUI()
        {
            if (Table.OnGUI == null)
            {
                return;
            }
            if (m_OnGUI == null)
            {
                m_OnGUI = Bind(Table.OnGUI);
            }
            Run(m_OnGUI);
        }

        private Action Bind(MethodInfo method)
        {
            if (method == null)
            {
                return null;
            }
            if (method.ReturnType == typeof(void))
            {
                return (Action)method.CreateDelegate(typeof(Action), this);
            }
            // e.g. an IEnumerator Start: called, its result (a coroutine) is not run
            return () =>
            {
                // Unlike this stub, Unity runs the IEnumerator that such a Start returns as a
                // coroutine.
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            };
        }

        private void Send(MethodInfo method)
        {
            if (method != null)
            {
                Run(Bind(method));
            }
        }

        // like the player: an exception in a message is logged and the frame goes on
        private static void Run(Action action)
        {
            if (action == null)
            {
                return;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // the message methods of one MonoBehaviour type: parameterless instance methods, any access, on the class or its bases
    internal sealed class MessageTable
    {
        private static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();

        public MethodInfo Awake;
        public MethodInfo OnEnable;
        public MethodInfo Start;
        public MethodInfo Update;
        public MethodInfo LateUpdate;
        public MethodInfo OnGUI;
        public MethodInfo OnDisable;
        public MethodInfo OnDestroy;

        /// <summary>
        /// Only these eight message names are looked up, while Unity also sends other messages,
        /// FixedUpdate among them, which no table here records.
        /// </summary>
        public static MessageTable For(Type type)
        {
            lock (s_Tables)
            {
                MessageTable table;
                if (!s_Tables.TryGetValue(type, out table))
                {
                    table = new MessageTable();
                    table.Awake = Find(type, "Awake");
                    table.OnEnable = Find(type, "OnEnable");
                    table.Start = Find(type, "Start");
                    table.Update = Find(type, "Update");
                    table.LateUpdate = Find(type, "LateUpdate");
                    table.OnGUI = Find(type, "OnGUI");
                    table.OnDisable = Find(type, "OnDisable");
                    table.OnDestroy = Find(type, "OnDestroy");
                    s_Tables[type] = table;
                }
                return table;
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (method != null && !method.ContainsGenericParameters)
                {
                    return method;
                }
            }
            return null;
        }
    }
}
