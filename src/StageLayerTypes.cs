/*
 * Stage layers serialized by name; their order differs from NodeTypes, which has the same names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex {

[JsonConverter(typeof(StringEnumConverter))]
public enum StageLayerTypes {
	FX_UNDER,
	OBJECT,
	FX_OVER,
	PROJECTILE
}

}// namespace Evnonex
