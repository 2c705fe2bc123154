using UnityEngine;

namespace Evnonex {
	/// <summary>
	/// The animator side of an actor's action motions. Each frame it takes the motion state of the
	/// actor's ActionMotion (OnStateMove), and on a change it tells its subclass
	/// (Handle_DidMotionStateChange) and the actor's action controller.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class MotionAnimatorHelper : ClosableMonoBehaviour {
		public Animator CachedAnimator { get; protected set; }

		public AnimatorOverrideController overrideController;

		public ActionMotionStates MotionState { get; protected set; }

		public event ChangedAction<MotionAnimatorHelper, ActionMotionStates> DidMotionStateChange;

		private MonoActionMotion motion;

		protected override void Awake() {
			base.Awake();
			CachedAnimator = GetComponent<Animator>();
		}

		public override void ClearEvent() {
			base.ClearEvent();
			DidMotionStateChange = null;
		}

		protected override void DoClose() {
			motion = null;
			overrideController = null;
			CachedAnimator = null;
		}

		/// <summary>
		/// Links to the actor above this object: its ActionMotion gives the states and its action
		/// controller hears the changes. It runs again after ClearEvent to link anew.
		/// </summary>
		public void Init() {
			var actor = GetComponentInParent<BattleActor>();
			motion = actor.ActionMotion as MonoActionMotion;
			MotionState = ActionMotionStates.NONE;

			var controller = actor.CachedActionController;
			if (controller != null) {
				DidMotionStateChange -= controller.Handle_MotionStateChanged;
				DidMotionStateChange += controller.Handle_MotionStateChanged;
			}
			IsInitialized = true;
		}

		void LateUpdate() {
			if (IsInitialized) {
				OnStateMove(0, CachedAnimator.GetCurrentAnimatorStateInfo(0));
			}
		}

		public virtual void OnStateMove(int layer_index, AnimatorStateInfo stateinfo) {
			var state = motion != null ? motion.MotionState : ActionMotionStates.NONE;
			if (state == MotionState) {
				return;
			}

			var old = MotionState;
			MotionState = state;
			Handle_DidMotionStateChange(this, old, state);
		}

		protected virtual void Handle_DidMotionStateChange(
			MotionAnimatorHelper helper,
			ActionMotionStates oldvalue,
			ActionMotionStates newvalue) {
			DidMotionStateChange?.Invoke(helper, oldvalue, newvalue);
		}
	}
}
