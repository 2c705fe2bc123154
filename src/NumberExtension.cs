using System;
using UnityEngine;

namespace Evnonex
{
	public static class NumberExtension
	{
		/// <summary>
		/// Runs action for 0 .. count - 1 in order.
		/// </summary>
		public static void For(this int count, Action<int> action)
		{
			for (int i = 0; i < count; i++)
				action(i);
		}

		/// <summary>
		/// Wraps any index into 0 .. length - 1, negatives included: -1 with length 4 gives 3.
		/// </summary>
		public static int WrapIndex(this int index, int length)
		{
			int r = index % length;
			return r < 0 ? r + length : r;
		}

		/// <summary>
		/// Row-major: x is the column and y the row of a grid width cells wide.
		/// </summary>
		public static (int x, int y) To2dIndex(this int index, int width)
		{
			return (index % width, index / width);
		}

		public static bool Approximatley(this float self, float other)
		{
			return Mathf.Approximately(self, other);
		}
	}
}
