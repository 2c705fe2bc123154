/*
 * Builds a grid flow field over a 2D area and answers world-position queries with a unit move
 * direction. A coroutine marks cells whose world rectangle overlaps colliders as blocked, spreads
 * integer step counts outward from goal cells in waves, then turns each cell's neighbour distances
 * into a normalized direction. Three VectorBuildData buffers are shared: a bare build runs first
 * after a grid change and supplies fallback directions, later builds fill buildingData, which is
 * swapped into activeData on success, so queries read either the old or the new field. Build
 * requests that arrive mid-build are parked, and LateUpdate starts them once the running build has
 * ended or cancelled at a yield point.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using KY;

using Physics = UnityEngine.Physics2D;

namespace Evnonex
{
	public class VectorField : MonoBehaviour
	{
		/// <summary>
		/// BLOCKED cells are seeded with kMAX_DISTANCE so the distance wave never enters them; GOAL
		/// cells from issue cells are seeded with distance 0.
		/// </summary>
		public enum CellTypes
		{
			FIELD,
			BLOCKED,
			GOAL,
		}

		/// <summary>
		/// Final per-cell result copied out of a BuildingCell; dir is normalized, or zero when the
		/// neighbour pulls cancel out.
		/// </summary>
		public struct VectorCell
		{
		    public CellTypes type;
			public Vector2 dir;
		}

		/// <summary>
		/// One field snapshot. Reset zeroes only gridSize and keeps the cells array, so the next
		/// build can reuse it when the cell count matches; Close drops the array.
		/// </summary>
		public class VectorBuildData : IClosable
		{
			public Int2 gridSize;
			public Vector2 fieldSize;
			public Vector2 fieldSizeHalf;
			public Vector2 cellUnitSize;

			public VectorCell[] cells;
			/// <summary>
			/// Cells are stored row-major, index = x + gridSize.x * y, throughout this class; e.g.
			/// a 10x15 grid holds 150 cells.
			/// </summary>
			public int CellCount { get { return gridSize.x * gridSize.y; } }
			/// <summary>
			/// The scaled field size is shifted left and down by Pivot.ToLLVector2 times that size,
			/// so the pivot vector acts as the pivot's fraction of the field measured from the
			/// lower-left corner; offset is added last. Uses the field's current fieldSize, not
			/// this data's.
			/// </summary>
			public Rect GetGridRectWorld(VectorField f)
			{
				Vector2 trans = Pivot.ToLLVector2(f.pivot);
				Vector2 scale = f.fieldSize.Multiply(f.transform.lossyScale.XY());
				return new Rect(
					f.transform.position.x - scale.x * trans.x + f.offset.x,
					f.transform.position.y - scale.y * trans.y + f.offset.y,
					scale.x, scale.y
				);
			}
			public void Reset()
			{
				gridSize = new Int2();
			}

			#region IClosable
			public void Close()
			{
				cells = null;
			}
			#endregion
		}

		/// <summary>
		/// Scratch cell used only while building. distance -1 means not yet reached, 0 a goal,
		/// kMAX_DISTANCE blocked; anything else is the wave number that first reached it.
		/// </summary>
		public class BuildingCell
		{
			public const int kMAX_DISTANCE = 99999;

			public int xindex = -1;
			public int yindex = -1;

			public CellTypes type;
			public int distance = -1;
			public float heuristic;

			public Vector2 dir = Vector2.zero;

			public bool IsComputedDistance { get { return distance >= 0; } }
			/// <summary>
			/// True for any cell at distance 0, whatever its type.
			/// </summary>
			public bool IsGoal { get { return distance == 0; } }
			/// <summary>
			/// Returns the cell to the unreached FIELD state; every cell is reset at the start of
			/// each build because the list is reused across builds.
			/// </summary>
			public void Reset()
			{
				xindex = yindex = -1;
				distance = -1;
				heuristic = 0;
				dir = Vector2.zero;
				type = CellTypes.FIELD;
			}
		}

		/// <summary>
		/// Columns by rows; change it through GridSize so the buffers reset and a bare rebuild is
		/// scheduled.
		/// </summary>
		[SerializeField] protected Int2 gridSize = new Int2(10, 15);
		/// <summary>
		/// 元表数据构建, 可以为shader提供数据
		/// 其数据主要用于生成初始数据
		/// 此数据也可用于快穿行走
		/// 改心玩意刷新通常在编辑场景时
		/// 可在属性修改时监听此数据以实现
		/// 立即生成新的路线
		/// </summary>
		private VectorBuildData bareData;
		/// <summary>
		/// The field queries read; it is replaced only by swapping with buildingData after a
		/// non-bare build completes.
		/// </summary>
		private VectorBuildData activeData;
		/// <summary>
		/// Target of non-bare builds; after the swap it holds the previous active field and is
		/// overwritten by the next build.
		/// </summary>
		private VectorBuildData buildingData;
		/// <summary>
		/// Refreshed in OnEnable and each LateUpdate, so queries made before LateUpdate use last
		/// frame's transform.
		/// </summary>
		private Vector2 cachedWorldPivot;
		/// <summary>
		/// Scaled distance from the grid's lower-left corner to the pivot; recomputed in LateUpdate
		/// only while data is queryable.
		/// </summary>
		private Vector2 cachedPivotOffset;

		public Vector2 offset;
		public Vector2 fieldSize = new Vector2(640, 1136);
		public PivotType pivot = PivotType.LOWER_LEFT;

		/// <summary>
		/// Raised only after a non-bare build has swapped its result into ActiveData.
		/// </summary>
		public event Action<VectorField> BuildFinished;
		[HideInInspector] public Vector2 position = Vector2.zero;

		/// <summary>
		/// Set by Build while busy and by the GridSize setter; a running non-bare build checks it
		/// at its yield points and aborts.
		/// </summary>
		protected bool needCancelAndRebuild = false;
		/// <summary>
		/// Latest info requested while a build was running; ownership moves to buildInfo when
		/// UpdateBuild restarts with it.
		/// </summary>
		private VectorFieldBuildingInfo rebuildInfo;
		/// <summary>
		/// A bare build keeps this info so UpdateBuild can run the real build with it right after;
		/// a non-bare build releases it once its issue cells are read.
		/// </summary>
		private VectorFieldBuildingInfo buildInfo;

		public Int2 GridSize
		{
			get { return this.gridSize; }
			// Zeroing every buffer's gridSize makes GetActiveCell reject all positions, so queries
			// return zero until a new build lands.
			set { this.gridSize = value; this.InitBuildData(); this.needBareBuild = true; this.needCancelAndRebuild = true; }
		}

		/// <summary>
		/// Square cells: e.g. 10 columns, 15 rows and cellsize 64 give a 640x960 field. fieldSize
		/// is set before GridSize, whose setter schedules the rebuild.
		/// </summary>
		public void Init(int numcols, int numrows, float cellsize, PivotType pivot, Vector2 offset)
		{
			this.fieldSize = new Vector2(numcols * cellsize, numrows * cellsize);
			this.GridSize = new Int2(numcols, numrows);
			this.pivot = pivot;
			this.offset = offset;
		}

		public void Init(Vector2 field_size, int numcols, int numrows, PivotType pivot, Vector2 offset)
		{
			this.fieldSize = field_size;
			this.GridSize = new Int2(numcols, numrows);
			this.pivot = pivot;
			this.offset = offset;
		}

		public VectorBuildData ActiveData { get { return this.activeData; } }

		/// <summary>
		/// Creates the buffers on first use, otherwise only zeroes their grid sizes and keeps their
		/// cell arrays.
		/// </summary>
		private void InitBuildData()
		{
			if (this.bareData == null)
				this.bareData = new VectorBuildData();
			else this.bareData.Reset();

			if (this.activeData == null)
				this.activeData = new VectorBuildData();
			else this.activeData.Reset();

			if (this.buildingData == null)
				this.buildingData = new VectorBuildData();
			else this.buildingData.Reset();
		}

		/// <summary>
		/// Releases all cell arrays; IsQueryable is false afterwards and the buffers need
		/// InitBuildData before the next build.
		/// </summary>
		private void ClearBuildData()
		{
			if (this.bareData != null)
				this.bareData.Close();
			this.bareData = null;

			if (this.activeData != null)
				this.activeData.Close();
			this.activeData = null;

			if (this.buildingData != null)
				this.buildingData.Close();
			this.buildingData = null;

			this.buildingCells = null;
		}

		public bool IsBuilding { get; protected set; }
		/// <summary>
		/// Stays true after a grid size change, but every lookup then misses until a build refills
		/// activeData.
		/// </summary>
		public bool IsQueryable { get { return this.activeData != null && this.activeData.cells != null; } }
		private void Awake()
		{
			this.InitBuildData();
		}

		private void Start()
		{
			this.IsBuilding = false;
		}

		private void OnEnable()
		{
			// Cached here as well so queries work before the first LateUpdate.
			this.cachedWorldPivot = this.transform.position.XY() + this.offset;
			this.InitBuildData();
		}

		private void OnDisable()
		{
			// Unity stops a behaviour's coroutines when its GameObject is deactivated but not when
			// only the component is disabled, so the flag is cleared only in the case where the
			// build coroutine can no longer finish.
			if (!this.gameObject.activeInHierarchy)
				this.IsBuilding = false;
		}

        private void OnDestroy()
        {
			// Subscribers are dropped before the buffers are freed.
			this.BuildFinished = null;
			this.ClearBuildData();
        }

		private void LateUpdate()
		{
			this.cachedWorldPivot = this.transform.position.XY() + this.offset;
			if (this.IsQueryable)
			{
				// Uses activeData.fieldSize, the size the active cells were built with; e.g. field
				// 640x960, pivot vector (0.5, 0.5), scale 1 gives (320, 480).
				var trans = Pivot.ToLLVector2(this.pivot);
				this.cachedPivotOffset = this.activeData.fieldSize.Multiply(
					trans.Multiply(this.transform.lossyScale.XY())
				);
			}

			// Advances pending build requests once per frame, after the pivot cache is refreshed.
			this.UpdateBuild();
		}

		/// <summary>
		/// Editor view of activeData: blue grid lines, a red outline plus arrow for blocked cells,
		/// an arrow for field cells and a yellow outline for goals. Arrows are 0.3 of the smaller
		/// scaled cell side.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (!this.IsQueryable)
				return;

			var scale = this.transform.lossyScale.XY();
			var gridRect = this.activeData.GetGridRectWorld(this);
			var cellSize = this.activeData.cellUnitSize.Multiply(scale);
			var cells = this.activeData.cells;
			Vector3 begin;
			Vector3 end;
			begin.z = end.z = this.transform.position.z;
			GizmoHelper.DrawGrid(Color.blue, 0.5f, gridRect.position, gridRect.size, this.activeData.gridSize.x, this.activeData.gridSize.y, this.pivot);
			Gizmos.color = Color.red;
			var sz = new Rect();
			var arrowsize = Mathf.Min(cellSize.x, cellSize.y) * 0.3f;
			var half_cellsize = cellSize / 2;
			for (int i = 0, n = cells.Length; i < n; ++i)
			{
				var cell = cells[i];
				// Turns the row-major index back into column and row using the active grid width.
				var xy = i.To2dIndex(this.activeData.gridSize.x);
				sz.xMin = gridRect.xMin + cellSize.x * xy.x; sz.yMin = gridRect.yMin + cellSize.y * xy.y; 
				sz.width = cellSize.x; sz.height = cellSize.y;
				switch (cell.type)
				{
					case CellTypes.BLOCKED:
						this.DrawRect(ref sz, Color.red, z: begin.z);
						begin.x = gridRect.xMin + xy.x * cellSize.x + half_cellsize.x;
						begin.y = gridRect.yMin + xy.y * cellSize.y + half_cellsize.y;
						end = begin + (cell.dir * arrowsize).ToXY0();
						this.DrawLine(ref begin, ref end);
						break;

					case CellTypes.FIELD:
						begin.x = gridRect.xMin + xy.x * cellSize.x + half_cellsize.x;
						begin.y = gridRect.yMin + xy.y * cellSize.y + half_cellsize.y;
						end = begin + (cell.dir * arrowsize).ToXY0();
						this.DrawLine(ref begin, ref end);
						break;

					case CellTypes.GOAL:
						this.DrawRect(ref sz, Color.yellow, z: begin.z);
						break;
				}
			}
		}

		/// <summary>
		/// Draws a solid box at the rect's centre, then restores the previous gizmo colour.
		/// </summary>
		private void DrawFillRect(ref Rect r, Color c, float z = 0f)
		{
			var color = Gizmos.color;
			Gizmos.color = c;
			Gizmos.DrawCube(r.center.ToXYN(z), r.size.ToXYN(z));
			Gizmos.color = color;
		}
		/// <summary>
		/// Outlines the rect with four lines at depth z (bottom, top, left, right), then restores
		/// the gizmo colour.
		/// </summary>
		private void DrawRect(ref Rect r, Color c, float z = 0f)
		{
			var color = Gizmos.color;
			Gizmos.color = c;
			Vector3 pt1, pt2;
			pt1.x = r.xMin; pt1.y = r.yMin; pt1.z = z; pt2 = pt1; pt2.x = r.xMax; 
			Gizmos.DrawLine(pt1, pt2);
			pt1.y = r.yMax; pt2 = pt1; pt2.x = r.xMax;
			Gizmos.DrawLine(pt1, pt2);
			pt1.x = r.xMin; pt1.y = r.yMin; pt2 = pt1; pt2.y = r.yMax;
			Gizmos.DrawLine(pt1, pt2);
			pt1.x = r.xMax; pt2 = pt1; pt2.y = r.yMax;
			Gizmos.DrawLine(pt1, pt2);

			Gizmos.color = color;
		}
		private void DrawLine(ref Vector3 begin, ref Vector3 end)
        {
			Gizmos.DrawLine(begin, end);
		}

		#region VectorBuild
		/// <summary>
		/// While a build runs, the new info is parked as rebuildInfo, releasing any different
		/// parked info, and the running build is asked to cancel. Otherwise it replaces buildInfo,
		/// releasing the old one unless it is the same object, and starts the coroutine.
		/// </summary>
		public void Build(VectorFieldBuildingInfo info)
		{
			if (this.IsBuilding)
			{
				if (this.rebuildInfo != info)
				{
					VectorFieldBuildingInfoEx.SafeRelease(this.rebuildInfo);
					this.rebuildInfo = info;
				}
				this.needCancelAndRebuild = true;
				return;
			}
			else
			{
				if (this.buildInfo != info)
				{
					VectorFieldBuildingInfoEx.SafeRelease(this.buildInfo);
					this.buildInfo = info;
				}
				this.StartCoroutine(this.InternalBuild());
			}
		}
		/// <summary>
		/// First branch: idle, no bare build pending, info waiting and no parked rebuild; this is
		/// how the real build follows a bare build. Second branch: idle with a parked rebuild,
		/// which moves into buildInfo through Build; the parked reference is then cleared without
		/// release because buildInfo owns it.
		/// </summary>
		private void UpdateBuild()
		{
			if(!this.IsBuilding && !needBareBuild && this.buildInfo != null && !(needCancelAndRebuild && this.rebuildInfo != null))
			{
				this.Build(this.buildInfo);
			}
			else if (!this.IsBuilding && needCancelAndRebuild && this.rebuildInfo != null)
			{
				KyExtension.DWarning("Try Rebuilding");
				this.needCancelAndRebuild = false;
				this.Build(this.rebuildInfo);
				this.rebuildInfo = null;
			}
		}

		/// <summary>
		/// Passes run in order: collision marking, goal seeding, distance waves, direction
		/// computation, gap filling, publishing. Non-bare builds yield periodically and abort when
		/// needCancelAndRebuild is set; bare builds never abort.
		/// </summary>
		private IEnumerator InternalBuild()
		{
			// Thrown before any state changes, so IsBuilding stays false.
			if (this.fieldSize.x <= 0 || this.fieldSize.y <= 0 || this.gridSize.x <= 0 || this.gridSize.y <= 0)
				throw KyExtension.Exception("Invalid Settings");

			int idx = 0;

			var is_bare_build = this.needBareBuild;			
			// Cleared here so only requests made after this point cancel this build.
			needCancelAndRebuild = false;
			this.IsBuilding = true;
			if (!is_bare_build && this.buildInfo == null)
			{
				this.IsBuilding = false;
				yield break;
			}
			// Bare builds write straight into bareData, which is never swapped.
			VectorBuildData build = is_bare_build ? this.bareData : this.buildingData;

			var gridsize = build.gridSize = this.gridSize;
			// The neighbour helpers read buildingGridSize, so it must match the grid used to fill
			// buildingCells.
			this.buildingGridSize = gridsize;
			var fieldsize = build.fieldSize = this.fieldSize;
			build.fieldSizeHalf = build.fieldSize / 2f;
			int cell_num = build.CellCount;
			// e.g. a 640x1136 field over 10x15 gives cells of 64 by about 75.73 units, before
			// transform scale.
			var cell_unitsize = build.cellUnitSize = new Vector2(this.fieldSize.x / this.gridSize.x, this.fieldSize.y / this.gridSize.y);
			// The list only grows and its entries are reused; with a smaller grid the tail entries
			// are left as they are and never indexed.
			if (this.buildingCells == null)
				this.buildingCells = new List<BuildingCell>(cell_num);
			else if (this.buildingCells.Capacity < cell_num)
				this.buildingCells.Capacity = cell_num;
			var cells = this.buildingCells;
			while (cells.Count < cell_num)
				cells.Add(new BuildingCell());

			var grid_rect = build.GetGridRectWorld(this);
			var cell_worldsize = cell_unitsize.Multiply(this.transform.lossyScale.XY());
			var cell_rect = new Rect(grid_rect.xMin, grid_rect.yMin, cell_worldsize.x, cell_worldsize.y);
			int count = 0;
			int xidx, yidx;
			for (yidx = 0; yidx < gridsize.y; ++yidx)
			{
				for (xidx = 0; xidx < gridsize.x; ++xidx)
				{
					idx = xidx + gridsize.x * yidx; 

					var cell = cells[idx];
					cell.Reset();
					cell.xindex = xidx;
					cell.yindex = yidx;

					cell_rect.xMin = grid_rect.xMin + cell_worldsize.x * xidx;
					cell_rect.yMin = grid_rect.yMin + cell_worldsize.y * yidx;
					cell_rect.width = cell_worldsize.x;
					cell_rect.height = cell_worldsize.y;

					// The rectangle uses the current transform scale and position, so moving or
					// scaling the object changes blocking only on the next build.
					if (Physics.OverlapArea(cell_rect.min, cell_rect.max, buildInfo.collisionMask) != null)
					{
						cell.type = CellTypes.BLOCKED;
						cell.distance = BuildingCell.kMAX_DISTANCE;
					}

					++count;
				}

				if (count + 1 == 0)
				{
					if (!is_bare_build && this.needCancelAndRebuild)
					{
						this.IsBuilding = false;
						yield break;
					}
					else
						yield return null;
				}
			}

			// goals
			var goals = new LinkedList<BuildingCell>();
			// Issue cells override collision results: BLOCKED forces max distance, FIELD changes
			// only the type (a collider-blocked cell keeps its max distance), GOAL sets distance 0
			// and seeds the wave.
			count = this.buildInfo.issueCells.Count;
			for(idx = 0; idx < this.buildInfo.issueCells.Count; ++idx)
			{
				var ic = this.buildInfo.issueCells[idx];
				var cell = this.buildingCells[ic.xindex + gridsize.x * ic.yindex];
				cell.type = ic.type;
				switch(ic.type)
				{
					case CellTypes.BLOCKED:
						cell.distance = BuildingCell.kMAX_DISTANCE;
						continue;
					case CellTypes.FIELD:
						continue;
					case CellTypes.GOAL:
						break;
				}
				cell.distance = 0;
				goals.AddLast(cell);
            }
			// Bare builds keep buildInfo so UpdateBuild can start the real build with it.
			if (!is_bare_build)
			{
				VectorFieldBuildingInfoEx.SafeRelease(this.buildInfo);
				this.buildInfo = null;
            }

			// Fallback goals are the bottom row minus two columns at each edge; width 10 gives
			// columns 2 to 7, while width 4 or less gives none and the wave reaches nothing.
			if(goals.Count == 0)
            {
				for(xidx = 2; xidx < gridsize.x - 2; xidx++)
                {
					var cell = cells[xidx];
					cell.type = CellTypes.GOAL;
					cell.distance = 0;
					goals.AddLast(cell);
                }
            }

			var work_cells = new HashSet<BuildingCell>(); // 当前工作格子
			var next_work_cells = new HashSet<BuildingCell>(); // 下次工作格子
			BuildingCell offset_cell;
			// Each goal seeds only its left, upper and right neighbours; the cell below a goal is
			// reached later through other cells, if at all.
			foreach (var c in goals)
			{
				offset_cell = GetOffsetBuildingCell(c, -1, 0); if (ShouldComputeDistance(offset_cell)) next_work_cells.Add(offset_cell);
				offset_cell = GetOffsetBuildingCell(c, 0, 1); if (ShouldComputeDistance(offset_cell)) next_work_cells.Add(offset_cell);
				offset_cell = GetOffsetBuildingCell(c, 1, 0); if (ShouldComputeDistance(offset_cell)) next_work_cells.Add(offset_cell);
			}
			foreach (var c in next_work_cells)
				c.distance = 1;
			var cell_buffer = new BuildingCell[4];
			count = 0;
			// Each pass gives distance+1 to the unreached 4-neighbours of the previous wave.
			// Distance is set on first contact, so a cell two steps right of a goal gets 2.
			// Blocked cells already hold kMAX_DISTANCE and are never entered.
			while(next_work_cells.Count > 0)
			{
				// Swapping reuses both HashSets instead of allocating one per wave.
				Swap(ref next_work_cells, ref work_cells);
				next_work_cells.Clear();
				foreach(var c in work_cells)
				{
					int distance = c.distance + 1;
					if (c.type == CellTypes.BLOCKED)
						continue;
					GetSideBuildingCells(c.xindex, c.yindex, cell_buffer);
					for(idx = 0; idx < cell_buffer.Length; ++idx)
                    {
						var cell = cell_buffer[idx];
						if (ShouldComputeDistance(cell))
						{
							cell.distance = distance;
							next_work_cells.Add(cell);
						}
					}
				}
				// Yields every 10 waves.
				if(++ count % 10 == 0) // 每个区块处理完 要停下来一次
                {
					if (!is_bare_build && this.needCancelAndRebuild) // 如果中断了 那就取消创建
					{
						this.IsBuilding = false;
						yield break;
					}
					else
						yield return null;
                }
			}

			// 数据计算
			count = 0;
			for (idx = 0; idx < cell_num; ++idx)
			{
				var cell = cells[idx];
				if (cell.type == CellTypes.BLOCKED)
					continue;
				// Goals point straight down whatever their neighbours are.
				if (cell.IsGoal)
					cell.dir = new Vector2(0, -1);
				else
				{
					// Yields every 100 non-goal cells.
					cell.dir = this.Get8SideCellVectorSum(cell.xindex, cell.yindex, cell.distance);
					if (++count % 100 == 0) // 每个区块处理完 要停下来一次
					{
						if (!is_bare_build && this.needCancelAndRebuild) // 如果中断了 那就取消创建
						{
							this.IsBuilding = false;
							yield break;
						}
						else
							yield return null;
					}
				}
			}

			if (!is_bare_build)
			{
				// 设置障碍物正确方向
				// 从基础数据块 
				for (idx = 0; idx < cell_num; ++idx)
				{
					var cell = cells[idx];
					if (cell.type != CellTypes.BLOCKED)
						continue;
					// Blocked cells take the bare field's direction at the same index, which needs
					// bareData built with this grid size.
					cell.dir = this.bareData.cells[idx].dir;
                }

				// copy : 正在构建数据里 没计算具体距离的格子 从之前计算过的复制过来
				bool has_activedata = this.activeData.cells != null && this.activeData.gridSize == this.buildingData.gridSize;
				for (idx = 0; idx < cell_num; ++idx)
				{
					var cell = cells[idx];
					if (!cell.IsComputedDistance)
					{
						VectorCell oc;
						if (has_activedata)
						{
							// 使用之前的数据填充
							oc = this.activeData.cells[idx];
						}
						else
						{
							// 使用基础数据填充
							oc = this.bareData.cells[idx];
						}
						cell.dir = oc.dir;
					}
				}
			}

			// build cell数据
			if (build.cells == null || build.cells.Length != cell_num)
				build.cells = new VectorCell[cell_num];
			for (idx = 0; idx < cell_num; ++idx)
			{
				build.cells[idx].type = cells[idx].type;
				build.cells[idx].dir = cells[idx].dir;
			}

			// The swap makes queries switch to the new field in one step; the old active buffer
			// becomes the next build's target.
			if (!is_bare_build)
				Swap(ref this.activeData, ref this.buildingData);

			// 执行回调
			if (is_bare_build)
				this.needBareBuild = this.gridSize != gridsize;
			else
				this.BuildFinished?.Invoke(this);
			this.IsBuilding = false;
		}
        #endregion
        #region Utils
		private void Swap<T>(ref T a, ref T b) where T : class
		{
			var tmp = a;
			a = b;
			b = tmp;
		}

		/// <summary>
		/// Skips off-grid (null), already reached, blocked and goal cells.
		/// </summary>
		private bool ShouldComputeDistance(BuildingCell c)
		{
			return c != null && !c.IsComputedDistance && !c.IsGoal;
		}

		/// <summary>
		/// Off-grid neighbours report kMAX_DISTANCE, so the border reads like a wall.
		/// </summary>
		private int GetBuildingCellDistance(BuildingCell c, int xoffset = 0, int yoffset = 0)
		{
			var offsetcell = this.GetOffsetBuildingCell(c.xindex, c.yindex, xoffset, yoffset);
			if (offsetcell == null)
				return BuildingCell.kMAX_DISTANCE;
			return offsetcell.distance;
		}

		/// <summary>
		/// Each in-grid orthogonal neighbour adds its direction times (self_d - v): self_d 5, left
		/// 4, right 6 gives left*1 + right*(-1) = (-2, 0), normalized (-1, 0). A blocked orthogonal
		/// neighbour adds its direction times max; off-grid sides add nothing but set their block
		/// flag.
		/// </summary>
		private Vector2 Get8SideCellVectorSum(int col, int row, int self_d)
		{
			int c, r;
			var gridsize = this.buildingGridSize;
			int nc = gridsize.x, nr = gridsize.y;
			var to = Vector2.zero;
			int v;
			// Negative weight for blocked sides, pushing away from a wall slightly harder than a
			// one-step difference.
			float max = -1.2f;
			var block = SideBlockFlags.NONE;

			// ◀
			c = col - 1; r = row; // left
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				block |= SideBlockFlags.LEFT;
			else
			{
				v = this.buildingCells[c + nc * r].distance;
				if (v != BuildingCell.kMAX_DISTANCE)
					to += Vector2.left * (self_d - v);
				else
				{
					block |= SideBlockFlags.LEFT;
					to += Vector2.left * max;
				}
			}
			// ◀

			// ▶
			c = col + 1; r = row; // right
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				block |= SideBlockFlags.RIGHT;
			else
			{
				v = this.buildingCells[c + nc * r].distance;
				if (v != BuildingCell.kMAX_DISTANCE)
					to += Vector2.right * (self_d - v);
				else
				{
					block |= SideBlockFlags.RIGHT;
					to += Vector2.right * max;
				}
			}
			// ▶

			// ▲
			c = col; r = row + 1; // upper
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				block |= SideBlockFlags.UPPER;
			else
			{
				v = this.buildingCells[c + nc * r].distance;
				if (v != BuildingCell.kMAX_DISTANCE)
					to += Vector2.up * (self_d - v);
				else
				{
					block |= SideBlockFlags.UPPER;
					to += Vector2.up * max;
				}
			}
			// ▲

			// ▼
			c = col; r = row - 1; // down
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				block |= SideBlockFlags.DOWN;
			else
			{
				v = this.buildingCells[c + nc * r].distance;
				if (v != BuildingCell.kMAX_DISTANCE)
					to += Vector2.down * (self_d - v);
				else
				{
					block |= SideBlockFlags.DOWN;
					to += Vector2.down * max;
				}
			}
			// ▼

			// ◤
			if (block.IsMatch(SideBlockFlags.UPPER_LEFT_INVALID))
				block |= SideBlockFlags.UPPER_LEFT;
			else
			{
				c = col - 1; r = row + 1; // upper left
				if (c < 0 || r < 0 || c >= nc || r >= nr)
					block |= SideBlockFlags.UPPER_LEFT;
				else
				{
					v = this.buildingCells[c + nc * r].distance;
					if (v != BuildingCell.kMAX_DISTANCE)
						to += vLeftUp * (self_d - v);
					else
						block |= SideBlockFlags.UPPER_LEFT;
				}
			}
			// ◤

			// ◥
			if (block.IsMatch(SideBlockFlags.UPPER_RIGHT_INVALID))
				block |= SideBlockFlags.UPPER_RIGHT;
			else
			{
				c = col + 1; r = row + 1; // upper right
				if (c < 0 || r < 0 || c >= nc || r >= nr)
					block |= SideBlockFlags.UPPER_RIGHT;
				else
				{
					v = this.buildingCells[c + nc * r].distance;
					if (v != BuildingCell.kMAX_DISTANCE)
						to += vRightUp * (self_d - v);
					else
						block |= SideBlockFlags.UPPER_RIGHT;
				}
			}
			// ◥

			// ◣
			if (block.IsMatch(SideBlockFlags.DOWN_LEFT_INVALID))
				block |= SideBlockFlags.DOWN_LEFT;
			else
			{
				c = col - 1; r = row - 1; // down left
				if (c < 0 || r < 0 || c >= nc || r >= nr)
					block |= SideBlockFlags.DOWN_LEFT;
				else
				{
					v = this.buildingCells[c + nc * r].distance;
					if (v != BuildingCell.kMAX_DISTANCE)
						to += vLeftDown * (self_d - v);
					else
						block |= SideBlockFlags.DOWN_LEFT;
				}
			}
			// ◣

			// ◢
			if (block.IsMatch(SideBlockFlags.DOWN_RIGHT_INVALID))
				block |= SideBlockFlags.DOWN_RIGHT;
			else
			{
				c = col + 1; r = row - 1; // down right
				if (c < 0 || r < 0 || c >= nc || r >= nr)
					block |= SideBlockFlags.DOWN_RIGHT;
				else
				{
					v = this.buildingCells[c + nc * r].distance;
					if (v != BuildingCell.kMAX_DISTANCE)
						to += vRightDown * (self_d - v);
					else
						block |= SideBlockFlags.DOWN_RIGHT;
				}
			}
			// ◢
			return to.normalized;
		}

		/// <summary>
		/// Off-grid sides report kMAX_DISTANCE.
		/// </summary>
		private void GetSideCellDistances(int col, int row, out int left, out int right, out int up, out int down)
		{
			int c, r;
			var gridsize = this.buildingGridSize;
			int nc = gridsize.x, nr = gridsize.y;

			// ◀
			c = col - 1; r = row; // left
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				left = BuildingCell.kMAX_DISTANCE;
			else
				left = this.buildingCells[c + nc * r].distance;
			// ◀

			// ▶
			c = col + 1; r = row; // right
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				right = BuildingCell.kMAX_DISTANCE;
			else
				right = this.buildingCells[c + nc * r].distance;
			// ▶

			// ▲
			c = col; r = row + 1; // upper
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				up = BuildingCell.kMAX_DISTANCE;
			else
				up = this.buildingCells[c + nc * r].distance;
			// ▲

			// ▼
			c = col; r = row - 1; // down
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				down = BuildingCell.kMAX_DISTANCE;
			else
				down = this.buildingCells[c + nc * r].distance;
		}

		private BuildingCell GetOffsetBuildingCell(BuildingCell c, int xoffset = 0, int yoffset = 0)
		{
			if (c == null)
				return null;
			return this.GetOffsetBuildingCell(c.xindex, c.yindex, xoffset, yoffset);
		}

		/// <summary>
		/// Null when the offset lands outside buildingGridSize; offsets do not wrap at row ends.
		/// </summary>
		private BuildingCell GetOffsetBuildingCell(int col, int row, int xoffset = 0, int yoffset = 0)
        {
			col += xoffset; row += yoffset;
			if (col < 0 || row < 0 || col >= buildingGridSize.x || row >= buildingGridSize.y)
				return null;
			return this.buildingCells[col + this.buildingGridSize.x * row];
		}

		/// <summary>
		/// Off-grid sides come back null.
		/// </summary>
		private void GetSideBuildingCells(int col, int row, out BuildingCell left_cell, out BuildingCell right_cell, out BuildingCell up_cell, out BuildingCell down_cell)
		{
			int c, r;
			var gridsize = this.buildingGridSize;
			int nc = gridsize.x, nr = gridsize.y;

			// ◀
			c = col - 1; r = row; // left
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				left_cell = null;
			else
				left_cell = this.buildingCells[c + nc * r];
			// ◀

			// ▶
			c = col + 1; r = row; // right
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				right_cell = null;
			else
				right_cell = this.buildingCells[c + nc * r];
			// ▶

			// ▲
			c = col; r = row + 1; // upper
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				up_cell = null;
			else
				up_cell = this.buildingCells[c + nc * r];
			// ▲

			// ▼
			c = col; r = row - 1; // down
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				down_cell = null;
			else
				down_cell = this.buildingCells[c + nc * r];
		}

		/// <summary>
		/// Order is left, right, up, down, with null for off-grid sides; entries past the fourth
		/// are left as they are.
		/// </summary>
		private void GetSideBuildingCells(int col, int row, BuildingCell[] result)
		{
			if (result == null || result.Length < 4)
				throw new ArgumentOutOfRangeException();

			int c, r;
			var gridsize = this.buildingGridSize;
			int nc = gridsize.x, nr = gridsize.y;

			// ◀
			c = col - 1; r = row; // left
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				result[0] = null;
			else
				result[0] = this.buildingCells[c + nc * r];
			// ◀

			// ▶
			c = col + 1; r = row; // right
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				result[1] = null;
			else
				result[1] = this.buildingCells[c + nc * r];
			// ▶

			// ▲
			c = col; r = row + 1; // upper
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				result[2] = null;
			else
				result[2] = this.buildingCells[c + nc * r];
			// ▲

			// ▼
			c = col; r = row - 1; // down
			if (c < 0 || r < 0 || c >= nc || r >= nr)
				result[3] = null;
			else
				result[3] = this.buildingCells[c + nc * r];
		}

		#endregion
		#region 坐标转换
		/// <summary>
		/// With try_side, a miss falls back to the up, left, right and down neighbour in that
		/// order, so a point just outside an edge uses the edge cell. Returns zero when nothing is
		/// queryable or found; blocked cells return their stored direction too.
		/// </summary>
		public Vector2 QueryMoveVector(Vector2 worldpos, bool try_side = false)
		{
			if (!this.IsQueryable)
				return Vector2.zero;
			var loc = this.GetActiveCellLocationWithWorldPos(worldpos);
			if (this.GetActiveCell(loc.x, loc.y, ref this.queryCell))
				return this.queryCell.dir;
			if(try_side)
			{
				if (this.GetActiveCell(loc.x, loc.y + 1, ref this.queryCell)) return this.queryCell.dir;
				if (this.GetActiveCell(loc.x - 1, loc.y, ref this.queryCell)) return this.queryCell.dir;
				if (this.GetActiveCell(loc.x + 1, loc.y, ref this.queryCell)) return this.queryCell.dir;
				if (this.GetActiveCell(loc.x, loc.y - 1, ref this.queryCell)) return this.queryCell.dir;
			}
			return Vector2.zero;
		}
		#endregion

		/// <summary>
		/// Unit diagonals, about 0.707 per axis, so diagonal and orthogonal neighbours weigh the
		/// same per distance step.
		/// </summary>
		public static readonly Vector2 vLeftUp = (new Vector2(-1, 1)).normalized;
		public static readonly Vector2 vRightUp = (new Vector2(1, 1)).normalized;
		public static readonly Vector2 vLeftDown = (new Vector2(-1, -1)).normalized;
		public static readonly Vector2 vRightDown = (new Vector2(1, -1)).normalized;

		#region Util
		/// <summary>
		/// True until a bare build completes for the current grid size; decides which kind of build
		/// InternalBuild runs.
		/// </summary>
		private bool needBareBuild = true;
		private List<BuildingCell> buildingCells;
		private Int2 buildingGridSize;
		#region WorldPos转化到Cell
		/// <summary>
		/// Floors (offset from cached pivot + pivot offset) / scaled cell size: pivot (100, 50),
		/// pivot offset (320, 480), cell 64x64 and world (30, 10) give (250/64, 440/64), i.e. (3,
		/// 6). Negative or too-large results lie outside the grid.
		/// </summary>
		private Int2 GetActiveCellLocationWithWorldPos(Vector2 world_pos)
		{
			float x = world_pos.x - this.cachedWorldPivot.x;
			float y = world_pos.y - this.cachedWorldPivot.y;
			var cell_size = this.activeData.cellUnitSize.Multiply(this.transform.lossyScale.XY());
			return new Int2(
				Mathf.FloorToInt((x + this.cachedPivotOffset.x) / cell_size.x),
				Mathf.FloorToInt((y + this.cachedPivotOffset.y) / cell_size.y)
			);
		}
		/// <summary>
		/// Scratch cell filled by GetActiveCell and shared by every QueryMoveVector call.
		/// </summary>
		private VectorCell queryCell;
		/// <summary>
		/// Bounds come from activeData.gridSize, the size the active cells were built with.
		/// </summary>
		private bool GetActiveCell(int col, int row, ref VectorCell cell)
		{
			if (col < 0 || row < 0 || col >= this.activeData.gridSize.x || row >= this.activeData.gridSize.y)
				return false;
			cell = this.activeData.cells[col + this.activeData.gridSize.x * row];
			return true;
		}
		#endregion
		#endregion
	}
}
