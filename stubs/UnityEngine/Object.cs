// Stand-in for UnityEngine.Object (Unity engine): identity, names, destroy and instantiate.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] static int nextInstanceId;
        [NonSerialized] internal int instanceId = ++nextInstanceId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID() { return instanceId; }

        /// <summary>
        /// Prints the short type name, as in "Enemy (GameObject)"; Unity prints the full one,
        /// "Enemy (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) { return an && bn; }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }

        public override int GetHashCode() { return instanceId; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) { return; }
            Engine.DestroyLater(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) { return; }
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Called on a child, this makes its whole root hierarchy survive scene loads; Unity
            // only logs a warning for an object that is not a root and leaves it in its scene.
            if (go != null) { go.transform.root.gameObject.sceneName = Engine.kDontDestroyScene; }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy) { continue; }
                if (typeof(GameObject) == typeof(T)) { return go as T; }
                foreach (Component c in go.components)
                {
                    if (c is T t && (!(c is Behaviour b) || b.enabled)) { return t; }
                }
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, position, rotation);
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
    }
}
