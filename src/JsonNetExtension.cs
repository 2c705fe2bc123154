/*
 * Extension methods over Json.NET tokens. They cover key lookups on JObject, and deserialization
 * and text or BSON serialization routed through JsonNetHelper with its public-only or all-members
 * settings. They also provide a reflection bridge to the generic ToObject and a deep copy by JSON
 * round trip. The rest parse FloatRandomValue arrays and FloatRandomVector sets from either a
 * single scalar or a JSON array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Evnonex
{
    public static class JsonNetExtension
    {
        public static string GetStringValue(this JObject self, string key)
        {
            JToken token;
            // A missing key yields null; a present key is converted to string by Value<string>.
            if (self.TryGetValue(key, out token))
            {
                return token.Value<string>();
            }
            return null;
        }

        public static string JsonString(this JObject self, string key)
        {
            // Unlike GetStringValue, a missing key makes self[key] null, and the ToString call
            // then throws a NullReferenceException.
            return self[key].ToString();
        }
        
        public static T Deserialize<T>(this JObject self, string key, bool with_non_public = true)
        {
            JToken token;
            if (self.TryGetValue(key, out token))
            {
                return JsonNetHelper.Deserialize<T>(token, with_non_public);
            }
            // A missing key gives default(T): null for classes, zero for numbers.
            return default(T);
        }
        public static T Deserialize<T>(this JToken self, bool with_non_public = true)
        {
            return JsonNetHelper.Deserialize<T>(self, with_non_public);
        }
        
        public static byte[] SerializeBson(this JToken token, bool with_non_public = true)
        {
            return JsonNetHelper.SerializeBson(token, with_non_public);
        }

        public static JObject ToJObject(this object o)
        {
            // Uses Json.NET's default serializer, not the helper's settings, so non-public members
            // are not included.
            return JObject.FromObject(o);
        }

        public static string ToJsonString(this object o, bool with_non_public = true)
        {
            if (o == null)
            {
                return null;
            }
            return JsonNetHelper.Serialize(o, with_non_public);
        }

        static MethodInfo miToValue;
        public static object ToObjectWith(this JToken token, System.Type type)
        {
            // The parameterless ToObject<T> is looked up once and cached in a static field; each
            // call still builds a closed generic method for the requested type.
            if (miToValue == null)
            {
                miToValue = typeof(JToken).GetMethod("ToObject", System.Type.EmptyTypes);
            }
            return miToValue.MakeGenericMethod(type).Invoke(token, null);
        }

        public static T CloneWithJson<T>(this T src)
        {
            if (ReferenceEquals(src, null))
            {
                return default(T);
            }
            // Round-trips with JsonConvert defaults, so only the members the default contract
            // resolver picks are copied; a null source returns default(T) without serializing.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(src));
        }

        public static FloatRandomVector ToFloatRandomVector(this JToken token, int confirm_count = -1)
        {
            var frvs = token.ToFloatRandomValueArray(confirm_count);
            if (frvs != null)
            {
                return new FloatRandomVector(frvs);
            }
            return null;
        }
        public static FloatRandomValue[] ToFloatRandomValueArray(this JToken token, int confirm_length = -1)
        {
            FloatRandomValue[] frvs = null;
            switch (token.Type)
            {
                case JTokenType.Array:
                    var jArray = token as JArray;
                    // A negative confirm_length accepts any length; otherwise a length mismatch
                    // leaves frvs null, so the method returns null. Each element is parsed from
                    // its string form.
                    if (confirm_length < 0 || confirm_length == jArray.Count)
                    {
                        frvs = new FloatRandomValue[jArray.Count];
                        int i = 0;
                        foreach (var item in jArray)
                        {
                            frvs[i].Parse(item.Value<string>()); ++i;
                        }
                    }
                    break;

                case JTokenType.String:
                case JTokenType.Float:
                case JTokenType.Integer:
                    // A confirm_length of 1 or less accepts a scalar, which yields a one-element
                    // array; 2 or more returns null.
                    if (confirm_length > 0 && confirm_length != 1)
                    {
                        return null;
                    }
                    frvs = new FloatRandomValue[1];
                    frvs[0].Parse(token.Value<object>());
                    break;
            }
            // Other token types, such as objects, null or booleans, fall through and return null.
            return frvs;
        }

        public static FloatRandomVector[] ToFloatRandomVectorArray(this JToken token, int vector_confirm_length = -1)
        {
            FloatRandomVector[] fvs = null;
            switch (token.Type)
            {
                case JTokenType.Array:
                    var jArray = token as JArray;
                    // Any non-array token returns null. Inside an array each element becomes its
                    // own vector, null where its length differs from vector_confirm_length.
                    fvs = new FloatRandomVector[jArray.Count];
                    int i = 0;
                    foreach (var item in jArray)
                    {
                        fvs[i] = item.ToFloatRandomVector(vector_confirm_length); ++i;
                    }
                    break;
            }
            return fvs;
        }
    }
}
