using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// How a monster picks its actions: each pattern maps an action to the factor from which it is
	/// chosen, one map for attacks (hate factor) and one for moves (survival factor).
	/// </summary>
	public class AiPatternModel : DbModel
	{
		/// <summary>
		/// e.g. {"ATK_IDLE":0, "ATK_AP":0.3, "ATK_KEEP":0.7}: from hate 0.3 on, ATK_AP is chosen.
		/// </summary>
		[JsonProperty("hate")] public Dictionary<AiActionTypes, float> hatePatterns;

		[JsonProperty("survival")] public Dictionary<AiActionTypes, float> survivalPatterns;

		protected override void DoClose()
		{
			hatePatterns = null;
			survivalPatterns = null;
			base.DoClose();
		}
	}
}
