// Stand-in for UnityEngine.EventSystems.ExecuteEvents (Unity engine): sends an event to the
// handlers on a GameObject, or on the nearest parent that has one.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        // Calls functor on every active and enabled component of target that implements T.
        // Like Unity, an exception in one handler is logged and the others still run.
        // Returns whether target had any such handler.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        // Executes on root or the first parent that handles T; returns the object that handled it.
        internal static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, functor)) { return t.gameObject; }
            }
            return null;
        }

        // The nearest object from root up through its parents that would handle T.
        internal static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0) { return t.gameObject; }
            }
            return null;
        }

        static List<T> Handlers<T>(GameObject go)
        {
            var result = new List<T>();
            if (go == null || !go.activeInHierarchy) { return result; }
            var components = new List<Component>();
            go.GetComponents(components);
            foreach (Component c in components)
            {
                if (!(c is T handler)) { continue; }
                if (c is Behaviour b && !b.isActiveAndEnabled) { continue; }
                result.Add(handler);
            }
            return result;
        }
    }
}
