using System;
using Keiwando.BigInteger;
using Newtonsoft.Json;

namespace Evnonex
{

/// <summary>
/// One level-up price: the souls it costs to go from this level to the next.
/// </summary>
[Serializable]
public struct LevelupCostTableData
{
	[JsonProperty("type")]
	public LevelupCostTypes type;

	[JsonProperty("level")]
	public int level;

	[JsonProperty("cost")]
	public long cost;

	[JsonProperty("scale")]
	public float scale;

	/// <summary>
	/// cost × scale, e.g. 1000 × 1.5 = 1500 souls.
	/// </summary>
	public BigInteger CostScaled => (BigInteger)(long)Math.Round(cost * (double)scale);
}

} // namespace Evnonex
