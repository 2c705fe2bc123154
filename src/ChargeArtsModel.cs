using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// The charge attack of a weapon art: the time per charge level, the damage scale of each
	/// level and the motion it plays, taken from the art's motions by Build.
	/// </summary>
	public class ChargeArtsModel : DbModel
	{
		[JsonProperty("time")] public float chargeTime;

		/// <summary>
		/// Damage scale per charge level: level 1 reads index 0.
		/// </summary>
		[JsonProperty("damages")] public float[] chargeDamages;

		[JsonProperty("motion")] public string motionName;

		[JsonIgnore] public WeaponMotionModel motion;

		public void Build(WeaponArtsModel arts)
		{
			motion = arts.motions[motionName];
		}

		protected override void DoClose()
		{
			chargeDamages = null;
			motionName = null;
			motion = null;
			base.DoClose();
		}
	}
}
