/*
 * Reference counting that closes an object when its last holder releases it. The count starts at 1
 * for the creator. A token retains on creation and releases on Close. A proxy turns the final
 * release into closing a wrapped IClosable.
 */
using System.Collections;
using System.Collections.Generic;

namespace Evnonex {
    public abstract class ReferenceCountObject : IReferenceCountable
	{
		public bool IsClosed{ get; protected set; }
		
		protected ReferenceCountObject() {
			this.IsClosed = false;
		}
        private int refCount = 1;
        
		public virtual void Close()
		{
			this.IsClosed = true;			
		}
		/// <summary>
		/// Resets the count to 1 and reopens the object for another use.
		/// </summary>
		public virtual void Init()
		{
			this.refCount = 1;
			this.IsClosed = false;
		}
		
		public void RetainRefCount() {
			this.refCount++;
		}
		/// <summary>
		/// Releases at zero are ignored. For example: new (1), Retain (2), Release (1), Release (0,
		/// Close runs).
		/// </summary>
		public void ReleaseRefCount() {
			if (this.refCount > 0) {
				this.refCount--;
				if (this.refCount == 0) {
					this.Close();
				}
			}
		}
    }
	public class ReferenceCountToken : IClosable
	{
		IReferenceCountable target;
		
		public ReferenceCountToken(IReferenceCountable target) {
			this.target = target;
			target.RetainRefCount();
		}
		public void Close() {
			// target is nulled after the release, so a second Close hands null to
			// SafeReleaseRefCount, which does nothing.
			this.target.SafeReleaseRefCount();
			this.target = null;
		}
	}
	public class ReferenceCountProxy : ReferenceCountObject
	{
		IClosable target;
		public ReferenceCountProxy(IClosable target)
		{
			this.target = target;
		}
		public override void Close()
		{
			if (this.target != null) {
				this.target.Close();
			}
			this.target = null;
			
			base.Close();
		}
	}

	public static class ReferenceCountObjectExtension {
        public static void SafeReleaseRefCount(this IReferenceCountable rc) {
            if (rc != null) rc.ReleaseRefCount();
        }
        public static void RetainRefCount<T>(this IList<T> list)
            where T : IReferenceCountable {
            if (list == null) return;
            // Count is read once, before the loop starts.
            for (int i = 0, count = list.Count; i < count; i++) {
                list[i].RetainRefCount();
            }
        }
        public static void ReleaseRefCount<T>(this IList<T> list)
          where T : IReferenceCountable {
            if (list == null) return;
            for (int i = 0, count = list.Count; i < count; i++) {
                list[i].ReleaseRefCount();
            }
        }
	}
}
