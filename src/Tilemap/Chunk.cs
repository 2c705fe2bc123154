using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex.Tilemap
{
    /// <summary>
    /// One block of a Tilemap: the tiles from (x, y) times the chunk dimension. Loading asks the
    /// map's data provider for a controller per tile and hands it the tile's data; unloading gives
    /// every tile back.
    /// </summary>
    public class Chunk<CellDataType> : IClosable where CellDataType : class
    {
        private Tilemap<CellDataType> tilemap;
        private readonly Dictionary<IntVector2, ITileController<CellDataType>> tiles = new Dictionary<IntVector2, ITileController<CellDataType>>();

        public int Index { get; protected set; }
        public IntVector2 ChunkPosition { get; protected set; }
        public bool IsLoaded { get; protected set; }

        /// <summary>
        /// The chunk's area in the map's local space.
        /// </summary>
        public Rect Bound
        {
            get
            {
                var size = tilemap.ChunkViewSize;
                return new Rect(ChunkPosition.x * size.x, ChunkPosition.y * size.y, size.x, size.y);
            }
        }

        public Chunk(Tilemap<CellDataType> tilemap, int index, int x, int y)
        {
            this.tilemap = tilemap;
            Index = index;
            ChunkPosition = new IntVector2(x, y);
        }

        public void Load()
        {
            if (IsLoaded) return;
            IsLoaded = true;

            var dim = tilemap.Setting.insideChunkDimension;
            var provider = tilemap.DataProvider;
            for (int ty = 0; ty < dim.y; ty++)
            {
                for (int tx = 0; tx < dim.x; tx++)
                {
                    var tilepos = new IntVector2(ChunkPosition.x * dim.x + tx, ChunkPosition.y * dim.y + ty);
                    var tile = provider.LoadTile(tilepos);
                    if (tile == null) continue;

                    tiles.Add(tilepos, tile);
                    tile.UpdateTileData(provider.GetTilemapData(tilepos), tilemap.MapToLocal(tilepos), tilepos);
                }
            }
        }

        public void Unload()
        {
            if (!IsLoaded) return;
            IsLoaded = false;

            foreach (var tilepos in tiles.Keys)
            {
                tilemap.DataProvider.UnloadTile(tilepos);
            }
            tiles.Clear();
        }

        /// <summary>
        /// Visits the loaded tiles whose controller is a T.
        /// </summary>
        public void ForEach<T>(Action<T, IntVector2> action) where T : class, ITileController<CellDataType>
        {
            foreach (var pair in tiles)
            {
                if (pair.Value is T t) action(t, pair.Key);
            }
        }

        public void Close()
        {
            Unload();
            tilemap = null;
        }
    }
}
