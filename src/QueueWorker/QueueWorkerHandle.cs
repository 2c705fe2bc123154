using System.Collections.Generic;

namespace Evnonex.QueueWorker
{
	/// <summary>
	/// QueueWorkerHandle 는 QueueWorker 에서 claim 되어진다.
	/// </summary>
	public class QueueWorkerHandle : System.IDisposable
	{
		bool isValid;

		List<QueueWorkerHandle> children;

		public bool IsValid {
			get { return isValid; }
		}

		public bool IsInvalid {
			get { return !IsValid; }
		}

		/// <summary>
		/// Safe to call repeatedly. It cascades to handles made through CreateHandle, then forgets
		/// them.
		/// </summary>
		public void Invalidate()
		{
			if(IsInvalid)
				return;
			isValid = false;
			if(children != null) {
				children.ForEach(c => c.Invalidate());
				children.Clear();
			}
		}

		/// <summary>
		/// 핸들을 거쳐서 다시 핸들이 만들어지는 경우.
		/// 핸들 체인을 통해서 invalidate 가 처리됨
		/// </summary>
		internal QueueWorkerHandle CreateHandle()
		{
			if(children == null) {
				children = new List<QueueWorkerHandle>(4);
			}
			var newHandle = Claim();
			children.Add(newHandle);
			return newHandle;
		}

		/// <summary>
		/// The only source of a valid handle: a handle built with new starts invalid because
		/// isValid defaults to false.
		/// </summary>
		internal static QueueWorkerHandle Claim()
		{
			var newHandle = new QueueWorkerHandle();
			newHandle.isValid = true;
			return newHandle;
		}

		public void Dispose()
		{
			Invalidate();
			children = null;
		}
	}
}
