/*
 * Linear searches over sequences: FindIf and FindIfFast return the first item matching the
 * predicate, or default(T) when none does, and CountIf counts matches. FindIfFast indexes an IList
 * and hands arg to match with each item.
 */
using System;
using System.Collections.Generic;

namespace Evnonex
{
	public static class EnumerableExtension
	{
		public static T FindIf<T>(this IEnumerable<T> target, Predicate<T> match)
		{
			foreach(var item in target)
			{
				if (match(item))
					return item;
			}
			return default(T);
		}

		/// <summary>
		/// FindIf with the compared value passed in, so the lambda captures nothing.
		/// </summary>
		public static T FindIfFast<T, A>(this IList<T> target, A arg, Predicate<T, A> match)
		{
			for (int i = 0, n = target.Count; i < n; i++)
			{
				if (match(target[i], arg))
					return target[i];
			}
			return default(T);
		}

		public static int CountIf<T>(this IEnumerable<T> target, Predicate<T> match)
		{
			int count = 0;
			foreach(var item in target)
			{
				if (match(item))
					count++;
			}
			return count;
		}
	}
}
