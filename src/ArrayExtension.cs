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

		public static TResult[] CastToArray<T, TResult>(this T[] src, System.Func<T, TResult> convert)
		{
			var result = new TResult[src.Length];

			for (int i = 0; i < src.Length; i++)
				result[i] = convert(src[i]);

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

		/// <summary>
		/// Like GetClamp, but a null or empty array gives default(T) instead of throwing.
		/// </summary>
		public static T SafeIndexClamp<T>(this T[] array, int index)
		{
			if (array == null || array.Length == 0)
				return default(T);

			return array.GetClamp(index);
		}

		/// <summary>
		/// First and Last throw on an empty array.
		/// </summary>
		public static T First<T>(this T[] array)
		{
			return array[0];
		}

		public static T Last<T>(this T[] array)
		{
			return array[array.Length - 1];
		}

		/// <summary>
		/// Joins count items from start; a negative count runs to the end.
		/// </summary>
		public static string JoinString<T>(this T[] array, string separator = ",", int start = 0, int count = -1)
		{
			return string.Join(separator, new System.ArraySegment<T>(array, start, count < 0 ? array.Length - start : count));
		}

		public static void ForEach<T>(this T[] array, System.Action<T> action)
		{
			for (int i = 0; i < array.Length; i++)
				action(array[i]);
		}

		public static void ForEach<T>(this T[] array, System.Action<T, int> action)
		{
			for (int i = 0; i < array.Length; i++)
				action(array[i], i);
		}
	}
}
