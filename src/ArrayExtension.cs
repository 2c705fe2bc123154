using UnityEngine;

namespace Evnonex
{
	public static class ArrayExtension
	{
		/// <summary>
		/// Shallow copy: reference elements are shared with the source.
		/// </summary>
		public static T[] Copy<T>(this T[] src)
		{
			var result = new T[src.Length];

			for (int i = 0; i < src.Length; i++)
				result[i] = src[i];

			return result;
		}

		/// <summary>
		/// Clamps the index into range, for example index 9 on a length 4 array reads element 3; an
		/// empty array still throws.
		/// </summary>
		public static T GetClamp<T>(this T[] array, int index)
		{
			if (index < 0)
				index = 0;
			else if (array.Length <= index)
				index = array.Length - 1;

			return array[index];
		}
	}
}
