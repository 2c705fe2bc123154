using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// A boss fight: the battle runner class with its settings, and the monster keys of the big
	/// and the small boss.
	/// </summary>
	public class BossModel : DbModel
	{
		[JsonProperty("runner")] public ClassModelValue<BossBattleRunner> runner;
		[JsonProperty("big-boss")] public string bigBossKey;
		[JsonProperty("small-boss")] public string smallBossKey;

		protected override void DoClose()
		{
			runner?.Close();
			runner = null;
			bigBossKey = null;
			smallBossKey = null;
			base.DoClose();
		}
	}
}
