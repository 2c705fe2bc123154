namespace Pathfinding
{
	/// <summary>
	/// Type of collider to use for detecting obstacles.
	/// </summary>
	public enum ColliderType {
		/// <summary>
		/// Sphere is 0, the default.
		/// </summary>
		Sphere,
		Capsule,
		Ray
	}
}
