using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
	public static class ListExtension
	{
		/// <summary>
		/// A uniformly random element, or default(T) when the collection is empty.
		/// </summary>
		public static T GetRandom<T>(this ICollection<T> self)
		{
			if (self.Count == 0)
				return default(T);

			int index = Random.Range(0, self.Count);
			if (self is IList<T> list)
				return list[index];

			foreach (var item in self)
			{
				if (index-- == 0)
					return item;
			}
			return default(T);
		}

		public static int LastIndex<T>(this IList<T> self)
		{
			return self.Count - 1;
		}

		public static void Shuffle<T>(this IList<T> self)
		{
			for (int i = self.Count - 1; i > 0; i--)
			{
				int j = Random.Range(0, i + 1);
				T temp = self[i];
				self[i] = self[j];
				self[j] = temp;
			}
		}

		/// <summary>
		/// Pads with default(T) up to count; a longer list is left as it is.
		/// </summary>
		/// <summary>
		/// A new list holding the same items.
		/// </summary>
		public static List<T> Clone<T>(this List<T> self)
		{
			return new List<T>(self);
		}

		public static void Fill<T>(this List<T> self, int count)
		{
			while (self.Count < count)
				self.Add(default(T));
		}

		/// <summary>
		/// Adds count items of src starting at start.
		/// </summary>
		public static void AddSub<T>(this List<T> self, T[] src, int start, int count)
		{
			for (int i = start, end = start + count; i < end; i++)
				self.Add(src[i]);
		}

		public static void AddRangeConvert<T, R>(this List<R> self, IList<T> src, ValueReturnAction<T, R> convert)
		{
			for (int i = 0, n = src.Count; i < n; i++)
				self.Add(convert(src[i]));
		}

		/// <summary>
		/// The LinkedList helpers walk the nodes with the next node taken first, so the action may
		/// remove the current node.
		/// </summary>
		public static void ForEach<T>(this LinkedList<T> self, System.Action<T> action)
		{
			for (var node = self.First; node != null;)
			{
				var next = node.Next;
				action(node.Value);
				node = next;
			}
		}

		public static void ForEach<T>(this LinkedList<T> self, System.Action<T, int> action)
		{
			int index = 0;
			for (var node = self.First; node != null;)
			{
				var next = node.Next;
				action(node.Value, index++);
				node = next;
			}
		}

		/// <summary>
		/// Removes every node for which remove returns true.
		/// </summary>
		public static void ForEachRemove<T>(this LinkedList<T> self, Predicate<T> remove)
		{
			for (var node = self.First; node != null;)
			{
				var next = node.Next;
				if (remove(node.Value))
					self.Remove(node);
				node = next;
			}
		}

		public static LinkedListNode<T> FindNodeIf<T>(this LinkedList<T> self, Predicate<T> match)
		{
			for (var node = self.First; node != null; node = node.Next)
			{
				if (match(node.Value))
					return node;
			}
			return null;
		}

		public static T FindMatch<T>(this LinkedList<T> self, Predicate<T> match)
		{
			var node = self.FindNodeIf(match);
			return node != null ? node.Value : default(T);
		}

		/// <summary>
		/// Removes the first match only; returns false when nothing matched.
		/// </summary>
		public static bool RemoveOneMatch<T>(this LinkedList<T> self, Predicate<T> match)
		{
			var node = self.FindNodeIf(match);
			if (node == null)
				return false;
			self.Remove(node);
			return true;
		}

		public static void Enqueue<T>(this LinkedList<T> self, T item)
		{
			self.AddLast(item);
		}
	}
}
