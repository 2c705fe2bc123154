/*
 * Tile controller, generic on cell type, that takes cell data plus local and tile positions.
 */
using UnityEngine;

namespace Evnonex.Tilemap {

public interface ITileController<CellDataType> {
	GameObject gameObject { get; }
	void UpdateTileData(CellDataType data, Vector2 localpos, IntVector2 tilepos);
}

} // namespace Evnonex.Tilemap
