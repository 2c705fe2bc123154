using Newtonsoft.Json;

namespace Evnonex
{
	/// <summary>
	/// A weapon the user owns, with its upgrade level.
	/// </summary>
	public class WeaponInstanceDbModel : InstanceDbModel
	{
		/// <summary>
		/// 변경이 있을 때마다 1씩 늘린다.
		/// </summary>
		public const int kVERSION = 0;

		/// <summary>
		/// Screens show the stored level plus one, so the top stored level 9 shows as LV 10 / 10.
		/// </summary>
		public const int kMAX_LEVEL = 9;

		public bool isLocked = false;
		public int level = 0;

		[JsonIgnore]
		public bool IsMaxLevel => level >= kMAX_LEVEL;
	}
}
