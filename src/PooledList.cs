/*
 * A poolable wrapper around a List<T>: Clear empties it for reuse, Close drops it, and Init does
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex {
	public class PooledList<T> : IClosable, IPoolable, IClearInit {
		public List<T> list;

		public PooledList(int capacity) {
			list = new List<T>(capacity);
		}
		
		public void Close() {
			list = null;
		}
		
		// IPoolable
		public bool IsInPool { get; set; }
		public IPool LinkedPool { get; set; }
		public void Clear() {
			list.Clear();
		}
		// Init
		public void Init() {
		}
	}
}
