namespace Evnonex {

public interface IRoomCleanup {
	/// <summary>
	/// Called when a stage room is cleaned up.
	/// </summary>
	void OnStageRoomCleanup();
}

} // namespace Evnonex
