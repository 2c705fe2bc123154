/*
 * Finds the scene object named kNAME, or creates it and keeps it across scene loads, as a shared
 * host for components.
 */
using UnityEngine;

namespace Evnonex
{
    public static class StaticFramework
    {
        public const string kNAME = "_STATIC_";

        public static GameObject GetOrCreate()
        {
            var go = GameObject.Find(kNAME);
            if (null == go)
            {
                go = new GameObject(kNAME);
                GameObject.DontDestroyOnLoad(go);
            }

            return go;
        }
    }
}
