using System;

namespace KY
{
	/// <summary>
	/// A pair of ints, such as a grid size or a cell location.
	/// </summary>
	[Serializable]
	public struct Int2
	{
		public int x;
		public int y;

		public Int2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public static bool operator ==(Int2 a, Int2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Int2 a, Int2 b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is Int2 other && this == other; }
		public override int GetHashCode() { return x * 397 ^ y; }
	}
}
