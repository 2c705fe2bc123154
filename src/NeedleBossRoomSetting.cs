/*
 * Names a boss room setting that adds nothing to BossRoomSetting itself.
 */
using Evnonex;
using UnityEngine;

namespace Evnonex
{
	public class NeedleBossRoomSetting : BossRoomSetting
	{

	}
}
