/*
 * JSON converter for arrays of T stored as arrays of strings: each element is written with
 * ToString and read back through the ToEnum<T> string extension.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evnonex
{
    public class StringEnumArrayConverter<T> : JsonConverter 
    {
        public StringEnumArrayConverter() { }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if(value == null)  { writer.WriteNull(); return; }

            var vs = value as T[];
            writer.WriteStartArray();
            for(int i = 0; i < vs.Length; ++i)
                writer.WriteValue(vs[i].ToString());
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if(reader.TokenType == JsonToken.Null) { return null; }
                
            var token = JToken.Load(reader);
            switch (token.Type) 
            {
                case JTokenType.Array: 
                {
                    var jarray = token as JArray;
                    int i = 0;
                    int num = jarray.Count;
                    var results = new T[num];
                    for(; i < num; ++i)
                        results[i] = jarray[i].Value<string>().ToEnum<T>();
                    return results;
                }
                // A lone string is also accepted and read as a one-element array; "Fire" gives an
                // array holding the single value it parses to.
                case JTokenType.String:
                {
                    var r = new T[1];
                    r[0] = token.Value<string>().ToEnum<T>();
                    return r;
                }
            }
            // Any other token, such as a number or an object, reads as null.
            return null;
        }

        public override bool CanConvert(Type objectType) => true;
    }
}
