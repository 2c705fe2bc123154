/*
 * Room table row: a StageThemeTypes theme and a name, bound by Json.NET.
 */
using Newtonsoft.Json;

namespace Evnonex {

[System.Serializable]
public struct RoomTableData {

	[JsonProperty("theme")]
	public StageThemeTypes theme;

	[JsonProperty("name")]
	public string name;
}

} // namespace Evnonex
