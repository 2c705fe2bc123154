namespace Evnonex {

public struct StageRoomData {
	/// <summary>
	/// Holds only the room's asset path.
	/// </summary>
	public AssetPath path;
}

} // namespace Evnonex
