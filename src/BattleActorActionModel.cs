using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// One monster action: its runner class and settings, the motion and hit timings it plays, and
	/// what it costs and when it may run again.
	/// </summary>
	public class BattleActorActionModel : IClosable
	{
		[JsonProperty("runner")] public ClassModelValue<ActorMotionActionRunner> runner;
		[JsonProperty("motion")] public AssetPath pathMotionAsset;
		[JsonProperty("timings")] public MotionTimingModel[] timings;

		/// <summary>
		/// Name of the actor's sensor child that must see a target for this action; none when null.
		/// </summary>
		[JsonProperty("sensor")] public string sensorName;

		[JsonProperty("cost")] public float cost;
		[JsonProperty("priority")] public int priority;
		[JsonProperty("recast")] public float recastTime;
		[JsonProperty("moving-scale")] public float movingScale = 1f;

		public void Close()
		{
			runner?.Close();
			runner = null;
			pathMotionAsset?.Close();
			pathMotionAsset = null;
			if (timings != null) {
				foreach (var it in timings)
					it?.Close();
			}
			timings = null;
			sensorName = null;
		}
	}
}
