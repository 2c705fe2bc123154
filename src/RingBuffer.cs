/*
 * A fixed-capacity circular queue that overwrites its oldest item once full. head points at the
 * newest slot and tail at the oldest. Enqueue advances head, and when the buffer is already full
 * it also advances tail, so count stays at capacity. Indexing and forward iteration start at tail,
 * while GetHead and the HeadToTail loops start at head and walk backwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evnonex {
    public class RingBuffer<T> : IClosable, IEnumerable<T> {
        T[] buffer = null;
        int head, tail, bufferLength, count;

        public RingBuffer(int capacity) {
            this.Reset(capacity);
        }

        /// <summary>
        /// A larger capacity allocates a new, empty array, discarding the old items. A smaller or
        /// equal capacity keeps the existing array and only shrinks the used length, so earlier
        /// contents can remain in slots beyond it. In both cases the buffer is then emptied.
        /// </summary>
        public void Reset(int capacity) {
            if (capacity <= 0) throw KyExtension.Exception(KyExtension.Form("Invalid Capacity {0}", capacity));
            var _bufferLength = capacity;
            if (this.buffer == null) {
                this.buffer = new T[_bufferLength];
                this.bufferLength = this.buffer.Length;
            } else if (_bufferLength > this.bufferLength) {
                var _buffer = new T[_bufferLength];
                this.buffer = _buffer;
                this.bufferLength = _buffer.Length;
            } else {
                this.bufferLength = _bufferLength;
            }
            this.Clear();
        }
        public void Clear() {
            // head starts one slot before 0, so the first Enqueue writes to index 0.
            this.head = this.bufferLength - 1;
            this.tail = 0;
            this.count = 0;
        }
        public void Close() {
            this.buffer = null;
        }

        public int Capacity { get { return this.bufferLength; } }
        public int Count { get { return this.count; } }

        public bool IsEmpty { get { return this.count == 0; } }
        public bool IsFull { get { return this.count == this.bufferLength; } }

        int NextPosition(int pos) {
            return (pos + 1) % this.bufferLength;
        }
        int PrevPosition(int pos) {
            return NumberExtension.WrapIndex(pos - 1, this.bufferLength);
        }

        public void Enqueue(ref T item) {
            this.head = NextPosition(this.head);
            this.buffer[this.head] = item;
            // IsFull is tested with the count from before this item. For example, with capacity 3
            // holding A, B, C (head 2, tail 0), enqueuing D sets head to 0, overwrites A and moves
            // tail to 1, so this[0] is B and GetHead(0) is D.
            if (this.IsFull) {
                this.tail = this.NextPosition(this.tail);
            } else {
                this.count++;
            }
        }
        public void Enqueue(T item) {
            this.head = NextPosition(this.head);
            this.buffer[this.head] = item;
            if (this.IsFull) {
                this.tail = this.NextPosition(this.tail);
            } else {
                this.count++;
            }
        }


        /// <summary>
        /// index counts forward from the oldest item at tail.
        /// </summary>
        public T this[int index] {
            get {
                index = NumberExtension.WrapIndex(this.tail + index, this.bufferLength);
                return this.buffer[index];
            }
            set {
                index = NumberExtension.WrapIndex(this.tail + index, this.bufferLength);
                this.buffer[index] = value;
            }
        }

        /// <summary>
        /// index counts back from the newest item: 0 is the newest, 1 the one before it.
        /// </summary>
        public T GetHead(int index) {
            index = NumberExtension.WrapIndex(this.head - index, this.bufferLength);
            return this.buffer[index];
        }
        public void SetHead(int index, T item) {
            index = NumberExtension.WrapIndex(this.head - index, this.bufferLength);
            this.buffer[index] = item;
        }
        public void ForEach(Action<T, int> action) {
            for (int i = 0, cur = this.tail; i < this.count; i++) {
                action(this.buffer[cur], i);
                cur = NextPosition(cur);
            }
        }
        public void ForEachHeadToTail(Action<T, int> action) {
            for (int i = 0, cur = this.head; i < this.count; i++) {
                action(this.buffer[cur], i);
                cur = PrevPosition(cur);
            }
        }
        /// <summary>
        /// Stops as soon as the predicate returns false.
        /// </summary>
        public void ForEachHeadToTail(Predicate<T, int> action) {
            for (int i = 0, cur = this.head; i < this.count; i++) {
                if (!action(this.buffer[cur], i)) return;
                cur = this.PrevPosition(cur);
            }
        }

        public IEnumerator<T> GetEnumerator() {
            for (int idx = 0, cur = this.tail; idx < this.count; idx++) {
                yield return this.buffer[cur];
                cur = NextPosition(cur);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }

}
