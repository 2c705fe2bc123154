/*
 * Runs a weapon's combo attacks. Setup stores the arts model, and Init loads the combo FSM, maps
 * the four (combo type, input length) entry points to named states, builds a motion model for each
 * FSM state that has a motion, preloads their playable assets and spawns the animator helper
 * prefab. TryExecuteArtsCombo picks the next state from evasion, charge, FSM transitions or a
 * fresh combo start. InternalRunCombo then pays stamina, enters that FSM state and starts a cached
 * runner of the model's runner type. CurrentCombo and lastComboEndTimestamp carry the chain
 * between inputs, and going idle clears them. Clear releases the runners, assets, helper and
 * stamina-regen token.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using NodeCanvas.StateMachines;
using NodeCanvas.Framework;
using System;

namespace Evnonex {
	public class WeaponArtsController : MotionActionController {
		/// <summary>
		/// This token is claimed on the stamina's regen flag in Init. Init and Clear each release
		/// any previous token first.
		/// </summary>
		private CoBool.Token enableStaminaRegen;

		#region FSM_KEYS

		internal enum ComboTypes {
			NORMAL,
			EVASION,
		}

		/// <summary>
		/// Serves as the key for fsmStateMap, and two keys are equal when both fields match.
		/// </summary>
		internal struct StateKey : IEquatable<StateKey> {
			public readonly ComboTypes type;
			public readonly ComboInputTypes input;
			public StateKey(ComboTypes type, ComboInputTypes input) {
				this.type = type;
				this.input = input;
			}

			public bool Equals(StateKey other) {
				return type == other.type && input == other.input;
			}

			public override bool Equals(object obj) {
				if (ReferenceEquals(null, obj)) {
					return false;
				}

				return obj is StateKey && Equals((StateKey)obj);
			}

			/// <summary>
			/// Both fields are summed with one multiplier, so keys whose two values swap collide.
			/// For example, (EVASION, input 0) and (NORMAL, input 1) both give 17 + 31 = 48, and
			/// Equals still tells them apart.
			/// </summary>
			public override int GetHashCode() {
				return 17
					+ 31 * (int)type
					+ 31 * (int)input;
			}
		}

		/// <summary>
		/// Holds the entry states for starting a combo, filled by BuildFsmStateMap.
		/// </summary>
		private readonly Dictionary<StateKey, WeaponComboState> fsmStateMap = new Dictionary<StateKey, WeaponComboState>();

		public const string kCSTATE_NAME_NORMAL = "normal";
		public const string kCSTATE_NAME_NORMAL_STRONG = "normal-s";
		public const string kCSTATE_NAME_EVASION = "evs";
		public const string kCSTATE_NAME_EVASION_STRONG = "evs-s";

    /// <summary>
    /// This state is added to the FSM as a new node on each build and is run for CHARGE input.
    /// </summary>
    private WeaponComboState chargeState;
    #endregion

    #region WEAPON_MOTIONS

    public const string kGUARD_TIMELINE_NAME = "guard";
    public const string kREADY_TIMELINE_NAME = "ready";

    private PlayableAsset guardMotion;
    private PlayableAsset readyMotion;
    /// <summary>
    /// Holds the preloaded assets, one for each distinct motion model collected in
    /// BuildWeaponMotions.
    /// </summary>
    private List<PlayableAsset> loadedMotionAssets;

    /// <summary>
    /// Maps an FSM state name to its motion model, and ManualRunArts looks states up here.
    /// </summary>
    private Dictionary<string, WeaponMotionModel> motionMap;

    #endregion

    public WeaponActor WActor { get; protected set; }
		public WeaponArtsModel Model { get; protected set; }

		#region COMPONENTS
		private WeaponArtsAnimatorHelper ArtsAniHelper { get; set; }

		public FSMOwner FsmOwner { get { return WActor.FsmOwner; } }
		public ArtsWeaponView WeaponView { get { return WActor.WeaponView; } }
		public WeaponLiveModel WeaponLiveModel { get { return WActor.WeaponLiveModel; } }
		#endregion

		protected override void Awake() {
			base.Awake();

			// Actor comes from the base Awake. For a non-weapon actor the cast leaves WActor null,
			// which turns Init into a no-op.
			WActor = Actor as WeaponActor;
		}

		/// <summary>
		/// The runners are closed first, then the helper is released and the token dropped. The
		/// base Clear runs last.
		/// </summary>
		public override void Clear() {
			ClearRunnerCaches();
			ClearMotionAssets();

			ArtsAniHelper?.ReleaseOrDestroy();
			ArtsAniHelper = null;

			enableStaminaRegen?.Release();
			enableStaminaRegen = null;

			base.Clear();
		}

		/// <summary>
		/// Init depends on Model, so Model is assigned before the call.
		/// </summary>
		public void Setup(WeaponArtsModel model) {
			Model = model;
			Init();
		}

		public override void Init() {
			if (IsInitialized) {
				return;
			}

			// Init returns quietly until both WActor and Model exist, so calling it before Setup
			// does nothing.
			if (WActor == null || Model == null) {
				return;
			}

			// The FSM is built before the motions, because BuildWeaponMotions walks the FSM's
			// nodes.
			BuildFsmStateMap();
			BuildWeaponMotions();

			if (ArtsAniHelper != null) {
				Destroy(ArtsAniHelper);
			}

			// The helper prefab is instanced under the actor's transform and then bound to the
			// actor.
			ArtsAniHelper = CacheManagerExtension.NewResourceGameObjectAsset<WeaponArtsAnimatorHelper>("Unit/WP+ARTS", WActor.transform);
			ArtsAniHelper.Init(WActor);

			enableStaminaRegen?.Release();
			enableStaminaRegen = WActor.Stamina.enableRegen.ClaimToken(true);

			base.Init();

			// Removing the handler before adding it keeps it subscribed only once when Init runs
			// again after Clear.
			Actor.ActionMotion.DidDone -= Motion_DidDone;
			Actor.ActionMotion.DidDone += Motion_DidDone;
		}

		protected override void Handle_ControllerStateChanged(
		    MotionActionController sender,
		    MotionActionController.States oldvalue,
		    MotionActionController.States newvalue) {
			// State changes that arrive before initialization are ignored, the base handler
			// included.
			if (!IsInitialized) {
				return;
			}

			base.Handle_ControllerStateChanged(sender, oldvalue, newvalue);

			switch (newvalue) {
				// Going idle ends the combo chain and stamps its end time for the short chaining
				// window. It also re-enables regen and drops any look override.
				case States.IDLE:
					ClearCombo();
					if (enableStaminaRegen != null) enableStaminaRegen.Value = true;
					WActor.StopLookOverride();
					break;
				case States.RUNNING:
					break;
			}
		}

		public override void Handle_MotionStateChanged(
			MotionAnimatorHelper sender,
			ActionMotionStates oldvalue,
			ActionMotionStates newvalue) {
			base.Handle_MotionStateChanged(sender, oldvalue, newvalue);
			switch(newvalue) {
				case ActionMotionStates.NONE:
					break;
				case ActionMotionStates.READY:
					break;
				// The action and end-motion phases are forwarded to the actor's arts hooks.
				case ActionMotionStates.ACTION:
					WActor.OnArtsActionState();
					break;
        case ActionMotionStates.ENDMOTION:
          WActor.OnArtsEndMotionState();
          break;
			}
		}

		private void Motion_DidDone(PlayableAsset asset) {
		}

		private void BuildFsmStateMap() {
      AssetPath path;
      // A live model that implements IWeaponFsmOverrider supplies its own FSM path. Otherwise, the
      // weapon's combo path is used.
      var overrider = WActor.LiveModel as IWeaponFsmOverrider;
      if (overrider != null)
      {
        path = overrider.GetWeaponFsmOveridePath();
      }
      else
      {
        path = WeaponLiveModel.GetComboPath();
      }

      // The loaded FSM replaces the owner's behaviour, so the state names below are resolved in
      // it.
      var fsm = path.LoadAssetNow<FSM>();
      FsmOwner.SwitchBehaviour(fsm);

      fsmStateMap.Clear();
      StateKey key = new StateKey(ComboTypes.NORMAL, ComboInputTypes.SHORT);
      WeaponComboState value = FsmOwner.behaviour.GetStateWithName(kCSTATE_NAME_NORMAL) as WeaponComboState;
      fsmStateMap[key] = value;

      key = new StateKey(ComboTypes.EVASION, ComboInputTypes.SHORT);
      value = FsmOwner.behaviour.GetStateWithName(kCSTATE_NAME_EVASION) as WeaponComboState;
      fsmStateMap[key] = value;

      // A LONG entry falls back to the SHORT state when the strong state is absent. For example,
      // an FSM without normal-s maps (NORMAL, LONG) to normal.
      key = new StateKey(ComboTypes.NORMAL, ComboInputTypes.LONG);
      value = FsmOwner.behaviour.GetStateWithName(kCSTATE_NAME_NORMAL_STRONG) as WeaponComboState
        ?? FsmOwner.behaviour.GetStateWithName(kCSTATE_NAME_NORMAL) as WeaponComboState;
      fsmStateMap[key] = value;

      key = new StateKey(ComboTypes.EVASION, ComboInputTypes.LONG);
      value = FsmOwner.behaviour.GetStateWithName(kCSTATE_NAME_EVASION_STRONG) as WeaponComboState
        ?? FsmOwner.behaviour.GetStateWithName(kCSTATE_NAME_EVASION) as WeaponComboState;
      fsmStateMap[key] = value;

      chargeState = this.FsmOwner.behaviour.AddNode<WeaponComboState>();
      chargeState.isChargeState = true;
    }

    private void BuildWeaponMotions() {
      // The guard and ready timelines are found by name in the same bundle as the animator
      // controller.
      var aniControllerPath = WeaponLiveModel.Arts.pathAniController;

      guardMotion = aniControllerPath.MakeSameBundlePath(kGUARD_TIMELINE_NAME).LoadAssetNow<PlayableAsset>();
      readyMotion = aniControllerPath.MakeSameBundlePath(kREADY_TIMELINE_NAME).LoadAssetNow<PlayableAsset>();

      // Collect motion model.
      motionMap = new Dictionary<string, WeaponMotionModel>(StringComparer.Ordinal);

      // Models are collected in a set, so the asset loading at the end runs once for each distinct
      // model rather than once for each state.
      var models = new HashSet<WeaponMotionModel>();
      var all_nodes = FsmOwner.behaviour.allNodes;
      for (int i = 0; i < all_nodes.Count; ++i) {
        WeaponComboState fsm_state = all_nodes[i] as WeaponComboState;
        // Nodes that are not a WeaponComboState, or that have no motion name, are skipped.
        if (fsm_state?.motionName == null) {
          continue;
        }

        fsm_state.CacheNameHash();

        // A lookup failure logs the object, the weapon type and the motion name, then rethrows,
        // which aborts Init. motionMap.Add also throws when two states share a name.
        try {
          WeaponMotionModel model = WeaponLiveModel.GetMotionModel(fsm_state);
          models.Add(model);
          motionMap.Add(fsm_state.name, model);
        } catch(Exception) {
          KyExtension.DError(string.Format("[ERROR] {0}, {1} state.motion:{2}", gameObject.name, Model.weaponType.ToString(), fsm_state.motionName));
          throw;
        }
      }

      loadedMotionAssets = new List<PlayableAsset>(models.Count);
      foreach (var model in models) {
        loadedMotionAssets.Add(model.pathMotionAsset.LoadAssetNow<PlayableAsset>());
      }
    }

    /// <summary>
    /// Only the references are dropped here.
    /// </summary>
    private void ClearMotionAssets() {
      guardMotion = null;
      readyMotion = null;
      loadedMotionAssets = null;
      motionMap = null;
    }

    public override bool Execute(IMotionActionRunner runner) {
			if (!base.Execute(runner)) {
				return false;
			}

			return true;
		}

		public override void Stop() {
			base.Stop();
		}

		#region COMBO
		public WeaponMotionRunner ArtsRunner { get { return RunningAction as WeaponMotionRunner; } }

		public WeaponComboState CurrentCombo { get; protected set; }
		public InputInfo ExecuteContext { get; protected set; }

		/// <summary>
		/// Evasion takes priority over charge, and charge over a normal chain. allow_begin lets a
		/// failed chain start fresh from the NORMAL entry for this input type. The method returns
		/// false when actions are disabled or no state applies.
		/// </summary>
		public bool TryExecuteArtsCombo(InputInfo context, bool allow_begin) {
			if (!EnableExecuteAction) {
				return false;
			}

			// The context is stored before branching, because the evasion lookup and the runner
			// input both read ExecuteContext.
			ExecuteContext = context;

			if (context.evasion) {
				return ExecuteEvasionArts();
			}

			if (context.type == ComboInputTypes.CHARGE)
			{
				// Execute charge animation.
				return InternalRunCombo(this.chargeState, pay_cost: true);
			}

			WeaponComboState nextState = GetNextComboState();

			if (nextState == null) {
				// For example, SHORT input with no available transition and allow_begin set starts
				// at the normal state.
				if (allow_begin) {
					StateKey key = new StateKey(ComboTypes.NORMAL, ExecuteContext.type);
					if (!fsmStateMap.TryGetValue(key, out nextState)) {
						return false;
					}
				}
				else {
					return false;
				}
			}

			return InternalRunCombo(nextState, pay_cost: true);
		}

		private WeaponComboState GetNextComboState() {
			KyExtension.DLog(string.Format("[GetNextCombo] input:{0} cur:{1} lastEndTime:{2}, curTime:{3}",
				ExecuteContext.type, CurrentCombo, lastComboEndTimestamp, Time.time));

			WeaponComboState nextState = null;
			if (CurrentCombo != null) {
				nextState = GetNextComboFsmState();
			}

			// Transitions are also checked when the last combo ended no more than 0.3 seconds ago;
			// this check runs only when the CurrentCombo check found no next state.
			const float ComboResetTime = 0.3f;
			// For example, with the last combo ended at 10.0 s, input at 10.25 s still tries the
			// transitions, but input at 10.35 s returns null.
			if (nextState == null && (Time.time - lastComboEndTimestamp) <= ComboResetTime)
			{
				nextState = GetNextComboFsmState();
			}

			KyExtension.DLog("\tNextState:" + nextState);

			return nextState;
		}

		private WeaponComboState GetNextComboFsmState() {
			// The current state is read again after CheckTransitions returns true. The cast yields
			// null when that state is not a WeaponComboState.
			if (FsmOwner.GetCurrentState(true).CheckTransitions()) {
				return FsmOwner.GetCurrentState(true) as WeaponComboState;
			}

			return null;
		}

		/// <summary> 
		/// Force state switching.
		/// </summary>
		private bool InternalRunCombo(WeaponComboState state, bool pay_cost, WeaponMotionModel model = null) {
			// When no model is passed, the state's own model is used.
			if (model == null) {
				model = WeaponLiveModel.GetMotionModel(state);
			}

      var context = ExecuteContext;

      // Pay cost.
      if (!pay_cost) {
				context.enoughStamina = true;
			} else {
				// A failed payment does not stop the run. It is recorded as enoughStamina false in
				// the context that the runner receives.
				context.enoughStamina = WActor.Stamina.TryPayCost(model.staminaCost);
			}

			ExecuteContext = context;

			// Update FSM state to next.
			FsmOwner.behaviour.EnterState(state);

			// The FSM is forced into the state before the motion starts, and CurrentCombo is set
			// only afterwards.
			InternalRunArtsMotion(model);
			CurrentCombo = state;

			return true;
		}

		private void InternalRunArtsMotion(WeaponMotionModel motion_model) {
			// When a target exists, the look snaps toward the nearest one first. Any failure there
			// is swallowed, so the motion still runs.
			WActor.OnArtsWillBegin();

			Vector2 lookDir;
			if (WActor.TargetSensor.HasTarget) {
				try {
					HpUnitTargetInfo targetTile = WActor.TargetSensor.GetNearest(WActor.WorldPosition2D);
					Vector2 targetDir = (targetTile.unit.WorldPosition2D - WActor.WorldPosition2D);
					lookDir = targetDir.normalized;

					// The turn is allowed to reach 180 degrees, so the look can face the target in
					// one step.
					WActor.Look(WActor.LookDirection.RotateToward(lookDir, (Degree)180.0f), true);
				} catch (Exception) { }
			}

			// One runner is kept for each runner class and re-initialized for every motion.
			WeaponMotionRunner runner = GetOrCreate(motion_model);
			runner.Init(WActor, motion_model);
			runner.SetInput(ExecuteContext);

			Execute(runner);
		}

		public void ClearCombo() {
			CurrentCombo = null;
			// This stamps the end time that the 0.3-second chaining window is measured from.
			lastComboEndTimestamp = Time.time;
		}

		/// <summary>
		/// Runs a motion by FSM state name outside the combo chain, and it does not enter the FSM
		/// state. Unlike InternalRunCombo, it fails when stamina is short and pay_cost is set.
		/// </summary>
		public bool ManualRunArts(bool pay_cost, string state_name) {
		  WeaponMotionModel motion_model;
		  if (!motionMap.TryGetValue(state_name, out motion_model)) {
		    return false;
		  }

		  if (pay_cost && !WActor.Stamina.TryPayCost(motion_model.staminaCost)) {
				return false;
			}

			ClearCombo();
			ExecuteContext = new InputInfo { type = ComboInputTypes.SHORT, chargeLevel = 0 };

			InternalRunArtsMotion(motion_model);
			return true;
		}

		#endregion

		#region CONTROLLER_EVENT

    private readonly Dictionary<System.Type, WeaponMotionRunner> runnerCacheMap = new Dictionary<System.Type, WeaponMotionRunner>(4);
    private float lastComboEndTimestamp;

    /// <summary>
    /// Models that share a runner class share one runner instance.
    /// </summary>
    private WeaponMotionRunner GetOrCreate(WeaponMotionModel model) {
			WeaponMotionRunner result;
			var classType = model.runner.classType.ClassType;

			if (!runnerCacheMap.TryGetValue(classType, out result)) {
				result = model.runner.New();
				runnerCacheMap[classType] = result;
			}

			return result;
		}

		private void ClearRunnerCaches() {
			// The cached runners are closed before the map is emptied.
			runnerCacheMap.CloseItems();
			runnerCacheMap.Clear();
		}

		private bool ExecuteEvasionArts() {
			// CHARGE input maps to the LONG evasion entry. For example, CHARGE with evasion uses
			// evs-s, or evs when evs-s is absent.
			var key = new StateKey(ComboTypes.EVASION, ExecuteContext.type == ComboInputTypes.CHARGE
				? ComboInputTypes.LONG
				: ExecuteContext.type);

			if (!fsmStateMap.TryGetValue(key, out WeaponComboState state)) {
				return false;
			}

			bool result = InternalRunCombo(state, pay_cost: true);
			if (result) {
				// After a successful evasion, the current look direction is held for 0.3 seconds.
				WActor.LookOverride(WActor.LookDirection, 0.3f);
			}

			return result;
		}

		#endregion

		protected override void DoActionRunUpdate() {
			base.DoActionRunUpdate();
		}

		public void PlayGuardMotion() {
			// Guard and idle both stop the runner and end the combo chain.
			Stop();
			ClearCombo();
			Actor.ActionMotion.Play(guardMotion, 1.0f, false);
		}

		public void PlayReadyMotion() {
			// Unlike guard and idle, ready keeps CurrentCombo, so the FSM transitions are still
			// tried on the next input.
			Stop();
			Actor.ActionMotion.Play(readyMotion, 1.0f, true);
		}

		public void PlayIdleMotion() {
			Stop();
			ClearCombo();
			Actor.ActionMotion.Stop();
		}

    public void HandleChargingBegan()
    {
    }
    
    public void HandleChargingEnded()
    {
    }
  }
}
