/*
 * Adds a typed Clone that gives null for a null source or a wrong type, and a ref swap.
 */
using System;
using UnityEngine;
using System.Reflection.Emit;

namespace Evnonex
{
	public static class CommonExtension
	{
		public static T Clone<T>(this ICloneable c) where T: class
		{
			return c?.Clone() as T;
		}

		public static void Swap<T>(this object dummy, ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}
	}
}
