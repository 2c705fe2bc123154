/*
 * AddBuff puts one InternalBuffHandle into both the BuffContext and the returned BuffHandle.
 * Calling Invalidate on the handle therefore marks that buff for removal on the owner's next
 * update. A default BuffHandle reads as invalid.
 */
namespace Evnonex
{
	class InternalBuffHandle
	{
		public bool IsInvalid { get; protected set; }

		public void Invalidate()
		{
			IsInvalid = true;
		}
	}

	public struct BuffHandle
	{
		internal InternalBuffHandle internalHandle;
		public bool IsInvalid { get { return internalHandle == null || internalHandle.IsInvalid; } }

		public void Invalidate()
		{
			internalHandle?.Invalidate ();
		}
	}

	class BuffContext : IClosable {
		public InternalBuffHandle handle;
		public IBuff buff;
		public float invalidTime;
		public bool IsInvalid {
			get {
				return handle == null || handle.IsInvalid;
			}
		}

		public void Close()
		{
			handle?.Invalidate ();
			buff = null;
		}
	}
}
