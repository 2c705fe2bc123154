using UnityEngine;
using UnityEngine.Playables;

namespace Evnonex {
	/// <summary>
	/// Runs one action of its actor at a time: Execute starts the runner and plays its motion on
	/// the actor's ActionMotion, whose timing events it passes to the runner, and the action ends
	/// when the motion is done or on Stop. A running action can be replaced once its motion has
	/// reached ENDMOTION.
	/// </summary>
	public class MotionActionController : ClosableMonoBehaviour {
		public enum States {
			IDLE,
			RUNNING,
		}

		public BattleActor Actor { get; protected set; }

		public BasicFSM<MotionActionController, States> State { get; protected set; }

		public IMotionActionRunner RunningAction { get; protected set; }

		/// <summary>
		/// The motion state last reported by the actor's motion animator helper.
		/// </summary>
		public ActionMotionStates MotionState { get; protected set; }

		/// <summary>
		/// Timing events of the current or last action; reset when an action starts.
		/// </summary>
		public int TimingEventCount { get; protected set; }

		private PlayableAsset runningMotion;
		private float holdEndTime;

		public bool IsRunning { get { return State.Value == States.RUNNING; } }

		public bool EnableExecuteAction {
			get {
				return IsInitialized
					&& Actor.ActorTime >= holdEndTime
					&& (!IsRunning || MotionState == ActionMotionStates.ENDMOTION);
			}
		}

		/// <summary>
		/// How fast the actor may move while the running action plays; 1 when idle.
		/// </summary>
		public float ActionRunnerMovingScale { get { return RunningAction != null ? RunningAction.MovingScale : 1f; } }

		protected override void Awake() {
			base.Awake();
			Actor = GetComponentInParent<BattleActor>();
			State = new BasicFSM<MotionActionController, States>(this, States.IDLE);
			State.SetOnChanged(Handle_ControllerStateChanged);
		}

		void Start() {
			Init();
		}

		protected override void DoClose() {
			Clear();
			State?.Close();
			State = null;
			Actor = null;
		}

		public virtual void Init() {
			if (IsInitialized) {
				return;
			}

			Actor.ActionMotion.Link(this);
			Actor.ActionMotion.DidDone -= ActionMotion_DidDone;
			Actor.ActionMotion.DidDone += ActionMotion_DidDone;
			IsInitialized = true;
		}

		public virtual void Clear() {
			Stop();
			if (Actor != null && Actor.ActionMotion != null) {
				Actor.ActionMotion.Unlink(this);
				Actor.ActionMotion.DidDone -= ActionMotion_DidDone;
			}
			MotionState = ActionMotionStates.NONE;
			TimingEventCount = 0;
			IsInitialized = false;
		}

		/// <summary>
		/// Returns false when no action may start now. An action still in its ENDMOTION is stopped
		/// first, so combos chain without going back to IDLE.
		/// </summary>
		public virtual bool Execute(IMotionActionRunner runner) {
			if (!EnableExecuteAction) {
				return false;
			}

			if (RunningAction != null) {
				StopRunningAction(false);
			}

			RunningAction = runner;
			TimingEventCount = 0;
			// The new motion reports its own states; until then no second action may cut in.
			MotionState = ActionMotionStates.NONE;
			runner.OnExecute();
			State.Value = States.RUNNING;

			runningMotion = runner.MotionAsset;
			Actor.ActionMotion.Play(runningMotion, 1f, false);
			return true;
		}

		public virtual void Stop() {
			if (RunningAction == null) {
				return;
			}

			// On teardown the actor's motion may already be gone.
			Actor.ActionMotion?.Stop();
			StopRunningAction(false);
			State.Value = States.IDLE;
		}

		/// <summary>
		/// Breaks off the running action and keeps new ones from starting for hold_time actor
		/// seconds.
		/// </summary>
		public void Interrupt(float hold_time) {
			Stop();
			holdEndTime = Mathf.Max(holdEndTime, Actor.ActorTime + hold_time);
		}

		private void StopRunningAction(bool motion_finished) {
			var runner = RunningAction;
			RunningAction = null;
			runningMotion = null;
			runner.OnStopExecution(motion_finished);
		}

		private void ActionMotion_DidDone(PlayableAsset asset) {
			// Motions played outside an action (guard, ready) end nothing here.
			if (RunningAction == null || asset != runningMotion) {
				return;
			}

			StopRunningAction(true);
			State.Value = States.IDLE;
		}

		/// <summary>
		/// Called by the actor's ActionMotion for each timing event of the playing motion. HIT
		/// events reach the runner as hits, every other type as a generic event.
		/// </summary>
		public void Handle_TimingEventTriggered(TimingEventData.Info info, MotionVar vars) {
			if (RunningAction == null) {
				return;
			}

			++TimingEventCount;
			if (info.type == TimingTypes.HIT) {
				RunningAction.Handle_TimingHitEventTriggered(info, vars);
			} else {
				RunningAction.Handle_TimingGenericEventTriggered(info, vars);
			}
		}

		void Update() {
			if (IsInitialized && RunningAction != null) {
				DoActionRunUpdate();
			}
		}

		protected virtual void DoActionRunUpdate() {
			RunningAction.ExecutionUpdateTime(Actor.ActorDeltaTime);
		}

		protected virtual void Handle_ControllerStateChanged(
			MotionActionController sender,
			MotionActionController.States oldvalue,
			MotionActionController.States newvalue) {
			switch (newvalue) {
				case States.RUNNING:
					Actor.ActionMotion.OnMotionActionStart();
					break;
				case States.IDLE:
					Actor.ActionMotion?.OnMotionActionFinished();
					break;
			}
		}

		public virtual void Handle_MotionStateChanged(
			MotionAnimatorHelper sender,
			ActionMotionStates oldvalue,
			ActionMotionStates newvalue) {
			MotionState = newvalue;
			RunningAction?.Handle_MotionStateChanged(oldvalue, newvalue);
		}
	}
}
