/*
 * Splits a tile grid into rectangular chunks and answers tile, chunk and coordinate queries over
 * it. InitChunks builds the chunks row by row. It keeps them in a list, where chunk (x, y) sits at
 * index y * xamount + x, and in a dictionary keyed by an XXHash of the chunk coordinates.
 * ResizeMapDimension and InitChunksWithMapDimensions work out chunk counts from a map size and
 * then call InitChunks. Tile data comes from the data provider, and world positions are converted
 * through the provider's root node transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex.Tilemap
{
    public class Tilemap<CellDataType> : ClosableBase where CellDataType : class
    {
        #region SettingData
        /// <summary>
        /// Sets the number of tiles per chunk on each axis and the size of one tile in the root
        /// node's local space.
        /// </summary>
        public class SettingData
        {
            public IntVector2 insideChunkDimension = new IntVector2(5, 10);                                                  // x, y
            public Vector2 tileViewSize = new Vector2(64.0f, 64.0f);
        }

        protected SettingData setting;
        #endregion

        #region Instantiation
        private ITileMapDataProvider<CellDataType> dataProvider;
        public Tilemap(ITileMapDataProvider<CellDataType> provider, SettingData setting = null)
        {
            if(setting == null)
            {
                setting = new SettingData();
            }

            this.Setting = setting;
            this.DataProvider = provider;
        }

        /// <summary>
        /// After closing, Setting and DataProvider are null, so queries that read them throw
        /// NullReferenceException.
        /// </summary>
        protected override void DoClose()
        {
            this.Setting = null;
            this.DataProvider = null;
        }
        #endregion

        #region Properties
        public SettingData Setting
        {
            get { return setting; }
            // Assigning a setting also refreshes ChunkViewSize. Assigning null, as DoClose does,
            // leaves the old ChunkViewSize in place.
            protected set
            {
                setting = value;
                if(setting != null )
                {
                    this.ChunkViewSize =  Setting.insideChunkDimension * Setting.tileViewSize;
                }
            }
        }
        public ITileMapDataProvider<CellDataType> DataProvider { get { return dataProvider; } protected set { dataProvider = value; } }
        public int CountTilePerChunk { get { return Setting.insideChunkDimension.x * Setting.insideChunkDimension.y; } }
        public Vector2 ChunkViewSize { get; protected set; }
        public Vector2 TotalChunkViewSize { get { return ChunkMapDimension * ChunkViewSize; } }
        #endregion

        #region Method
        #region Generation
        private Gamelogic.Extensions.Internal.HashFunctions.XXHash hashFunc;

        public Chunk<CellDataType> GetChunkWithChunkLocation(int chunk_x, int chunk_y)
        {
            uint hash = GetChunkHash(chunk_x, chunk_y);
            Chunk<CellDataType> result;
            if (chunkMap.TryGetValue(hash, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// FloorToInt on the float quotient rounds negative tiles down. With 5 tiles per chunk,
        /// tile x 12 is in chunk 2 and tile x -1 in chunk -1. A chunk outside the built range gives
        /// null.
        /// </summary>
        public Chunk<CellDataType> GetChunkWithTileLocation(IntVector2 tilepos)
        {
            // 타일 포지션을 청크번호화
            var chunk_x = Mathf.FloorToInt((float)tilepos.x / Setting.insideChunkDimension.x);
            var chunk_y = Mathf.FloorToInt((float)tilepos.y / Setting.insideChunkDimension.y);

            return GetChunkWithChunkLocation(chunk_x, chunk_y);
        }

        /// <summary>
        /// The integer division already drops the remainder before FloorToInt. With the default 50
        /// tiles per chunk, index 120 gives list entry 2. An index past the last chunk throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Chunk<CellDataType> GetChunk(int tile_mapindex)
        {
            // 타일 맵인덱스를 청크번호화
            var chunk_num = Mathf.FloorToInt(tile_mapindex / CountTilePerChunk);
            return chunks[chunk_num];
        }

        // 위치 타일 얻기
        public CellDataType GetTileData(IntVector2 tilepos)
        {
            var pos_chunk = GetChunkWithTileLocation(tilepos);
            // The chunk only limits the query; the data itself is read from the provider by tile
            // position, not from the chunk.
            if (pos_chunk != null)
            {
                return DataProvider.GetTilemapData(tilepos);
            }

            return null;
        }

        public Vector2 MapToLocal(IntVector2 tilepos)
        {
            return tilepos * Setting.tileViewSize;
        }

        public Vector2 MapToWorld(IntVector2 tilepos)
        {
            var local = MapToLocal(tilepos);
            return DataProvider.GetTilemapRootNode().TransformPoint( local);
        }

        /// <summary>
        /// Each axis is floored, so a negative local coordinate maps to a negative tile rather than
        /// tile 0.
        /// </summary>
        public IntVector2 WorldToMap(Vector2 world_pos)
        {
            var local = DataProvider.GetTilemapRootNode().InverseTransformPoint( world_pos.ToXY0()).XY();
            var x_and_y = local.DivEach(Setting.tileViewSize);
            IntVector2 result = new IntVector2(Mathf.FloorToInt(x_and_y.x), Mathf.FloorToInt(x_and_y.y));
            return result;
        }

        public CellDataType GetTileDataWithWorldPosition(Vector2 world_pos)
        {
            return this.GetTileData(WorldToMap(world_pos));
        }

        public IntVector2 ChunkMapDimension { get; protected set; }
        private Dictionary<uint, Chunk<CellDataType>> chunkMap = new Dictionary<uint, Chunk<CellDataType>>();
        private List<Chunk<CellDataType>> chunks = new List<Chunk<CellDataType>>();

        /// <summary>
        /// An axis with a chunk size of zero takes the whole map length, giving one chunk on that
        /// axis. Otherwise counts round up, e.g. a 12 x 25 map with 5 x 10 chunks gives 3 x 3
        /// chunks.
        /// </summary>
        public void ResizeMapDimension(int map_dx, int map_dy)
        {
            if(Setting.insideChunkDimension.x == 0)
            {
                Setting.insideChunkDimension.x = map_dx;
            }

            if (Setting.insideChunkDimension.y == 0)
            {
                Setting.insideChunkDimension.y = map_dy;
            }


            var dx = Mathf.CeilToInt((float)map_dx / Setting.insideChunkDimension.x);
            var dy = Mathf.CeilToInt((float)map_dy / Setting.insideChunkDimension.y);

             InitChunks(dx, dy);
        }

        /// <summary>
        /// Replaces Setting.insideChunkDimension with the chunk sizes actually used. For a 12-wide
        /// map, chunk_dx 5 gives 3 chunks, while chunk_dx 0 or 12 gives one chunk 12 wide.
        /// </summary>
        public void InitChunksWithMapDimensions(int map_dx, int map_dy, int chunk_dx = 0, int chunk_dy = 0)
        {
            int cx, cy;
            // A chunk size of zero or no smaller than the map makes one chunk cover the whole axis.
            if (chunk_dx == 0 || chunk_dx >= map_dx)
            {
                cx = 1;
                chunk_dx = map_dx;
            }
            else
            {
                // This division runs in floating point before rounding.
                cx = Mathf.CeilToInt((float)map_dx / chunk_dx);
            }

            if (chunk_dy == 0 || chunk_dy >= map_dy)
            {
                cy = 1;
                chunk_dy = map_dy;
            }
            else
            {
                cy = Mathf.CeilToInt((float)map_dy / chunk_dy);
            }

            Setting.insideChunkDimension = new IntVector2(chunk_dx, chunk_dy);

            InitChunks(cx, cy);
        }

        /// <summary>
        /// Rebuilding closes every old chunk first, so chunks handed out before a resize are closed
        /// afterwards.
        /// </summary>
        public void InitChunks(int xamount, int yamount)
        {
            this.ChunkMapDimension = new IntVector2(xamount, yamount);
            this.ChunkViewSize = Setting.insideChunkDimension * Setting.tileViewSize;

            IClosableExtension.CloseItems(chunks);
            chunks.Clear();
            chunks.Capacity = xamount * yamount;
            chunkMap.Clear();

            for (int y = 0; y < yamount; y++)
            {
                for (int x = 0; x < xamount; x++)
                {
                    var new_chunk = new Chunk<CellDataType>(this, chunks.Count, x, y);
                    // Add throws ArgumentException if two coordinates produce the same hash.
                    chunkMap.Add(GetChunkHash(x, y), new_chunk);
                    chunks.Add(new_chunk);
                }
            }
        }

        /// <summary>
        /// The hasher is created on first use with Time.time truncated to an int as its seed, and
        /// then kept. Every hash for this tilemap therefore uses the same seed, so lookups match
        /// the keys InitChunks stored.
        /// </summary>
        public uint GetChunkHash(int x, int y)
        {
            if(hashFunc == null)
            {
                hashFunc  = new Gamelogic.Extensions.Internal.HashFunctions.XXHash((int) Time.time);
            }

            return hashFunc.GetHash(x, y);
        }

        /// <summary>
        /// Each chunk is loaded when its Bound overlaps load_rect and unloaded otherwise, so a
        /// chunk that leaves the rect is unloaded on the next call.
        /// </summary>
        public void UpdateChunkLoad(Rect load_rect)
        {
            var count = chunks.Count;
            for (int i = 0; i < count; i++)
            {
                var chunk = chunks[i];

                if (chunk.Bound.Overlaps(load_rect))
                {
                    chunk.Load();
                }
                else
                {
                    chunk.Unload();
                }
            }
        }

        public void ForceChunkLoad()
        {
            var count = chunks.Count;
            for (int i = 0; i < count; i++)
            {
                var chunk = chunks[i];
                chunk.Load();
            }
        }

        public void ForceChunkUnload()
        {
            var count = chunks.Count;
            for (int i = 0; i < count; i++)
            {
                var chunk = chunks[i];
                chunk.Unload();
            }
        }

        /// <summary>
        /// Unloaded chunks are skipped; each loaded chunk's ForEach does the per-tile work.
        /// </summary>
        public void ForEachLoadedTile<T>(Action<T, IntVector2> action) where T : class, ITileController<CellDataType>
        {
            var count = chunks.Count;
            for (int i = 0; i < count; i++)
            {
                var chunk = chunks[i];
                if (chunk.IsLoaded == false)
                {
                    continue;
                }

                chunk.ForEach<T>(action);
            }
        }

        #endregion
        #endregion

       
    }
}
