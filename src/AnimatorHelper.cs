using System;
using System.Collections;
using UnityEngine;

namespace Evnonex {
	/// <summary>
	/// Plays one-shot animations by trigger and tells when they are finished: on the clip's
	/// "finish" event, or once the state the animator is in has played to its end. Clip events
	/// reach it through _E, with the event's name hash in intParameter.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class AnimatorHelper : MonoBehaviour {
		public static readonly int kFINISH_HASH = KyExtension.AnimatorHash("finish");

		public Animator CachedAnimator { get; protected set; }

		public bool IsFinished { get; protected set; }

		public event Action<AnimationEvent> Finished;

		/// <summary>
		/// A trigger takes effect on the animator's next update, so the state is not read in the
		/// frame it is set.
		/// </summary>
		private bool isTriggerPending;

		protected virtual void Awake() {
			CachedAnimator = GetComponent<Animator>();
		}

		protected virtual void OnDestroy() {
			ClearEvent();
			CachedAnimator = null;
		}

		public virtual void ClearEvent() {
			Finished = null;
		}

		public void SetTrigger(int hash) {
			IsFinished = false;
			isTriggerPending = true;
			CachedAnimator.SetTrigger(hash);
		}

		public IEnumerator SetTriggerAndWaitFinish(int hash) {
			SetTrigger(hash);
			while (!IsFinished) {
				yield return null;
			}
		}

		void Update() {
			if (isTriggerPending) {
				isTriggerPending = false;
				return;
			}
			if (IsFinished) {
				return;
			}

			var info = CachedAnimator.GetCurrentAnimatorStateInfo(0);
			if (info.normalizedTime >= 1f) {
				Finish(new AnimationEvent { intParameter = kFINISH_HASH, animatorStateInfo = info });
			}
		}

		/// <summary>
		/// Receiver of the clips' animation events.
		/// </summary>
		protected virtual void _E(AnimationEvent e) {
			if (e.intParameter == kFINISH_HASH && !IsFinished) {
				Finish(e);
			}
		}

		private void Finish(AnimationEvent e) {
			IsFinished = true;
			Finished?.Invoke(e);
		}
	}
}
