using Evnonex.Battle;
using UnityCommonLab;
using UnityCommonLab.BoundingObject;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Sakura room uses the base settings unchanged.
	/// </summary>
	public class SakuraBossRoomSetting : BossRoomSetting
	{
	}
}
