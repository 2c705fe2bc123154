/*
 * Declares SakuraBossRoomSetting as a BossRoomSetting with no added members.
 */
using UnityEngine;

namespace Evnonex
{
	public class SakuraBossRoomSetting : BossRoomSetting
	{
	}
}
