/*
 * Holds either one float or a list of floats on top of ValueArray, and the attribute attaches the
 * nested converter that maps that shape onto JSON. A single value, or an unset array, is written
 * as a bare number, and a longer list is written as a JSON array. On reading, a number becomes a
 * single value, an array becomes a list, and any other token becomes a single zero. Implicit
 * conversions let plain floats and float arrays be assigned directly.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evnonex
{
    [JsonConverter(typeof(Converter))]
    public class FloatArray : ValueArray<float>
    {
        public FloatArray() : base() {}
        public FloatArray(float v) : base(v) {}
        public FloatArray(float[] ar) : base(ar) { }
        
        public static implicit operator FloatArray(float v) { return new FloatArray(v); }
        /// <summary>
        /// The constructor hands the array to SetValues, which keeps the reference, so later writes
        /// to the caller's array show through this instance.
        /// </summary>
        public static implicit operator FloatArray(float[] ar) { return new FloatArray(ar); }
        /// <summary>
        /// Returns the backing field itself, which is null when nothing has been set.
        /// </summary>
        public static implicit operator float[](FloatArray ar) { return ar.array; }

        public override FloatArray Clone()
        {
            return new FloatArray(array.Copy());
        }

        public class Converter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null) {
                    writer.WriteNull();
                    return;
                }

                var fa = (FloatArray)value;
                // IsSingleValue is also true when the array is null, and Value then yields
                // default(float), so an unset instance is written as 0 and reads back as a
                // one-element array.
                if (fa.IsSingleValue)
                {
                    writer.WriteValue(fa.Value);
                }
                else
                {
                    writer.WriteStartArray();
                    for (int i = 0, max = fa.Count; i < max; i++)
                    {
                        writer.WriteValue(fa[i]);
                    }
                    writer.WriteEndArray();
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;

                JToken token = JToken.Load(reader);
                var fa = new FloatArray();
                switch(token.Type)
                {
                case JTokenType.Integer:
                case JTokenType.Float:
                    // Integer and floating-point tokens both land here and are read as float.
                    fa.SetSingle(token.Value<float>());
                    break;

                case JTokenType.Array:
                    var objs = token as JArray;
                    var fs = new float[objs.Count];
                    for (int i = 0, max = objs.Count; i < max; ++i)
                    {
                        fs[i] = objs[i].Value<float>();
                    }
                    fa.SetValues(fs);
                    break;

                // Strings, booleans, objects and any other token types produce a single 0 and are
                // not rejected.
                default:
                    fa.SetSingle(0);
                    break;
                }

                return fa;
            }

            public override bool CanConvert(Type objectType)
            {
                return true;
            }
        }
    }
}
