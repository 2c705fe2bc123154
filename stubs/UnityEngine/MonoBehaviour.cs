// Stand-in for UnityEngine.MonoBehaviour (Unity engine): coroutines and Invoke. It declares no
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

        public bool useGUILayout { get; set; } = true;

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

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = value == null ? Engine.InvokeMethod(this, methodName) : Engine.InvokeMethod(this, methodName, value);
            return result is IEnumerator e ? StartCoroutine(e) : null;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) { routine.Stop(); }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Root == routine) { c.Stop(); }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) { c.Stop(); }
        }

        public void Invoke(string methodName, float time)
        {
            Coroutines.Start(this, InvokeLater(methodName, time, -1f), true);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Coroutines.Start(this, InvokeLater(methodName, time, repeatRate), true);
        }

        IEnumerator InvokeLater(string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            do
            {
                if (isActiveAndEnabled) { Engine.InvokeMethod(this, methodName); }
                if (repeatRate >= 0f) { yield return new WaitForSeconds(repeatRate); }
            } while (repeatRate >= 0f);
        }

        public void CancelInvoke()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.IsInvoke) { c.Stop(); }
            }
        }

        public bool IsInvoking() { return coroutines.Exists(c => c.IsInvoke); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            Engine.SendMessageTo(so, "Awake");
            Engine.SendMessageTo(so, "OnEnable");
            return so;
        }
    }
}
