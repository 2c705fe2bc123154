/*
 * Callbacks a servant takes from a BattleActor boss: follow, or run a combination.
 */
namespace Evnonex.AiMon {
public interface ISakuraBossServant
{
	void HandleFollowMe(BattleActor boss);
	void HandleRunCombination(SakuraBossCombinationTypes type);
}

} // namespace Evnonex.AiMon
