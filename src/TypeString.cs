/*
 * Names a class by its short name within the Evnonex namespace and keeps the resolved Type beside
 * it, so instances can be made from the name alone. In JSON it is the bare class name, and reading
 * that string back resolves the type again through ClassName. New and WarmUpLightPool take
 * instances from CacheManager's light pool, with Activator as the fallback. AddAndCastComponent
 * attaches the type to a GameObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    [JsonConverter(typeof(Converter))]
    public class TypeString : IClosable
    {
        public class Converter : JsonConverter
        {
            public Converter() { }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null) { writer.WriteNull(); return; }

                var v = value as TypeString;
                writer.WriteValue(v.ClassName);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) { return null; }

                var token = JToken.Load(reader);
                // Only a JSON string becomes a TypeString. It is assigned through ClassName, so
                // the type is resolved on load; other tokens read as null.
                if (token.Type == JTokenType.String)
                {
                    TypeString ret = new TypeString();
                    ret.ClassName = token.Value<string>();
                    return ret;
                }
                return null;
            }

            /// <summary>
            /// Limits this converter to TypeString and its subclasses.
            /// </summary>
            public override bool CanConvert(Type object_type) => typeof(TypeString).IsAssignableFrom(object_type);
        }

        protected string className;
        protected Type classType;
        public TypeString() { }

        /// <summary>
        /// Construct TypeString with full className
        /// </summary>
        /// <param name="name"></param>
        public TypeString(string name)
        {
            ClassName = name;
        }

        /// <summary>
        /// The name is resolved case-insensitively as "Evnonex." + name; if that fails, classType
        /// keeps its previous value.
        /// </summary>
        public string ClassName 
        {
            get => className;
            set 
            {
                // Assigning null clears the name but leaves classType as it was. Type.GetType
                // without an assembly name searches only the calling assembly and the core
                // library.
                if (className == value)
                    return;
                className = value;
                if (className != null)
                    classType = Type.GetType("Evnonex.{0}".Form(className), false, true);
            }
        }
        public Type ClassType 
        {
            get => classType; 
            set 
            {
                // Stores Type.Name, which has no namespace, and does not resolve the name again.
                // For example, typeof(Evnonex.Foo) gives "Foo", which ClassName turns back into
                // "Evnonex.Foo". Assigning null leaves className unchanged.
                if (classType == value)
                    return;
                classType = value;
                if (classType != null)
                    className = classType.Name;
            }
        }

        public CacheManager.LightPoolToken<T> WarmUpLightPool<T>(int num, DestroyerFunction dtor = null) => 
            CacheManager.Shared.WarmUpLightPool<T>(num, new CreatorFunction(InternalNew), dtor);
        /// <summary>
        /// Creator handed to the light pool: it appends count new instances of classType to result.
        /// </summary>
        protected void InternalNew(int count, List<object> result)
        {
            for (int i = 0; i < count; ++i)
                result.Add(Activator.CreateInstance(classType));
        }
        public T New<T>() where T : class
        {
            // A pooled instance is used when CacheManager has one; otherwise a new instance is
            // created. An instance that is not a T is closed if it is IClosable, and null is
            // returned.
            var item = CacheManager.Shared.ClaimLightPoolItem(classType) ?? Activator.CreateInstance(classType);
            if (!(item is T r))
            {
                if (item is IClosable c) c.Close();
                return null;
            }
            return r;
        }
        /// <summary>
        /// Uses an explicit cast, so a component that is not a T throws InvalidCastException rather
        /// than returning null as New does.
        /// </summary>
        public T AddAndCastComponent<T>(GameObject go) where T : Component => (T)go.AddComponent(classType);

        public void Close()
        {
            // Clears the fields directly, skipping the property setters and their type resolution.
            className = null;
            classType = null;
        }
    }
}
