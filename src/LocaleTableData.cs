/*
 * Locale table row bound by Json.NET: a key plus text in four languages, each under a short JSON
 * name.
 */
using Newtonsoft.Json;

namespace Evnonex {

[System.Serializable]
public struct LocaleTableData {
	[JsonProperty("key")]
	public string key;

	// Nation codes
	[JsonProperty("kor")]
	public string korText;

	[JsonProperty("eng")]
	public string engText;

	[JsonProperty("jpn")]
	public string jpnText;

	[JsonProperty("chn")]
	public string chnText;
}

} // namespace Evnonex
