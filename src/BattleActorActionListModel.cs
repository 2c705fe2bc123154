using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// The actions of a monster, keyed by the action (state) name its AI runs them by.
	/// </summary>
	public class BattleActorActionListModel : DbModel
	{
		[JsonProperty("actions")] public Dictionary<string, BattleActorActionModel> actionMap;

		protected override void DoClose()
		{
			if (actionMap != null) {
				foreach (var it in actionMap.Values)
					it?.Close();
			}
			actionMap = null;
			base.DoClose();
		}
	}
}
