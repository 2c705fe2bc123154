// Stand-in for UnityEngine.Events.UnityEvent, UnityEvent<T0> and UnityAction (Unity engine):
// runtime listeners only (AddListener, RemoveAllListeners, Invoke).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() { listeners.Clear(); }

        protected void Add(Delegate call)
        {
            if (call != null) { listeners.Add(call); }
        }

        // Listeners added or removed while the event runs take effect from the next Invoke, and a
        // listener whose target Unity object has been destroyed is skipped, as in Unity.
        protected IEnumerable<T> Callable<T>() where T : Delegate
        {
            foreach (Delegate d in listeners.ToArray())
            {
                if (d.Target is Object o && o == null) { continue; }
                yield return (T)d;
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Callable<UnityAction>()) { call(); }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Callable<UnityAction<T0>>()) { call(arg0); }
        }
    }
}
