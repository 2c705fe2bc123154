/*
 * Holds JSON fragments that are turned into objects on first use and then cached. ClassModelValue
 * pairs a type string, used to build new instances, with a model object that is deserialized on
 * the first GetSharedModel call. ModelValue holds any JSON token, and its Converter reads raw
 * tokens and writes back either the cached model or the untouched token. In both, the first
 * deserialization drops the JSON, and Close closes and releases the cached model.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Evnonex
{
    public class ClassModelValue<CLASSTYPE> : IClosable where CLASSTYPE : class
    {
        [Newtonsoft.Json.JsonProperty("class")]
        public TypeString classType;
        [Newtonsoft.Json.JsonProperty("model")]
        public JObject modelJson;
        [Newtonsoft.Json.JsonIgnore]
        public IClosable cachedModel;

        public virtual void Close()
        {
            classType?.Close();
            classType = null;
            modelJson = null;
            this.cachedModel?.Close();
            this.cachedModel = null;
        }

        public CLASSTYPE New()
        {
            // Builds through the stored type string, so classType must be set; the cached model
            // plays no part.
            return this.classType.New<CLASSTYPE>();
        }

        public T NewClassCast<T>() where T : class
        {
            return this.classType.New<T>();
        }

        public T GetSharedModel<T>() where T : class
        {
            // Returns null only when neither a cached model nor JSON is held.
            if (cachedModel == null && modelJson == null)
                return null;
            // The as-cast gives null when the cached object is not a T, so later calls must ask
            // for a type compatible with the first one.
            if (cachedModel != null)
                return cachedModel as T;
            var model = modelJson.ToObject<T>();
            // Only models that implement IClosable are kept here, which is what lets Close close
            // them.
            this.cachedModel = model as IClosable;
            this.modelJson = null;
            return model;
        }
    }

    /// <summary>
    /// The attribute makes Json.NET route every ModelValue through the nested Converter.
    /// </summary>
    [JsonConverter(typeof(Converter))]
    public class ModelValue : IClosable
    {
        public JToken token;
        public IClosable cachedModel;

        public void Close()
        {
            this.token = null;
            this.cachedModel?.Close();
            this.cachedModel = null;
        }

        public T GetModel<T>() where T : class
        {
            if (cachedModel == null && token == null)
                return null;
            if (cachedModel != null)
                return cachedModel as T;
            var model = token.ToObject<T>();
            this.cachedModel = model as IClosable;
            this.token = null;
            return model;
        }

        public class Converter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }

                var mv = value as ModelValue;
                // The cached model is preferred over the token, so edits made to a model obtained
                // from GetModel are what gets written.
                if (mv.cachedModel != null)
                    JObject.FromObject(mv.cachedModel).WriteTo(writer);
                else if (mv.token != null)
                    mv.token.WriteTo(writer);
                else
                    writer.WriteNull();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                // The token is stored as it is; conversion to a model type waits until GetModel.
                ModelValue mv = new ModelValue() { token = JToken.Load(reader) };
                return mv;
            }

            public override bool CanConvert(Type objectType)
            {
                // Also accepts subclasses of ModelValue.
                return typeof(ModelValue).IsAssignableFrom(objectType);
            }
        }
    }
}
