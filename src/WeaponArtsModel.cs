using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// A weapon art (one per weapon type): its combo FSM, animator, motions and charge attack from
	/// the DB file, and its moving and endurance values from the weapon arts table.
	/// </summary>
	public class WeaponArtsModel : DbModel
	{
		[JsonProperty("combo")] public AssetPath pathCombo;
		[JsonProperty("ani")] public AssetPath pathAniController;

		/// <summary>
		/// Motions by the motion name of the combo FSM states.
		/// </summary>
		[JsonProperty("motions")] public Dictionary<string, WeaponMotionModel> motions;

		[JsonProperty("charge")] [JsonConverter(typeof(DataProxy<ChargeArtsModel>.Converter))]
		public DataProxy<ChargeArtsModel> defaultChargeArtsProxy;

		[JsonIgnore] public WeaponTypes weaponType;
		[JsonIgnore] public ArtsMovingModel moving;
		[JsonIgnore] public GeneralGrades toughReductionGrade;
		[JsonIgnore] public float enduranceReduceScale;

		public void SetupWithDB(ref WeaponArtsTableData db)
		{
			weaponType = db.artsType;
			toughReductionGrade = db.toughReductionGrade;
			enduranceReduceScale = db.enduranceReduceScale;
			moving = new ArtsMovingModel {
				walkVelocity = db.movingWalkVelocity,
				walkBrake = db.movingWalkBrake,
				accel = db.movingAccel,
				dashTime = db.movingDashTime,
				dashScaleMax = db.movingDashScale,
				moveBoostScale = db.movingBoostScale,
				moveBoostTime = db.movingBoostTime,
				evasionSpeed = db.movingEvasionSpeed,
				evasionTime = db.movingEvasionDuration,
				evasionCost = db.movingEvasionCost,
				evasionCooltime = db.movingEvasionCooltime,
			};
		}

		/// <summary>
		/// Toughness taken off the target per hit, by the art's grade.
		/// </summary>
		public float GetToughReduction()
		{
			switch (toughReductionGrade) {
				case GeneralGrades.S: return 40f;
				case GeneralGrades.A: return 30f;
				case GeneralGrades.B: return 20f;
				case GeneralGrades.C: return 10f;
				default: return 5f;
			}
		}

		protected override void DoClose()
		{
			pathCombo?.Close();
			pathCombo = null;
			pathAniController?.Close();
			pathAniController = null;
			if (motions != null) {
				foreach (var it in motions.Values)
					it?.Close();
			}
			motions = null;
			defaultChargeArtsProxy?.Close();
			defaultChargeArtsProxy = null;
			moving = null;
			base.DoClose();
		}
	}
}
