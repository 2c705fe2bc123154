namespace Evnonex {
public enum WeaponEnduranceStates {
	/// <summary>
	/// NORMAL is 0, the default.
	/// </summary>
	NORMAL,
	BREAK
}

} // namespace Evnonex
