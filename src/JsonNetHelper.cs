/*
 * Holds two shared serializer settings: one with Json.NET defaults, and one using
 * ForceJSONSerializePrivatesResolver so every instance field and property is read and written.
 * with_non_public picks between them on each call. Init builds both, and the two Deserialize
 * methods run it first when defaultSettings is still null. Serialize and SerializeBson read the
 * fields as they are.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evnonex
{
    public static class JsonNetHelper
    {
        public static JsonSerializerSettings defaultSettings;

        public static JsonSerializerSettings nonPublicSetting;

        public static void Init()
        {
            defaultSettings = new JsonSerializerSettings()
            {
            };

            nonPublicSetting = new JsonSerializerSettings()
            {
                ContractResolver = new ForceJSONSerializePrivatesResolver(),
            };
        }

        public static T Deserialize<T>(string json, bool with_non_public = true)
        {
            if (defaultSettings == null)
            {
                Init();
            }

            var setting = defaultSettings;
            if (with_non_public)
            {
                setting = nonPublicSetting;
            }

            return JsonConvert.DeserializeObject<T>(json, setting);
        }

        public static T Deserialize<T>(JToken token, bool with_non_public = true)
        {
            if (defaultSettings == null)
            {
                Init();
            }

            var setting = defaultSettings;
            if (with_non_public)
            {
                setting = nonPublicSetting;
            }

            // JTokenReader feeds the existing token to the serializer without first writing it out
            // as text.
            using (var reader = new JTokenReader(token))
            {
                var serializer = JsonSerializer.Create(setting);
                return serializer.Deserialize<T>(reader);
            }
        }


        public static string Serialize(object o, bool with_non_public = true)
        {
            var setting = defaultSettings;
            if (with_non_public)
            {
                setting = nonPublicSetting;
            }
            // The output is indented.
            return JsonConvert.SerializeObject(o, Formatting.Indented, setting);
        }

        public static byte[] SerializeBson(JToken token, bool with_non_public = true)
        {
            var setting = defaultSettings;
            if (with_non_public)
            {
                setting = nonPublicSetting;
            }

            var stream = new MemoryStream();

            using (var writer = new Newtonsoft.Json.Bson.BsonWriter(stream))
            {
                var serializer = JsonSerializer.Create(setting);
                // The token is written through the chosen settings as BSON into the memory stream.
                serializer.Serialize(writer, token);
            }

            // ToArray is read after the writer is disposed, so all data has been flushed;
            // MemoryStream.ToArray still works after the stream has been closed.
            return stream.ToArray();
        }
    }
}
