using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	/// <summary>
	/// Warms, once at boot, the light pools the game claims from. Pools claimed without a warm-up
	/// of their own are created here, since ClaimLightPoolItem gives null for a missing pool.
	/// </summary>
	public static class GlobalPooling
	{
		const int kCOLLIDER_BUFFER_SIZE = 16;

		public static void Pooling()
		{
			Scheduler.Pooling();
			TimeScaler.Pooling();
			InterpolationExtension.Pooling();
			LightHitSensor.Pooling();
			Damage.Pooling();
			BattleHelper.Pooling();

			var cache = CacheManager.Shared;
			cache.WarmUpLightPool<DistanceInfo>(32, (count, result) => {
				for (int i = 0; i < count; ++i)
					result.Add(new DistanceInfo());
			});
			cache.WarmUpLightPool<Collider2D[]>(4, (count, result) => {
				for (int i = 0; i < count; ++i)
					result.Add(new Collider2D[kCOLLIDER_BUFFER_SIZE]);
			});
			cache.WarmUpLightPool<List<Collider2D>>(4, (count, result) => {
				for (int i = 0; i < count; ++i)
					result.Add(new List<Collider2D>(kCOLLIDER_BUFFER_SIZE));
			});
			cache.WarmUpLightPool<List<HpUnitTargetInfo>>(4, (count, result) => {
				for (int i = 0; i < count; ++i)
					result.Add(new List<HpUnitTargetInfo>());
			});
			cache.WarmUpLightPool<HashSet<HpUnitTargetInfo>>(4, (count, result) => {
				for (int i = 0; i < count; ++i)
					result.Add(new HashSet<HpUnitTargetInfo>());
			});
			cache.WarmUpLightPool<PooledList<Vector2>>(8, (count, result) => {
				for (int i = 0; i < count; ++i)
					result.Add(new PooledList<Vector2>(8));
			});
		}
	}
}
