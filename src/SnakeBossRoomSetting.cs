/*
 * Declares the snake boss room setting, which adds nothing to BossRoomSetting.
 */
using UnityEngine;
using Evnonex.AiMon;

namespace Evnonex
{
	public class SnakeBossRoomSetting : BossRoomSetting
	{
	}
}
