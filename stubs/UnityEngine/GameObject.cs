// Stand-in for UnityEngine.GameObject (Unity engine): components, active flags, lookup and messages.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal string sceneName;
        [NonSerialized] internal bool isActiveSelf = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] Transform cachedTransform;

        /// <summary>
        /// Any value is stored in this stub, whereas Unity rejects layers outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted in this stub, whereas Unity throws when the tag is set to a name
        /// not defined in the project's tags.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) { AddComponent(t); }
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            sceneName = Engine.CreationSceneName ?? Engine.ActiveSceneName;
            CreateTransform(typeof(Transform));
            if (register) { Engine.Register(this); }
        }

        internal Transform CreateTransform(Type type)
        {
            var t = (Transform)Activator.CreateInstance(type, true);
            t.gameObject = this;
            if (components.Count == 0) { components.Add(t); } else { components[0] = t; }
            cachedTransform = t;
            return t;
        }

        public Transform transform { get { return cachedTransform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return isActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && !isAsset && isActiveSelf && (cachedTransform.parent == null || cachedTransform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (isActiveSelf == value) { return; }
            bool before = activeInHierarchy;
            isActiveSelf = value;
            bool after = activeInHierarchy;
            if (before != after) { Engine.OnHierarchyActiveChanged(this, after); }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (go.activeInHierarchy && (go.name == name || Engine.PathOf(go).EndsWith("/" + name.TrimStart('/'), StringComparison.Ordinal) && name.Contains("/"))) { return go; }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // A RectTransform replaces the plain Transform, as Unity does for UI objects.
                return type == cachedTransform.GetType() ? cachedTransform : Engine.ReplaceTransform(this, type);
            }
            foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var req = (RequireComponent)a;
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r != null && !r.IsAbstract && GetComponent(r) == null) { AddComponent(r); }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) { return c; }
            }
            return null;
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t) { results.Add(t); }
            }
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) { return default(T); }
            T found = GetComponent<T>();
            if (found != null) { return found; }
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) { return found; }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            GetComponentsInChildren(includeInactive, l);
            return l.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy) { return; }
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t) { results.Add(t); }
            }
            foreach (Transform child in transform.children) { child.gameObject.CollectInChildren(includeInactive, results); }
        }

        /// <summary>
        /// Inactive objects in the chain are searched here too, whereas Unity's overload without
        /// includeInactive returns components only from active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) { return found; }
            }
            return default(T);
        }
    }
}
