using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// Shared data of every actor: the prefab path, AI states, movement and the defense set up from
	/// the defense table.
	/// </summary>
	public abstract class ActorBaseModel : DbModel
	{
		[JsonProperty("path")] public AssetPath pathAsset;

		/// <summary>
		/// AI runner class per AI state, e.g. {"SLEEP":"AiMon.BasicSleep"}.
		/// </summary>
		[JsonProperty("ai")] public Dictionary<BattleActor.AiStates, TypeString> aiRunners;

		[JsonProperty("defense")] public DefenseModel defense;
		[JsonProperty("toughness")] public ToughnessModel toughness;

		[JsonProperty("rotate")] public float rotateSpeed;
		[JsonProperty("speed")] public float movingSpeed;
		[JsonProperty("brake")] public GeneralGrades brakeGrade;
		[JsonProperty("soul")] public int soulDrop;

		protected override void DoClose()
		{
			pathAsset?.Close();
			pathAsset = null;
			if (aiRunners != null) {
				foreach (var it in aiRunners.Values)
					it?.Close();
			}
			aiRunners = null;
			defense?.Close();
			defense = null;
			toughness = null;
			base.DoClose();
		}
	}
}
