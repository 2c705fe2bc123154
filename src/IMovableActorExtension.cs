using UnityEngine;

namespace Evnonex
{
	public static class IMovableActorExtension
	{
		/// <summary>
		/// A one-point path, from the CacheManager light pool when it has one.
		/// </summary>
		public static PooledList<Vector2> ToPooledList(this Vector2 self)
		{
			var result = CacheManager.Shared?.ClaimLightPoolItem<PooledList<Vector2>>() ?? new PooledList<Vector2>(1);
			result.list.Add(self);
			return result;
		}

		/// <summary>
		/// Where the actor is heading; when it stands still, where it last went.
		/// </summary>
		public static Vector2 GetVelocityDirection(this IMovableActor self)
		{
			var unit = self as BasicMovingUnit;
			if (unit != null)
				return unit.LastVelocityDirection;
			return self.Velocity.sqrMagnitude > 0f ? self.Velocity.normalized : self.Actor.LookDirection;
		}

		/// <summary>
		/// Reflects the velocity off a surface with the given normal, keeping its speed.
		/// </summary>
		public static void Bounce(this IMovableActor self, Vector2 normal)
		{
			var v = self.Velocity;
			var n = normal.normalized;
			self.Velocity = v - 2f * Vector2.Dot(v, n) * n;
		}
	}
}
