/*
 * A lock-guarded work queue with two buffers. Enqueue adds to the active buffer, except while
 * ExecuteAll runs, when it adds to a waiting buffer. ExecuteAll runs the work delegate outside the
 * lock, then swaps the buffers so waiting items form the next batch. Every processed item leaves
 * the queue; work returning false only disposes its handle. Remove only invalidates the handle,
 * and the item is dropped, with its handle disposed, on its next run.
 */
namespace Evnonex.QueueWorker
{
	public class QueueWorker<T> : System.IDisposable
	{
		public const int kSMALL = 8;
		public const int kMEDIUM = 32;
		public const int kBIG = 128;
		private const int kMAX_LENGTH = 0x7FFFFFFF;

		bool dequing;
		int itemCount;
		T[] items;
		QueueWorkerHandle[] itemHandles;
		int waitingCount;
		T[] waitingItems;
		QueueWorkerHandle[] waitingHandles;
		object gate = new object();

		/// <summary>
		/// capacity must be at least 1, because growth doubles the current count.
		/// </summary>
		public QueueWorker(int capacity)
		{
			items = new T[capacity];
			itemHandles = new QueueWorkerHandle[capacity];
			waitingItems = new T[capacity];
			waitingHandles = new QueueWorkerHandle[capacity];
		}


		public QueueWorkerHandle Enqueue(T item, QueueWorkerHandle handle = null)
		{
			lock(gate) {
				if(dequing) {
					// 작업이 일어나는 동안 enqueue 된 객체
					ResizeIfNeed(ref waitingItems, ref waitingHandles, waitingCount);
					waitingItems[waitingCount] = item;
					var newHandle = waitingHandles[waitingCount] = handle ?? QueueWorkerHandle.Claim();
					waitingCount++;
					return newHandle;
				}
				else {
					// 큐 자르기
					ResizeIfNeed(ref items, ref itemHandles, itemCount);
					items[itemCount] = item;
					var newHandle = itemHandles[itemCount] = handle ?? QueueWorkerHandle.Claim();
					itemCount++;
					return newHandle;
				}
			}
		}

		// enqueue 로 인한 버퍼 크기를 가변적으로 늘려야 할 경우
		void ResizeIfNeed(ref T[] list, ref QueueWorkerHandle[] valids, int count)
		{
			if(list.Length > count)
				return;

			// A full buffer doubles its size; for example, 8 slots holding 8 items grow to 16. The
			// size is capped at int.MaxValue.
			var newSize = count * 2;
			if((uint)newSize > kMAX_LENGTH) {
				newSize = kMAX_LENGTH;
			}

			var newItems = new T[newSize];
			var newValids = new QueueWorkerHandle[newSize];
			System.Array.Copy(list, newItems, count);
			System.Array.Copy(valids, newValids, count);

			list = newItems;
			valids = newValids;
		}

		public void ExecuteAll(WorkerAction<T> work)
		{
			lock(gate) {
				if(itemCount == 0)
					return;
				dequing = true;
			}

			// i is declared outside the try so that finally knows where work stopped.
			var i = 0;
			try {
				for(; i < itemCount; ++i) {
					var hnd = itemHandles[i];
					if(hnd.IsValid) {
						if(!work(items[i], hnd)) {
							hnd.Dispose();
						}
					} else {
						hnd.Dispose();
					}
				}
			} finally {
				lock(gate) {
					dequing = false;
					// When work throws, its item ends; the items after it have not run and stay queued.
					for(var j = i + 1; j < itemCount; ++j) {
						ResizeIfNeed(ref waitingItems, ref waitingHandles, waitingCount);
						waitingItems[waitingCount] = items[j];
						waitingHandles[waitingCount++] = itemHandles[j];
					}
					// The waiting buffer becomes the active one, and the old active array is
					// reused as the waiting buffer.
					this.Swap(ref items, ref waitingItems);
					this.Swap(ref itemHandles, ref waitingHandles);
					itemCount = waitingCount;
					waitingCount = 0;
				}
			}
		}

		public void Remove(QueueWorkerHandle handle)
		{
			handle.Invalidate();
		}

		public void Dispose()
		{
			items = null;
			itemHandles = null;
			waitingItems = null;
			waitingHandles = null;
		}

	}
}
