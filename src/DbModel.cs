/*
 * Base record type for LocalDB: it holds the record's key, serialises it as the JSON property
 * "key" ahead of the other properties, and clears it on close.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Evnonex
{
    public class DbModel : ClosableBase, IDbModel
    {
        [JsonIgnore]
        protected string dbKey;
        public DbModel() : base()
        {
        }

        [JsonProperty("key", Order = -100)]
        public string DbKey { get => dbKey; protected set => dbKey = value; }
        public virtual string GetDbKey() => DbKey;

        protected override void DoClose()
        {
            DbKey = null;
        }

        public override string ToString()
        {
            return $"{dbKey}";
        }
    }
}
