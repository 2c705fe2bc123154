using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// The shot a servant fires: its cast, how often and at what cost.
	/// </summary>
	public class ServantShotModel : IClosable
	{
		[JsonProperty("cast")] [JsonConverter(typeof(DataProxy<CastModel>.Converter))]
		public DataProxy<CastModel> castProxy;

		[JsonProperty("recast")] public float recast;
		[JsonProperty("cost")] public float cost;

		/// <summary>
		/// The cast key followed by ".DESC".
		/// </summary>
		public string GetDescKey() => $"{castProxy.Key}.DESC";

		public void Close()
		{
			castProxy?.Close();
			castProxy = null;
		}
	}
}
