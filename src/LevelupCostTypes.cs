/*
 * Level-up cost kinds, serialized by Json.NET as their names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex {
[JsonConverter(typeof(StringEnumConverter))]
public enum LevelupCostTypes
{
	HERO,
	SERVANT,
	WEAPON
}

} // namespace Evnonex
