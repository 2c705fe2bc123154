/*
 * Graph debug display modes: areas, G, H and F scores, penalty, connections and tags.
 */
namespace Pathfinding { 

	public enum GraphDebugMode {
        Areas,
		G,
		H,
		F,
		Penalty,
		Connections,
		Tags
	}
}
