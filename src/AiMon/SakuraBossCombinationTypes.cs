/*
 * Combination kinds passed to ISakuraBossServant.HandleRunCombination: THRUST or THROW_SPEAR.
 */
namespace Evnonex.AiMon {

public enum SakuraBossCombinationTypes {
	THRUST,
	THROW_SPEAR
}

} // namespace Evnonex.AiMon
