/*
 * Source for a tilemap: cell data by tile position, a root Transform, and loading and unloading of
 * tiles.
 */
using UnityEngine;

namespace Evnonex.Tilemap {
public interface ITileMapDataProvider<CellDataType> {
	CellDataType GetTilemapData(IntVector2 tilepos);
	Transform GetTilemapRootNode();
	ITileController<CellDataType> LoadTile(IntVector2 tilepos);
	void UnloadTile(IntVector2 tilepos);
}

} // namespace Evnonex.Tilemap
