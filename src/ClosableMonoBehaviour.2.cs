/*
 * Gives Unity components a one-shot close sequence that listeners can observe and that is tied to
 * GameObject destruction, plus per-axis shortcuts for reading and writing transform position and
 * overlap tests for three flag enums. Close first raises WillClose, then runs IClearInit.Clear if
 * the component implements it, then the subclass DoClose, and finally drops all listeners and
 * marks the object closed. Any later call returns at once.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Evnonex {
    public abstract class ClosableMonoBehaviour : SerializedMonoBehaviour, IFullClosable {
        public bool IsClosed { get; protected set; }
        public bool IsInitialized { get; protected set; }
        public event System.Action<object> WillClose;
        public virtual void ClearEvent() {
            WillClose = null;
        }

        protected virtual void Awake() {
        }

        /// <summary>
        /// The IsClosed guard makes a second call do nothing, including the call OnDestroy makes
        /// after an explicit Close.
        /// </summary>
        public void Close() {
            if (IsClosed) return;
            InitialClose();
            DoClose();
            FinalizeClose();
        }
        void InitialClose() {
            if (WillClose != null) {
                WillClose(this);
            }
            var c = this as IClearInit;
            if (c != null) {
                c.Clear();
            }
        }
        void FinalizeClose() {
            ClearEvent();
            IsClosed = true;
        }
        protected virtual void OnDestroy() {
            Close();
        }

        /// <summary>
        /// Because WillClose is cleared here, the Close that OnDestroy runs during shutdown
        /// notifies no listeners.
        /// </summary>
        protected virtual void OnApplicationQuit() {
            WillClose = null;
        }

        protected abstract void DoClose();

        public Vector2 WorldPosition2D { 
			get { 
				// The implicit Vector3-to-Vector2 conversion drops z.
				return this.transform.position;
			} 
			set {
				this.transform.position = value.ToXYN (this.transform.position.z);
 			}
		}

		public float WorldX { 
			get { 
				return this.transform.position.x;
			} 
			set {
				var p = this.transform.position;
				this.transform.position = new Vector3 (value, p.y, p.z);
			}
		}
		public float WorldY { 
			get { 
				return this.transform.position.y;
			} 
			set {
				var p = this.transform.position;
				this.transform.position = new Vector3 (p.x, value, p.z);
			}
		}
		public float WorldZ { 
			get { 
				return this.transform.position.z;
			} 
			set {
				this.transform.position = this.transform.position.XYN (value);
			}
		}

		public Vector2 LocalPosition2D { 
			get { 
				return this.transform.localPosition;
			} 
			set {
				this.transform.localPosition = value.ToXYN (this.transform.localPosition.z);
			}
		}
		public float LocalZ { 
			get { 
				return this.transform.localPosition.z;
			} 
			set {
				this.transform.localPosition = this.transform.localPosition.XYN (value);
			} 
		}
	}

	public static class LivingExtension {
	    /// <summary>
	    /// True when the two flag sets share at least one set bit; for example, any value tested
	    /// against 0 gives false.
	    /// </summary>
	    public static bool IsMatch(this LivingSyncFlags self, LivingSyncFlags other) {
			return (self & other) == 0 ? false : true;
		}
		public static bool IsMatch(this BattleSideFlags self, BattleSideFlags other) {
			return (self & other) != 0;
		}
		public static bool IsMatch(this SideBlockFlags self, SideBlockFlags other) {
			return (self & other) != 0;
		}
	}
}
