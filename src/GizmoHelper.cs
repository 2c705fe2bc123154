/*
 * Draws editor gizmo shapes: line grids with a chosen pivot, filled and outlined rectangles at a
 * given depth. Each drawing method saves Gizmos.color, draws with its own color and restores the
 * saved color before returning, so callers' color settings survive.
 */
using UnityEngine;

namespace Evnonex {
	public static class GizmoHelper {

		/// <summary>
		/// grid.
		/// </summary>
		/// <param name="c">color</param>
		/// <param name="alpha">alpha</param>
		/// <param name="pos">position</param>
		/// <param name="gridsize">grid size</param>
		/// <param name="cellsize">cell size</param>
		public static void DrawGrid(Color c, float alpha, Vector3 pos, IntVector2 gridsize, Vector2 cellsize, PivotType pivot = PivotType.CENTER)
		{
			// Total size is the cell counts scaled by the cell size, e.g. 4x3 cells of 0.5x1 give
			// a 2x3 grid.
			Vector2 real_size = gridsize.ToVector2().Multiply(cellsize);
			DrawGrid(c, alpha, pos, real_size, gridsize.x, gridsize.y, pivot);
		}

		/// <summary>
		/// grid.
		/// </summary>
		/// <param name="c">color</param>
		/// <param name="alpha">alpha</param>
		/// <param name="pos">position</param>
		/// <param name="size">size</param>
		/// <param name="colnum">col number</param>
		/// <param name="rownum">row number</param>
		public static void DrawGrid(Color c, float alpha, Vector3 pos, Vector2 size, int colnum, int rownum, PivotType pivot = PivotType.CENTER)
		{
			Color hcolor = Gizmos.color;

			c.a = alpha;
			Gizmos.color = c;

            Vector3 offset = pos.XY0();
            // The grid is laid out around its center, so the offset shifts it by how far the pivot
            // lies from the center, scaled by the grid size.
            offset -= (Pivot.ToLLVector2(pivot) - new Vector2(0.5f, 0.5f)).Multiply(size).ToXY0();
            float z = pos.z;

            // Spacing between lines, e.g. width 2 over 4 columns puts vertical lines every 0.5
            // from -1 to 1.
            Vector2 step = size.DivEach(new Vector2(colnum, rownum));
            Vector2 half = size / 2.0f;
            Vector3 begin = new Vector3(0, 0, z), end = new Vector3(0, 0, z);

            // Inclusive bounds draw rownum+1 horizontal lines, closing the outer border.
            for (int j = 0; j <= rownum; ++j)
            {
                begin.x = -half.x;
                end.x = half.x;
                begin.y = end.y = -half.y + step.y * j;
                begin += offset;
                end += offset;
                DrawLine(ref begin, ref end);

                // Draws all colnum+1 vertical lines, repeated on each pass of the outer loop.
                for (int i = 0; i <= colnum; ++i)
                {
                    begin.x = end.x =  -half.x + step.x * i;
                    begin.y = -half.y;
                    end.y = half.y;
                    begin += offset;
                    end += offset;
                    DrawLine(ref begin, ref end);
                }
            }


            Gizmos.color = hcolor;
		}

        /// <summary>
        /// Draws the fill rect.
        /// </summary>
        public static void DrawFillRect(ref Rect r, Color c, float z = 0)
        {
            Color hcolor = Gizmos.color;
            Gizmos.color = c;
            // The cube is centered on the rect's center at depth z and sized from the rect's size.
            Gizmos.DrawCube(r.center.ToXYN(z), r.size.ToXYN(z));

            Gizmos.color = hcolor;
        }

		public static void DrawRect(ref Rect r, Color c, float z = 0)
		{
            Color hcolor = Gizmos.color;
            Gizmos.color = c;

            // Draws the bottom and top edges, then the left and right edges, each as one line at
            // depth z.
            Vector3 p1 = new Vector3(r.xMin, r.yMin, z);
            Vector3 p2 = p1;
            p2.x = r.xMax;
            Gizmos.DrawLine(p1, p2);

            p1.y = r.yMax;
            p2 = p1;
            p2.x = r.xMax;
            Gizmos.DrawLine(p1, p2);

            p1.x = r.xMin;
            p1.y = r.yMin;
            p2 = p1;
            p2.y = r.yMax;
            Gizmos.DrawLine(p1, p2);

            p1.x = r.xMax;
            p2 = p1;
            p2.y = r.yMax;
            Gizmos.DrawLine(p1, p2);

			Gizmos.color = hcolor;
		}
		
		/// <summary>
		/// Takes both points by reference so DrawGrid can hand over its reused begin and end
		/// vectors without copying them.
		/// </summary>
		public static void DrawLine(ref Vector3 begin, ref Vector3 end)
		{
			Gizmos.DrawLine(begin, end);
		}
	}

}
