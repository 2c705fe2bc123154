namespace Evnonex.AiBoss
{
	/// <summary>
	/// The black small boss, fighting beside the white one after the grey witch: the white one's
	/// AI, given the same room setting and battle by GreyWitchBattle.
	/// </summary>
	public class BlackSmallBossAI : WhiteSmallBossAI
	{
	}
}
