/*
 * Holds one or several reference-type objects and adds cloning and a nested JSON converter. Clone
 * returns a new instance: when the first element implements ICloneable, every element is cloned
 * through Clone<T>, and otherwise the result of array.Copy() is used. The converter writes a
 * single object, or an unset array, as one JSON object and longer lists as an array of objects. It
 * reads either shape back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Evnonex
{
    public class ObjectArray<T> : ValueArray<T> where T:class
    {
        public ObjectArray() : base() { }

        /// <summary>
        /// An instance with no array clones to another unset instance, not to one holding an empty
        /// array.
        /// </summary>
        public override object Clone()
        {
            if (array == null) {
                return new ObjectArray<T>();
            }

            var p = new ObjectArray<T>();
            // Only the first element decides whether to deep-clone; an empty array and a null
            // first element mean a shallow copy.
            if (array.Length == 0 || (array[0] as ICloneable) == null) {
                p.array = array.Copy();
            } else {
                p.array = new T[array.Length];
                for (int i = 0; i < array.Length; i++) {
                    p.array[i] = (array[i] as ICloneable).Clone<T>();
                }
            }

            return p;
        }

        public class Converter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null) {
                    writer.WriteNull();
                    return;
                }

                var obj = (ObjectArray<T>)value;
                // Each object is turned into text by ToJsonString(true), and that text is written
                // raw between the object start and end calls instead of being passed to the
                // serializer.
                if (obj.IsSingleValue)
                {
                    writer.WriteStartObject();
                    writer.WriteRaw(obj.Value.ToJsonString(true));
                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteStartArray();
                    // The count is read once, and obj[i] stays within range for every i below it.
                    for (int i = 0, max = obj.Count; i < max; i++)
                    {
						writer.WriteStartObject();
                        writer.WriteRaw(obj[i].ToJsonString(true));
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;

                JToken token = JToken.Load(reader);
                var obj = new ObjectArray<T>();

                // Tokens other than an object or an array leave the array null, so the result has
                // Count 0 and Value returns null.
                switch (token.Type)
                {
                case JTokenType.Object:
                    obj.SetSingle(token.ToObject<T>());
                    break;

                case JTokenType.Array:
                    var objs = token as JArray;
                    var array = new List<T>(objs.Count);
                    for (int i = 0, max = objs.Count; i < max; ++i)
                    {
                        var e = objs[i];
                        // Null entries are kept in place, but entries that are neither null nor an
                        // object are dropped, so the list can be shorter than the JSON array and
                        // later indices shift; for example [ {...}, 5, null ] yields two elements,
                        // the object and then null.
                        switch (e.Type)
                        {
                        case JTokenType.Null:
                            array.Add(null);
                            break;
                        case JTokenType.Object:
                            array.Add(e.ToObject<T>());
                            break;
                        }
                    }
                    obj.SetValues(array.ToArray());
                    break;
                }

                return obj;
            }

            public override bool CanConvert(Type objectType)
            {
                return true;
            }
        }
    }
}
