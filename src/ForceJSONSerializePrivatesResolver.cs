using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Reflection;

namespace Evnonex
{
    public class ForceJSONSerializePrivatesResolver : DefaultContractResolver
    {
        /// <summary>
        /// Every instance property and field, public or not, becomes a JSON member and is forced
        /// readable, and writable unless it is a property without a setter. The attribute-based
        /// opt-in and opt-out of the base resolver is bypassed. A property and its backing field
        /// may both appear.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            var PropertyInfos = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            var props = new List<JsonProperty>();

            for (int i = 0; i < PropertyInfos.Length; i++)
            {
                var info = PropertyInfos[i];
                props.Add(base.CreateProperty(info, memberSerialization));
            }

            var fieldInfos = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < fieldInfos.Length; i++)
            {
                var fieldInfo = fieldInfos[i];
                props.Add(base.CreateProperty(fieldInfo, memberSerialization));
            }
            
            for (int i = 0; i < props.Count; i++)
            {
                var prop = props[i];
                // Forcing Writable lets properties with non-public setters and readonly or private
                // fields be filled on deserialize; properties without a setter stay read-only.
                prop.Writable = i >= PropertyInfos.Length || PropertyInfos[i].CanWrite;
                prop.Readable = true;
            }

            return props;
        }
    }
}
