namespace Evnonex.AiBoss
{
	/// <summary>
	/// The sensor of one monster action: it holds a target only while no terrain lies between the
	/// sensor and the target, so actions are not aimed through walls.
	/// </summary>
	public class ActorActionSensor : TargetSensor
	{
		protected override bool ValidateTarget(BattleEntity target)
		{
			return base.ValidateTarget(target) && target.TestNoTerrainBetween(WorldPosition2D);
		}
	}
}
