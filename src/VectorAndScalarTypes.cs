/*
 * Defines vector and scalar, two structs that each wrap a single float, convert implicitly to and
 * from float, and serialize as a bare JSON number through a nested converter attached by
 * attribute. Their code is the same and only the type differs. A value of one does not pass as the
 * other without going through float, since C# does not chain two user-defined conversions.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evnonex
{
    [JsonConverter(typeof(Converter))]
    public struct vector
    {
        public float value;

        public vector(float v) { value = v; }
        public static implicit operator float(vector v) { return v.value; }
        public static implicit operator vector(float v) { return new vector(v); }
        
        public class Converter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var v = (vector)value;
                writer.WriteValue(v.value);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                // A JSON null reads as 0 instead of throwing.
                if (reader.TokenType == JsonToken.Null)
                    return new vector(0);

                JToken token = JToken.Load(reader);
                // Loading into a JToken and converting to float accepts integer and floating-point
                // tokens alike.
                return new vector(token.ToObject<float>());
            }

            public override bool CanConvert(Type object_type)
            {
                return typeof(vector).IsAssignableFrom(object_type);
            }
        }

    }

    [JsonConverter(typeof(Converter))]
    public struct scalar {
        public float value;

        public scalar(float v) { value = v; }

        public static implicit operator float(scalar s) { return s.value; }
        public static implicit operator scalar(float v) { return new scalar(v); }

        public class Converter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var v = (scalar)value;
                writer.WriteValue(v.value);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Same rule as vector: a JSON null becomes 0.
                if (reader.TokenType == JsonToken.Null)
                    return new scalar(0);

                JToken token = JToken.Load(reader);
                return new scalar(token.ToObject<float>());
            }

            public override bool CanConvert(Type object_type)
            {
                return typeof(scalar).IsAssignableFrom(object_type);
            }
        }
    }
}
