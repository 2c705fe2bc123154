/*
 * Servant table row bound by Json.NET: asset and cast keys, shot recast and cost, a buff type, and
 * power and buff values at levels 1 and 10.
 */
using Newtonsoft.Json;

namespace Evnonex
{

[System.Serializable]
public struct ServantTableData
{
	[JsonProperty("key")]
	public string key;

	[JsonProperty("asset")]
	public string pathAssetBundle;

	[JsonProperty("cast")]
	public string castModelKey;

	/// <summary>
	/// Only the level 1 and level 10 end values are stored; no other level has its own field.
	/// </summary>
	[JsonProperty("power-lv1")]
	public float powerLv1;

	[JsonProperty("power-lv10")]
	public float powerLv10;

	[JsonProperty("shot-recast")]
	public float shotRecast;

	[JsonProperty("shot-cost")]
	public float shotCost;

	// 일단 servant table에 넣어둠.
	[JsonProperty("buff")]
	public BuffTypes buff;

	[JsonProperty("buff-lv1")]
	public float buffPowerLv1;

	[JsonProperty("buff-lv10")]
	public float buffPowerLv10;
}

} // namespace Evnonex
