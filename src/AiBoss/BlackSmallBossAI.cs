namespace Evnonex.AiBoss
{
	/// <summary>
	/// The black small boss, fighting beside the white one after the grey witch: the same moves,
	/// in a rotation shifted so that the two do not use the same move together.
	/// </summary>
	public class BlackSmallBossAI : WhiteSmallBossAI
	{
		// SWORD2, LASER2, BOLT, then back to SWORD2.
		protected override Patterns[] Rotation => new[] { Patterns.SWORD2, Patterns.LASER2, Patterns.BOLT };
	}
}
