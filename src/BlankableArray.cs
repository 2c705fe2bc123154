/*
 * Stores items in slots that can be emptied in place, so removing an item never shifts the others
 * and each index stays stable. A removed slot is cleared and its index queued; Add fills the
 * oldest queued slot before growing the list, and Insert rebuilds the queue because it shifts
 * slots. Count and CopyTo see only filled slots, while indices run over every slot up to
 * RawTotalCount. The nested enumerators either walk all slots or skip blanks, and some yield each
 * value with its index.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evnonex 
{
	public class BlankableArray<T> : IList<T> 
	{
		/// <summary>
		/// One slot: the value plus whether it counts as empty. Being a class, a slot handed out by
		/// an enumerator is the same object the array holds.
		/// </summary>
		public class ItemData 
		{
			public T value;
			public bool isBlank;

			public ItemData() : base() {
				this.Clear();
			}

			public ItemData(T value) {
				this.value = value;
				this.isBlank = false;
			}

			/// <summary>
			/// Clearing also resets the value to default, whereas MarkBlank leaves the old value in
			/// place.
			/// </summary>
			public void Clear() {
				this.value = default(T);
				this.isBlank = true;
			}

			public void MarkBlank() {
				this.isBlank = true;
			}

			public void MarkNotblank() {
				this.isBlank = false;
			}
		}

		/// <summary>
		/// Walks every slot, blank or not, yielding whatever value a slot holds, which is default
		/// after Clear.
		/// </summary>
		public class AllItemEnumerator<K> : IEnumerator<K> 
		{
			public BlankableArray<K> barray;
			protected int index = -1;

			public AllItemEnumerator(BlankableArray<K> array) {
				this.barray = array;
				this.index = -1;
			}

			public K Current {
				get {
					try
					{
						return this.barray.rawArray[index].value;
					}
					catch (System.IndexOutOfRangeException)
					{
						throw new System.IndexOutOfRangeException();
					}
				}
			}
			object IEnumerator.Current { get { return Current; } }

			public bool MoveNext() {
				this.index += 1;
				// The length is read on each step, so slots added during the walk are reached.
				return this.index < this.barray.rawArray.Count;
			}

			public void Reset() {
				this.index = -1;
			}

			public void Dispose() {
				this.barray = null;
			}
		}

		/** <summary>iterator</summary> */
		public class IndexItemDataEnumerator : IEnumerator<BlankableArray<T>.IndexItem> 
		{
			public BlankableArray<T> barray;
			protected int total;
			IndexItem iterData;
			protected int index = -1;

			public IndexItemDataEnumerator(BlankableArray<T> array) {
				this.barray = array;
				this.index = -1;
				// The slot count is fixed here and again on Reset, so slots added later are not
				// visited.
				this.total = this.barray.RawTotalCount;
			}

			public IndexItem Current {
				get {
					try
					{
						this.iterData.index = this.index;
						// The returned struct carries the slot object itself, so changing its
						// fields changes the array.
						this.iterData.item = this.barray.rawArray[index];
						return this.iterData;
					}
					catch (System.IndexOutOfRangeException)
					{
						throw new System.IndexOutOfRangeException();
					}
				}
			}
			object IEnumerator.Current { get { return Current; } }

			public bool MoveNext() {
				this.index += 1;
				return this.index < this.total;
			}

			public void Reset() {
				this.index = -1;
				this.total = this.barray.RawTotalCount;
			}

			public void Dispose() {
				this.barray = null;
			}
		}
		/** <summary>iterator</summary> */
		public class NotBlankIndexValueEnumerator : IEnumerator<BlankableArray<T>.IndexValue> 
		{
			public BlankableArray<T> barray;
			protected int total;
			protected List<ItemData> rawArray;
			IndexValue iterData;
			protected int index = -1;

			public NotBlankIndexValueEnumerator(BlankableArray<T> array) {
				this.barray = array;
				this.index = -1;
				this.total = this.barray.RawTotalCount;
				this.rawArray = this.barray.rawArray;
			}

			public IndexValue Current {
				get {
					try
					{
						this.iterData.index = this.index;
						this.iterData.value = this.rawArray[index].value;
						return this.iterData;
					}
					catch (System.IndexOutOfRangeException)
					{
						throw new System.IndexOutOfRangeException();
					}
				}
			}
			object IEnumerator.Current { get { return Current; } }

			/// <summary>
			/// Steps past blank slots; with slots [a, blank, c] the indices yielded are 0 and 2.
			/// </summary>
			public bool MoveNext() {
				this.index += 1;
				while(this.index < this.total)
				{
					if( !rawArray[index].isBlank ) return true;

					this.index += 1;
				}
				return false;
			}


			public void Reset() {
				this.index = -1;
				this.total = this.barray.RawTotalCount;
			}

			public void Dispose() {
				this.barray = null;
				this.rawArray = null;
			}
		}

		public class NotBlankValueEnumerator : IEnumerator<T> 
		{
			public BlankableArray<T> barray;
			protected int total;
			protected int index = -1;

			public NotBlankValueEnumerator(BlankableArray<T> array) {
				this.barray = array;
				this.index = -1;
				this.total = this.barray.RawTotalCount;
			}

			public T Current {
				get {
					try
					{
						return this.barray.rawArray[index].value;
					}
					catch (System.IndexOutOfRangeException)
					{
						throw new System.IndexOutOfRangeException();
					}
				}
			}
			object IEnumerator.Current { get { return Current; } }

			public bool MoveNext() {
				this.index += 1;
				while(this.index < this.total) 
				{
					if(!barray.rawArray[index].isBlank) return true;

					this.index += 1;
				}
				return false;
			}

			public void Reset() {
				this.index = -1;
				this.total = this.barray.RawTotalCount;
			}

			public void Dispose() {
				this.barray = null;
			}
		}

		public struct IndexItem {
			public int index;
			public ItemData item;
		}

		public struct IndexValue {
			public int index;
			public T value;
		}

		public class IndexItemDataEnumerable : IEnumerable<BlankableArray<T>.IndexItem> 
		{
			protected BlankableArray<T> barray;

			public IndexItemDataEnumerable(BlankableArray<T> array) {
				this.barray = array;
			}

			public IEnumerator<BlankableArray<T>.IndexItem> GetEnumerator() {
				return new IndexItemDataEnumerator(this.barray);
			}

			IEnumerator IEnumerable.GetEnumerator() {
				return new IndexItemDataEnumerator(this.barray);
			}
		}

		public class NotBlankIndexValueEnumerable : IEnumerable<BlankableArray<T>.IndexValue> 
		{
			protected BlankableArray<T> barray;

			public NotBlankIndexValueEnumerable(BlankableArray<T> array) {
				this.barray = array;
			}

			public IEnumerator<BlankableArray<T>.IndexValue> GetEnumerator() {
				return this.barray.GetNotBlankIndexValueEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator() {
				return this.barray.GetNotBlankIndexValueEnumerator();
			}
		}

		/// <summary>
		/// Every slot, blank or filled; positions here are the indices callers use.
		/// </summary>
		protected List<ItemData> rawArray;
		/// <summary>
		/// Indices of blank slots in the order they were blanked; its length is what NotBlankCount
		/// subtracts.
		/// </summary>
		protected Queue<int> blankIndice;

		public BlankableArray() {
			this.rawArray = new List<ItemData>();
			this.blankIndice = new Queue<int>();
		}

		public BlankableArray(int capacity) {
			this.rawArray = new List<ItemData>(capacity);
			this.blankIndice = new Queue<int>();
		}

		public void Dispose() {
			this.rawArray.Clear();
			this.rawArray = null;
			this.blankIndice.Clear();
			this.blankIndice = null;
		}

		public int IndexOf(T item) {
			for(int i = 0; i < this.rawArray.Count; i++) {
				ItemData data = this.rawArray[i];
				// Blank slots never match, even when item equals the default a cleared slot holds;
				// the first match wins.
				if(!data.isBlank && data.value.Equals(item)) { return i; }
			}
			return -1;
		}

		public void Insert(int index, T item) {
			ItemData data = new ItemData(item);
			this.rawArray.Insert(index, data);
			// Insert shifts every slot from index on by one, so queued indices go stale; a blank
			// at 2 sits at 3 after Insert(0, x), and the rescan finds it there.
			RebuildBlankIndice();
		}

		public void RemoveAt(int index) {
			// An already-blank slot returns early, so no index is ever queued twice and
			// NotBlankCount stays correct.
			if(!this.IsNotBlank(index)) { return; }

			rawArray[index].Clear();
			this.blankIndice.Enqueue(index);
		}

		public T this[int index] {
			get {
				// A blank slot reads as default(T) instead of failing.
				if(this.IsBlank(index)) return default(T);
				return this.rawArray[index].value;
			}
			set {
				// Filling a blank slot this way takes its index out of the free queue.
				if(this.rawArray[index].isBlank) {
					// Cycles the queue once, dropping only this index and keeping the rest in
					// order: [2, 5, 7] set at 5 becomes [2, 7].
					for(int i = this.blankIndice.Count; i > 0; i--) {
						int b = this.blankIndice.Dequeue();
						if(b != index) this.blankIndice.Enqueue(b);
					}
				}
				this.rawArray[index].isBlank = false;
				this.rawArray[index].value = value;
			}
		}

		public bool IsBlank(int index) {
			return this.rawArray[index].isBlank;
		}

		public bool IsNotBlank(int index) {
			return !this.rawArray[index].isBlank;
		}

		public int NotBlankCount {
			// Filled slots are all slots minus queued blanks; 5 slots with 2 queued gives 3.
			get { return this.rawArray.Count - this.blankIndice.Count; }
		}

		public int RawTotalCount {
			get { return this.rawArray.Count; }
		}


		public void RebuildBlankIndice() {
			this.blankIndice.Clear();
			for(int i = 0; i < this.rawArray.Count; i++) {
				if(rawArray[i].isBlank) this.blankIndice.Enqueue(i);
			}
		}

		public IndexItemDataEnumerable IndexItemDataEnum { get { return new IndexItemDataEnumerable(this); } }
		public NotBlankIndexValueEnumerable NotBlankIndexValueEnum { get { return new NotBlankIndexValueEnumerable(this); } }

		public IEnumerator<IndexValue> GetNotBlankIndexValueEnumerator() {
			return new NotBlankIndexValueEnumerator(this);
		}

		public IEnumerator<T> GetNotBlankValueEnumerator() {
			return new NotBlankValueEnumerator(this);
		}

		public IEnumerator GetEnumerator() {
			// Yields the plain values, as the generic enumerator does, so a foreach typed as T
			// works.
			return this.GetNotBlankValueEnumerator();
		}

		protected int TryGetBlankIndex() {
			// Queue order means the slot blanked earliest is reused first.
			if(this.blankIndice.Count > 0) {
				return this.blankIndice.Dequeue();
			}

			return -1;
		}

		public void Add(T item)
		{
			ItemData data;
			int index = this.TryGetBlankIndex();
			// After RemoveAt(3) then RemoveAt(1), the next Add writes to slot 3 and the one after
			// to slot 1; only with no queued blank does the list grow.
			if(index != -1) {
				data = this.rawArray[index];
				data.isBlank = false;
				data.value = item;
			}
			else {
				data = new ItemData(item);
				this.rawArray.Add(data);
			}
		}

		public void Clear() {
			// Both are emptied together so no queued index points past the list.
			this.rawArray.Clear();
			this.blankIndice.Clear();
		}

		public bool Contains(T item)
		{
			return this.IndexOf(item) == -1 ? false : true;
		}

		public void CopyTo(T[] array, int arrayIndex) {
			using(IEnumerator<T> itr = this.GetNotBlankValueEnumerator()) {
				while(itr.MoveNext()) {
					T item = itr.Current;
					// Only filled values are written, packed from arrayIndex: slots [a, blank, c]
					// copied at 0 give a at 0 and c at 1.
					array.SetValue(item, arrayIndex);
					arrayIndex += 1;
				}
			}
		}

		public int Count {
			// Counts filled slots only, so with blanks present Count is smaller than
			// RawTotalCount.
			get { return this.NotBlankCount; }
		}

		public bool IsReadOnly {
			get { return false; }
		}

		public bool Remove(T item)
		{
			// Blanks the first filled slot equal to item; its index is queued for reuse, not
			// closed up.
			int index = this.IndexOf(item);
			if(index != -1)
			{
				this.RemoveAt(index);
				return true;
			}
			else
			{
				return false;
			}
		}

		// IEnumerable
		System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator() {
			return GetNotBlankValueEnumerator();
		}
	}
}
