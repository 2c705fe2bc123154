/*
 * Reads the "key" property, the name DbModel serialises its key under, from a JObject; null input
 * or a missing property gives null.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Evnonex
{
    public static class KeyedModelExtension
    {
        public static string ParseKeyFromJObject(this JObject jobj)
        {
            if(jobj == null) return null;
            if(jobj.TryGetValue("key", out var token)) return token.Value<string>();
            return null;
        }
    }
}
