/*
 * Bit values; SeparateAndUnityInit combines SeparateThread and UnityInit, which gives 3.
 */
namespace Pathfinding
{
	public enum GraphUpdateThreading
	{
		UnityThread = 0,
		SeparateThread = 1 << 0,
		UnityInit = 1 << 1,
		UnityPost = 1 << 2,
		SeparateAndUnityInit = SeparateThread | UnityInit
	}
}
