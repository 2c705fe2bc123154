/*
 * One combo input: its type, evasion flag, charge level, timestamp and whether stamina suffices.
 */
namespace Evnonex {

public struct InputInfo {

	public ComboInputTypes type;
	public bool evasion;
	public int chargeLevel;
	public float timeStamp;
	public bool enoughStamina;
}

} // namespace Evnonex
