using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// The damage a hit deals, as a scale of the attacker's power, with an optional condition and
	/// repeated hits.
	/// </summary>
	public class DamageModel : IClosable
	{
		[JsonProperty("type")] public DamageTypes type = DamageTypes.PHYSICAL;
		[JsonProperty("scale")] public float scale = 1f;

		[JsonProperty("condition")] public ConditionTypes conditionTypes;
		[JsonProperty("condition-amount")] public float conditionAmount;

		[JsonProperty("multi-hit")] public int multiHitCount;
		[JsonProperty("multi-hit-delays")] public FloatArray multiHitDelays;

		[JsonProperty("hit")] public AssetPath pathHit;

		public void Close()
		{
			multiHitDelays = null;
			pathHit?.Close();
			pathHit = null;
		}
	}
}
