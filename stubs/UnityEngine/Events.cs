// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): listeners called in order on Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> myListeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            myListeners.Add(call);
        }

        public void Invoke()
        {
            // copy: a listener may add or remove listeners while being called
            UnityAction[] calls = myListeners.ToArray();
            for (int i = 0; i < calls.Length; i++)
            {
                calls[i]();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> myListeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            myListeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0>[] calls = myListeners.ToArray();
            for (int i = 0; i < calls.Length; i++)
            {
                calls[i](arg0);
            }
        }
    }
}
