namespace Evnonex {
/// <summary>
/// NORMAL is 0, the default.
/// </summary>
public enum RoomTypes {
	NORMAL,
	BOSS
}

} // namespace Evnonex
