/*
 * Empty BossRoomSetting subclass; UnicornWitchBattle casts the room setting to this type.
 */
using UnityEngine;

namespace Evnonex
{
	
	public class UnicornBossRoomSetting : BossRoomSetting
	{
	}

}
