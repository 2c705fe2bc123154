/*
 * Extension helpers for Unity objects: renaming with instance IDs, fetching or adding components,
 * instantiating prefabs under a parent, reading and writing 2D positions, null-tolerant destroy
 * and activation, and coroutine start and stop. The ref holder overloads work as a pair. The ref
 * start calls the ref stop first, and the stop clears the holder in every case. So a holder is
 * either null or the routine last started through it.
 */
using UnityEngine;

namespace Evnonex
{
    public static class GameObjectExtension
    {
        public static void MakeDebugInstanceIDName(this GameObject go)
        {
            var str_name = go.name;
            // Only a "(" after the first character cuts the name; one at index 0, or none, keeps
            // the whole name. For "Enemy(Clone)" with instance ID 1234 the result is "Enemy
            // [1234]".
            var bracket_idx = str_name.IndexOf("(", System.StringComparison.Ordinal);
            if (bracket_idx > 0)
            {
                str_name = go.name.Substring(0, bracket_idx);
            }
            // A name already tagged this way has no "(", so a second call appends another tag,
            // giving "Enemy [1234] [1234]".
            go.name = string.Format("{0} [{1}]", str_name, go.GetInstanceID());
        }

        public static T GetOrAddComponent<T>(this GameObject g) where T : Component
        {
            var component = g.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
            return g.AddComponent<T>();
        }

        public static GameObject New(this GameObject g, Transform parent, Vector3 world_pos)
        {
            // The position is in world space, and rotation is set to identity rather than taken
            // from the prefab.
            return Object.Instantiate(g, world_pos, Quaternion.identity, parent);
        }

        public static GameObject New(this GameObject g, Transform parent)
        {
            // Passing false keeps the prefab's local position, rotation and scale relative to
            // parent; the next line then moves the copy's world position, not its local one, to
            // the origin.
            var obj = Object.Instantiate(g, parent, false);
            obj.transform.position = Vector3.zero;
            return obj;
        }

        public static T NewAndGetOrAdd<T>(this GameObject g, Transform parent) where T : Component
        {
            // Same instantiation as New(parent) without the move to the world origin, so the copy
            // keeps the prefab's local position under parent.
            var obj = Object.Instantiate(g, parent, false);
            var component = obj.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
            return obj.AddComponent<T>();
        }

        public static T NewAndGetOrAdd<T>(this GameObject g, Transform parent, Vector3 world_pos) where T : Component
        {
            var obj = Object.Instantiate(g, world_pos, Quaternion.identity, parent);
            var component = obj.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
            return obj.AddComponent<T>();
        }

        public static Vector2 LocalXY(this GameObject g)
        {
            // The implicit Vector3 to Vector2 conversion drops z.
            return g.transform.localPosition;
        }

        public static float LocalZ(this GameObject g)
        {
            return g.transform.localPosition.z;
        }

        public static float WorldZ(this GameObject g)
        {
            return g.transform.position.z;
        }

        public static Vector2 SetWorldPosition2D(this GameObject g, Vector2 pos)
        {
            g.transform.SetWorldXY(pos);
            // Returns the requested position, not one read back from the transform.
            return pos;
        }

        public static Vector2 GetWorldPosition2D(this GameObject g)
        {
            return g.transform.position;
        }

        public static Vector2 SetWorldPosition2D(this Component c, Vector2 pos)
        {
            // Forwards to the GameObject overload through the component's object.
            return c.gameObject.SetWorldPosition2D(pos);
        }

        public static Vector2 GetWorldPosition2D(this Component c)
        {
            return c.gameObject.GetWorldPosition2D();
        }

        public static GameObject SetLocalXYZ(this GameObject g, float x = 0, float y = 0, float z = 0)
        {
            g.transform.localPosition = new Vector3(x, y, z);
            return g;
        }

        public static GameObject ResetLocalXYZ(this GameObject g)
        {
            g.transform.localPosition = Vector3.zero;
            return g;
        }

        public static void SafeDestroy(this ScriptableObject o)
        {
            // Unity's overloaded null check is also true for an object that has already been
            // destroyed, which skips the call; Object.Destroy itself takes effect at the end of
            // the frame.
            if (o != null)
            {
                Object.Destroy(o);
            }
        }

        public static void SafeDestroy(this GameObject g)
        {
            if (g != null)
            {
                Object.Destroy(g);
            }
        }

        public static void SafeDestroy(this GameObject g, float delay)
        {
            if (g != null)
            {
                // delay is in seconds.
                Object.Destroy(g, delay);
            }
        }

        /// <summary>
        /// Returns null without starting when the behaviour is destroyed or its object is inactive,
        /// where Unity would refuse the coroutine.
        /// </summary>
        public static Coroutine SafeStartCoroutine(this MonoBehaviour m, System.Collections.IEnumerator routine)
        {
            if (m == null || !m.gameObject.activeInHierarchy)
            {
                return null;
            }
            return m.StartCoroutine(routine);
        }

        /// <summary>
        /// Stops the coroutine held in holder first, so one holder runs one routine at a time.
        /// </summary>
        public static void SafeStartCoroutine(this MonoBehaviour m, ref Coroutine holder, System.Collections.IEnumerator routine)
        {
            m.SafeStopCoroutine(ref holder);
            holder = m.SafeStartCoroutine(routine);
        }

        public static void SafeStopCoroutine(this MonoBehaviour m, ref Coroutine holder)
        {
            // The holder is set to null even when m is null or nothing was running, so after this
            // call it never holds a stale handle.
            if (holder != null && m != null)
            {
                m.StopCoroutine(holder);
            }
            holder = null;
        }

        public static bool GetActiveSelf(this Component c)
        {
            // activeSelf reads only this object's own flag, so a child of an inactive parent can
            // still report true.
            return c != null && c.gameObject.activeSelf;
        }

        public static void SafeSetActive(this Component c, bool active)
        {
            if (c != null)
            {
                c.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// The scale of the IScaleOwner on the modifier's own object, or null when it has none.
        /// </summary>
        public static CoValueVector3 GetCoScale(this IScaleModifier m)
        {
            return m.transform.GetComponent<IScaleOwner>()?.GetCoScale();
        }
    }
}
