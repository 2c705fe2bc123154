namespace Evnonex
{
	/// <summary>
	/// How an actor moves and evades with a weapon art, filled from the weapon arts table.
	/// </summary>
	public class ArtsMovingModel
	{
		public float walkVelocity;
		public float walkBrake;
		public float accel;
		public float dashTime;
		public float dashScaleMax;
		public float moveBoostScale;
		public float moveBoostTime;
		public float evasionSpeed;
		public float evasionTime;
		public float evasionCost;
		public float evasionCooltime;
	}
}
