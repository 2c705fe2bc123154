using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// The grey witch's room adds where the white and the black small bosses appear.
	/// </summary>
	public class GreyBossRoomSetting : BossRoomSetting
	{
		public Transform posWhite;
		public Transform posBlack;
	}
}
