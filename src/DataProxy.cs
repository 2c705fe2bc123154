/*
 * Wraps a reference to a LocalDB record of type T by its string key and resolves it lazily.
 * Reading Value looks the key up in LocalDB.Shared and caches the result. Changing Key drops the
 * cache, while assigning Value takes the key from the model. The nested Converter writes a proxy
 * as its bare key, or as the model's own JSON when IsInlineData is set. It reads either form back,
 * and inline models with a key are stored in LocalDB as they are read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evnonex
{
    public class DataProxy<T> : IClosable, ICloneable where T : class, IDbModel 
    {
        /// <summary>
        /// Only the key is stored; nothing is looked up until Value is read, and the proxy starts
        /// as non-inline.
        /// </summary>
        public DataProxy(string key = null)
        {
            Key = key;
            IsInlineData = false;
        }
        
        #region IClosable & ICloneable
        public void Close()
        {
            // Clears the field directly rather than through Key. The proxy ends with no key and no
            // cached model, and the model itself is not closed here.
            key = null; 
            cachedReference = null;
            IsInlineData = false;
        }
        
        /// <summary>
        /// The copy gets the key and the inline flag but no cached model, so its first Value read
        /// goes to LocalDB again.
        /// </summary>
        public object Clone()
        {
            var model = new DataProxy<T>();
            model.CopyFrom(this);
            return model;
        }
        #endregion
        
        #region public Proerties
        /// <summary>
        /// Set to true only by the Converter when a proxy is read from a JSON object, and copied by
        /// CopyFrom. It makes WriteSingle emit the whole model instead of the key.
        /// </summary>
        public bool IsInlineData { get; protected set; }

        /// <summary>
        /// 主 Key 可以修改
        /// </summary>
        public string Key 
        {
            get => key;
            set 
            {
                // Assigning the same string is a no-op that keeps the cache. Any different key,
                // null included, discards the cached model so the next Value read resolves the new
                // key.
                if (key == value)
                    return;
                cachedReference = null;
                key = value;
            } 
        }

        /// <summary>
        /// 存取實際上的資料 
        /// </summary>
        public T Value
        {
            get
            {
                // With a null key no lookup is made. A null key or a miss logs an error and
                // returns null, which is not cached, so the lookup is tried again on every later
                // read.
                if(cachedReference == null)
                {
                    if(key != null)
                        cachedReference = LocalDB.Shared.GetModel<T>(key);
                    if(cachedReference == null) KyExtension.DError("Key({0})에 해당하는 Data가 존재하지 않음".Form(key));
                }
                return cachedReference;
            }

            // Writes the key field directly, bypassing the Key setter, so the model just assigned
            // stays cached. Assigning null clears the cache but leaves the old key, so a later
            // read looks that key up again.
            set 
            {
                if (cachedReference == value)
                    return;
                cachedReference = value;
                if(cachedReference != null)
                    key = cachedReference.GetDbKey();
            }
        }
        #endregion
        #region public methods
        public void CopyFrom(DataProxy<T> src)
        {
            // Goes through the Key setter, so this proxy's cache is dropped only when src's key
            // differs from the current one.
            Key = src.key;
            IsInlineData = src.IsInlineData;
        }
        #endregion

        #region Json Serialization
        public class Converter : JsonConverter 
        {
            public Converter() { }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if(value == null)  { writer.WriteNull(); return; }

                var t = value.GetType();
                // Accepts either a single proxy or a DataProxy<T>[]; an array is written as a JSON
                // array of single entries.
                if(t.IsArray)
                {
                    var vs = value as DataProxy<T>[];
                    writer.WriteStartArray();
                    for(int i = 0; i < vs.Length; ++i) 
                        WriteSingle(vs[i], writer);
                    writer.WriteEndArray();
                }
                else
                {
                    var v = value as DataProxy<T>;
                    WriteSingle(v, writer);
                }
            }

            /// <summary>
            /// Example: a non-inline proxy with key "sword" writes the string "sword". An inline
            /// proxy whose Value resolves writes an object holding the model's JSON text. An inline
            /// proxy that does not resolve falls back to its key, which may be null.
            /// </summary>
            void WriteSingle(DataProxy<T> k, JsonWriter w)
            {
                if (k == null) { w.WriteNull(); return; }
                if (k.IsInlineData)
                {
                    T model = k.Value;
                    if (model != null)
                    {
                        w.WriteStartObject();
                        w.WriteRaw(JsonNetExtension.ToJsonString(model, true));
                        w.WriteEndObject();
                    }
                    else
                    { 
                        w.WriteValue(k.Key);
                    }
                }
                else
                {
                    w.WriteValue(k.Key);
                }
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if(reader.TokenType == JsonToken.Null) { return null; }
                
                var token = JToken.Load(reader);
                // The token type picks the form: a string becomes a key-only proxy, an object an
                // inline proxy, and an array a DataProxy<T>[]. Any other token yields null.
                switch (token.Type) 
                {
                    case JTokenType.String:     return ParseFromString(token);
                    case JTokenType.Object:     return ParseFromObject(token);
                    case JTokenType.Array:      return ParseFromArray(token as JArray);
                }
                return null;
            }

            DataProxy<T>[] ParseFromArray(JArray jarray)
            { 
                var rs = new DataProxy<T>[jarray.Count];
                for(int i = 0; i < jarray.Count; ++i)
                {
                    var jt = jarray[i];
                    // Array slots whose token is neither a string nor an object stay null.
                    switch (jt.Type) 
                    {
                        case JTokenType.String:     rs[i] = ParseFromString(jt); break;
                        case JTokenType.Object:     rs[i] = ParseFromObject(jt); break;
                    }
                }
                return rs;
            }
            
            DataProxy<T> ParseFromObject(JToken token)
            {
                var entry = new DataProxy<T>();
                // Deserializes the object as T, and the Value setter takes the proxy's key from
                // GetDbKey. When that key is non-null the model also goes to LocalDB.UpdateData,
                // which may close and replace an existing record with the same key.
                entry.Value = token.ToObject<T>();
                entry.IsInlineData = true;
                if(entry.Key != null) LocalDB.Shared.UpdateData(entry.Value);
                return entry;
            }

            DataProxy<T> ParseFromString(JToken token)
            { 
                var entry = new DataProxy<T>();
                entry.Key = token.Value<string>();
                return entry;
            }

            public override bool CanConvert(Type objectType) => true;
        }
        #endregion

        #region private variables
        /// <summary>
        /// Backing field for Key; the Value setter writes it directly so that the cache is kept.
        /// </summary>
        protected string key;
        /// <summary>
        /// Resolved model; null means it has not been looked up yet or was not found.
        /// </summary>
        private T cachedReference;
        #endregion
    }
}
