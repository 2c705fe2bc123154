using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// A hero's special skill, run from the skill gauge: the runner class and the cast it fires.
	/// </summary>
	public class HeroSpSkillModel : DbModel
	{
		[JsonProperty("runner")] public ClassModelValue<HeroSpSkillRunner> runner;

		[JsonProperty("cast")] [JsonConverter(typeof(DataProxy<CastModel>.Converter))]
		public DataProxy<CastModel> castProxy;

		protected override void DoClose()
		{
			runner?.Close();
			runner = null;
			castProxy?.Close();
			castProxy = null;
			base.DoClose();
		}
	}
}
