/*
 * Stage themes, read from JSON by name as CFOREST or RWORKSHOP.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex {

[JsonConverter(typeof(StringEnumConverter))]
public enum StageThemeTypes {
	CFOREST,
	RWORKSHOP
}

} // namespace Evnonex
