using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// One motion of a weapon art: the runner that plays it, its timeline asset and timing events,
	/// its stamina cost and how far the actor moves with it.
	/// </summary>
	public class WeaponMotionModel : IClosable
	{
		[JsonProperty("runner")] public ClassModelValue<WeaponMotionRunner> runner;
		[JsonProperty("motion")] public AssetPath pathMotionAsset;
		[JsonProperty("timings")] public MotionTimingModel[] timings;
		[JsonProperty("stamina")] public float staminaCost;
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
		}
	}
}
