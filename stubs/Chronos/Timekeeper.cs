// Stand-in for Chronos.Singleton<T> and Chronos.Timekeeper (Chronos plug-in): the scene's one
// Timekeeper, and its global clocks looked up by key.
using System;
using UnityEngine;

namespace Chronos
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        static T cached;

        /// The scene's one instance; the scene must hold it.
        public static T instance
        {
            get
            {
                if (cached == null) { cached = FindObjectOfType<T>(); }
                if (cached == null) { throw new InvalidOperationException("Missing '" + typeof(T).Name + "' singleton in the scene."); }
                return cached;
            }
        }

        internal static T TryGetInstance()
        {
            if (cached == null) { cached = FindObjectOfType<T>(); }
            return cached;
        }
    }

    public class Timekeeper : Singleton<Timekeeper>
    {
        /// The global clock with this key, among the clocks on the Timekeeper's object and its children.
        public GlobalClock Clock(string key)
        {
            GlobalClock clock = FindClock(key);
            if (clock == null) { throw new InvalidOperationException("Unknown global clock '" + key + "'."); }
            return clock;
        }

        internal GlobalClock FindClock(string key)
        {
            foreach (GlobalClock clock in GetComponentsInChildren<GlobalClock>(true))
            {
                if (clock.key == key) { return clock; }
            }
            return null;
        }

        /// The clock with this key in the scene's Timekeeper, or null when there is none.
        internal static GlobalClock TryFindClock(string key)
        {
            if (string.IsNullOrEmpty(key)) { return null; }
            Timekeeper keeper = TryGetInstance();
            return keeper == null ? null : keeper.FindClock(key);
        }
    }
}
