/*
 * Lets a key string be looked up directly as a typed LocalDB.Shared record.
 */
using UnityEngine;

namespace Evnonex
{
    public static class LocalDBExtension
    {
        public static T GetKeyedModel<T>(this string key)  where T : IDbModel => LocalDB.Shared.GetModel<T>(key);
    }
}
