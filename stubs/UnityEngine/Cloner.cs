// Stand-in for Unity's serialization (Unity engine): Instantiate's copy of an object tree, and the
// blank placeholders that stand for what a scene or prefab would hold in serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        /// Whether Unity would serialize the field: public or [SerializeField], not [NonSerialized].
        /// Stand-in types keep all their state, as the real components keep theirs natively.
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) { return false; }
            if (f.DeclaringType.Assembly == engineAssembly) { return true; }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) { yield return f; }
                }
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) { throw new ArgumentException("The Object you want to instantiate is null."); }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component) { CopyFields(pair.Key, pair.Value, map); }
            }
            if (parent != null)
            {
                clone.transform.parentTransform = parent;
                parent.children.Add(clone.transform);
                Engine.SetScene(clone, parent.gameObject.sceneName);
                if (worldPositionStays && position == null)
                {
                    clone.transform.position = source.transform.position;
                    clone.transform.rotation = source.transform.rotation;
                }
            }
            if (position != null) { clone.transform.position = position.Value; }
            if (rotation != null) { clone.transform.rotation = rotation.Value; }
            Engine.RegisterTree(clone);
            Engine.OnHierarchyActiveChanged(clone, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false);
            go.CreateTransform(source.transform.GetType());
            go.layer = source.layer;
            go.tag = source.tag;
            go.isActiveSelf = source.isActiveSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) { continue; }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType())) { f.SetValue(to, CopyValue(f.GetValue(from), map, 0)); }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) { arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i); }
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in list) { l.Add(CopyValue(e, map, depth + 1)); }
                    return l;
                // Unity does not serialize dictionaries, so its copy keeps the field's initial
                // value. Here the entries are copied, and their keys are not mapped.
                case IDictionary dict when v.GetType().IsGenericType:
                    var d = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in dict) { d[e.Key] = CopyValue(e.Value, map, depth + 1); }
                    return d;
            }
            Type t = v.GetType();
            // Serializable structs are copied field by field too, so the object references they
            // hold are mapped into the copy, as Unity does.
            if (t.IsPrimitive || t.IsEnum || depth > 8 || !t.IsDefined(typeof(SerializableAttribute), false) || t.IsSubclassOf(typeof(Delegate))) { return v; }
            object copy = t.IsValueType ? Activator.CreateInstance(t) : FormatterServices.GetUninitializedObject(t);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            }
            return copy;
        }
    }

    internal static class Placeholders
    {
        const int kMaxDepth = 3;

        static bool IsArt(Type t)
        {
            return t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !typeof(Component).IsAssignableFrom(t)
                && t != typeof(GameObject) && !typeof(ScriptableObject).IsAssignableFrom(t);
        }

        /// Gives each null serialized field of a game component what a scene would hold: a child
        /// object named after the field with that component, a blank asset, or an empty list.
        internal static void Fill(Component c, ref int depth)
        {
            Type type = c.GetType();
            if (depth > kMaxDepth) { return; }
            depth++;
            try
            {
                foreach (FieldInfo f in Cloner.Fields(type))
                {
                    // Stand-in components hold only the references they mark [SerializeField].
                    bool standIn = f.DeclaringType.Assembly == typeof(Object).Assembly;
                    if (f.GetValue(c) != null || f.IsDefined(typeof(HideInInspector), true) || standIn && !f.IsDefined(typeof(SerializeField), true)) { continue; }
                    object value = Blank(f.FieldType, f.Name, c, type);
                    if (value != null) { f.SetValue(c, value); }
                }
            }
            finally { depth--; }
        }

        /// <summary>
        /// Unity leaves an unassigned object reference null. Here such a reference gets a child
        /// object or a blank asset instead, while strings, arrays and lists get empty values as in
        /// Unity.
        /// </summary>
        static object Blank(Type ft, string name, Component owner, Type ownerType)
        {
            if (ft == typeof(string)) { return ""; }
            if (ft.IsArray) { return Array.CreateInstance(ft.GetElementType(), 0); }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { return Activator.CreateInstance(ft); }
            // A child the prefab already holds under the field's name stands for the reference.
            Transform held = owner.transform.children.Find(t => t.name == name);
            if (ft == typeof(GameObject)) { return held != null ? held.gameObject : Child(owner, name, null); }
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (held != null && held.GetComponent(ft) != null) { return held.GetComponent(ft); }
                if (ft.IsAbstract || ft.IsGenericTypeDefinition || ft.IsAssignableFrom(ownerType)) { return null; }
                return held != null ? held.gameObject.AddComponent(ft) : Child(owner, name, ft);
            }
            if (IsArt(ft))
            {
                var art = (Object)Activator.CreateInstance(ft, true);
                art.name = name;
                return art;
            }
            return null;
        }

        static object Child(Component owner, string name, Type componentType)
        {
            // A child of that name that the prefab or scene already holds is the field's object.
            foreach (Transform t in owner.transform.children)
            {
                if (t.gameObject.name != name) { continue; }
                if (componentType == null) { return t.gameObject; }
                return t.gameObject.GetComponent(componentType) ?? t.gameObject.AddComponent(componentType);
            }
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return componentType == null ? (object)go : go.AddComponent(componentType);
        }
    }
}
