namespace Pathfinding {

	/// <summary>
	/// Heuristic to use for pathfinding.
	/// </summary>
	public enum Heuristic {
		/// <summary>
		/// Manhattan adds the axis distances, Euclidean uses straight-line distance, and None turns
		/// the heuristic off.
		/// </summary>
		Manhattan,
		DiagonalManhattan,
		Euclidean,
		None
	}
}
