using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// One timing event of a motion: the damage it deals, the effect it spawns, and how hard it
	/// pushes and breaks toughness.
	/// </summary>
	public class MotionTimingModel : IClosable
	{
		[JsonProperty("damage")] public DamageModel damage;

		[JsonProperty("fx")] [JsonConverter(typeof(DataProxy<FxModel>.Converter))]
		public DataProxy<FxModel> fxProxy;

		[JsonProperty("push")] public float pushScale = 1f;
		[JsonProperty("tough")] public float toughReductionScale = 1f;

		public void Close()
		{
			damage?.Close();
			damage = null;
			fxProxy?.Close();
			fxProxy = null;
		}
	}
}
