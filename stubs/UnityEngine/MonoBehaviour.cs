// Stand-in for UnityEngine.MonoBehaviour (Unity engine): coroutines. It declares no
// Unity messages: the engine loop finds them on the game's classes by name.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { throw new NullReferenceException("routine is null"); }
            if (!owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = value == null ? Engine.InvokeMethod(this, methodName) : Engine.InvokeMethod(this, methodName, value);
            return result is IEnumerator e ? StartCoroutine(e) : null;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) { routine.Stop(); }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) { c.Stop(); }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            // The new object is named after its type here; in Unity a created ScriptableObject
            // starts with an empty name.
            so.name = type.Name;
            Engine.SendMessageTo(so, "Awake");
            Engine.SendMessageTo(so, "OnEnable");
            return so;
        }
    }
}
