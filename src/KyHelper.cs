using System;
using System.Collections;
using System.Collections.Generic;

namespace Evnonex
{
	public static class KyHelper
	{
		/// <summary>
		/// Null stays null. Items that are not a T are converted with Convert.ChangeType, so a
		/// parsed double can fill a float array.
		/// </summary>
		public static T[] ArrayList2Array<T>(ArrayList list)
		{
			if (list == null)
				return null;

			var result = new T[list.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = list[i] is T t ? t : (T)Convert.ChangeType(list[i], typeof(T));
			return result;
		}

		/// <summary>
		/// Every value of enum T in declaration order, less exclude.
		/// </summary>
		public static T[] GetAllEnumsExclude<T>(T exclude) where T : struct, Enum
		{
			var result = new List<T>();
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				if (!EqualityComparer<T>.Default.Equals(value, exclude))
					result.Add(value);
			}
			return result.ToArray();
		}

		public static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}
	}
}
