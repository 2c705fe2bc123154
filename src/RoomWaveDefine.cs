/*
 * Serializable wave setup: a Transform node and its MonsterDelegateSpawner array, shown through
 * Odin Inspector.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Evnonex {

[System.Serializable]
public struct RoomWaveDefine {
	public Transform node;
	[ShowInInspector]
	public MonsterDelegateSpawner[] spawners;
}

} // namespace Evnonex
