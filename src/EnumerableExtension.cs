using System;
using System.Collections.Generic;

namespace Evnonex
{
	public static class EnumerableExtension
	{
		/// <summary>
		/// Returns the first match, or default(T) when none matches, which cannot be told apart
		/// from a matching default element.
		/// </summary>
		public static T FindIf<T>(this IEnumerable<T> target, Predicate<T> match)
		{
			foreach(var item in target)
			{
				if (match(item))
					return item;
			}
			return default(T);
		}
	}
}
