/*
 * Turns Rewired controller input and on-screen touch fingers into a per-frame InputContext, and
 * then into combo inputs (SHORT, LONG, CHARGE) for the weapon arts controller. UpdateTime drives
 * each frame. UpdateInput rebuilds the context and fires the click, press, dodge and weapon-switch
 * handlers. Charging and aiming update only while no arts are running, the touch indicator
 * advances CurrentActionInput, and the buffered input is then dispatched. Touch manager events
 * reach the same Internal_ handlers as gamepad buttons. Init must run before UpdateTime, because
 * it caches the actor, arts controller and touch manager that later calls use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Evnonex.AiHero;
using Rewired;

using UnityEngine.UI;

namespace Evnonex {

// NOTE _class PlayerHeroInputController - PlayerHeroAi에 종속적인 참조가 많음.
public class PlayerHeroInputController : IClosable {
  public enum ArtsInputTypes {
    NONE, SHORT, LONG, CHARGE
  }
  private PlayerHeroAi ai;
  private WeaponActor actor;
  private WeaponArtsController artsController;
  /// <summary>
  /// Rewired player 0, queried every frame in UpdateInput for button edges, press times and axes.
  /// </summary>
  private Player wirePlayer;
  /// <summary>
  /// Snapshot of this frame's input, refilled by UpdateInput after Reset. The derived properties
  /// split each axis into direction and strength: moveAxis (0.6, 0.8) gives MovePower 1 and
  /// MoveDirection (0.6, 0.8).
  /// </summary>
  public class InputContext {
    // motion
    public bool isActionPressed;
    public bool isActionLongPressed;
    public Vector2 moveAxis;
    public Vector2 aimAxis;
    public float actionElapsed;
    public float moveAxisElapsed;
    public float aimAxisElapsed;
    public bool isFingerInput;
    public bool isTwoFinger;

    /// <summary>
    /// Reset leaves this flag as it is, so it carries across frames. Any aim input or any finger
    /// lifting clears it. While it is set, CheckAndUpdateCharging aims opposite the move input.
    /// </summary>
    public bool isHoldAimMode;

    public bool HasMoveInput { get { return moveAxis != Vector2.zero; } }
    public bool HasAimInput { get { return aimAxis != Vector2.zero; } }
    public Vector2 MoveDirection { get { return moveAxis.normalized; } }
    public float MovePower { get { return moveAxis.magnitude; } }
    public Vector2 AimDirection { get { return aimAxis.normalized; } }
    public float AimPower { get { return aimAxis.magnitude; } }

    /// <summary>
    /// Clears the per-frame fields before UpdateInput refills them; isHoldAimMode is not touched.
    /// </summary>
    public void Reset() {
      isFingerInput = false;
      isActionPressed = isActionLongPressed = false;
      moveAxis = aimAxis = Vector2.zero;
      actionElapsed = moveAxisElapsed = aimAxisElapsed = 0f;
      isTwoFinger = false;
    }
  }

  public readonly InputContext inputContext = new InputContext();
  /// <summary>
  /// Pending combo inputs. TryDispatchInput executes only the last node and then empties the whole
  /// list, and a flick also empties it before evading.
  /// </summary>
  private LinkedList<InputInfo> inputBuffer = new LinkedList<InputInfo>();
  
  /// <summary>
  /// Action ids passed to the Rewired player's button and axis queries in UpdateInput.
  /// </summary>
  public const int kMOVE_HORIZONTAL = 0;
  public const int kMOVE_VERTICAL = 1;
  public const int kACTION = 2;
  public const int kDODGE = 4;
  public const int kAIM_HORIZONTAL = 5;
  public const int kAIM_VERTICAL = 6;
  public const int kPREV_WEAPON = 7;
  public const int kNEXT_WEAPON = 8;

  private ActionTouchManager cachedTouchManager;
  
  /// <summary>
  /// Builds the combo-input state machine, starting at NONE with its change callback, and binds
  /// Rewired player 0. Touch listening and the arts controller hookup wait for Init.
  /// </summary>
  public PlayerHeroInputController(PlayerHeroAi ai) {
    KyExtension.DWarning("PlayerHeroInputController.ctor");
    this.ai = ai;
    this.pathFxCharge = new AssetPath("@Fx/charge+fx");
    this.CurrentActionInput = new BasicFSM<PlayerHeroInputController, ComboInputTypes>(this, ComboInputTypes.NONE);
    this.CurrentActionInput.SetOnChanged(Handle_CurrentActionInputChanged);
    this.wirePlayer = ReInput.players.GetPlayer(0);
  }
  /// <summary>
  /// Clear runs first so the touch handlers are detached while cachedTouchManager is still set;
  /// only then are the asset path and state machine released.
  /// </summary>
  public void Close() {
    this.Clear();
    this.ai = null;

    if(pathFxCharge != null)
      pathFxCharge.Close();
    this.pathFxCharge = null;
    if(CurrentActionInput != null)
      CurrentActionInput.Close();
    this.CurrentActionInput = null;
    this.wirePlayer = null;
  }
  /// <summary>
  /// StopListenInput must run before cachedTouchManager is nulled, because it detaches the handlers
  /// through that field. The calls also end any charge and its effect and cancel an indicator
  /// flash.
  /// </summary>
  public void Clear() {
    DidDispatchInput = null;
    
    CurrentActionInput.Clear();
    handleActionPressIndicatorFlashing.Invalidate();

    this.ClearInputBuffer();
    this.CloseCharging();
    this.StopListenInput();
    this.cachedTouchManager = null;
  }

  /// <summary>
  /// Binds to the hero's current weapon actor and its arts controller, starts listening to touches,
  /// and resets the combo state and indicator bar to NONE and empty.
  /// </summary>
  public void Init() {
    this.actor = ai.WeaponActor;
    this.artsController = actor.ArtsController;
    
    // Removing before adding keeps a repeated Init from subscribing the state handler twice.
    this.artsController.State.Changed -= this.ActionController_StateChanged;
    this.artsController.State.Changed += this.ActionController_StateChanged;

    // Must be set before StartListenInput, which subscribes through this field.
    cachedTouchManager = BattleStage.Shared.TouchManager;

    StartListenInput();
    this.CurrentActionInput.Init();
    this.CurrentActionInput.Value = ComboInputTypes.NONE;
    this.ActionTouchIndicatorValue = 0;
    SetActionTouchIndicatorColor(ComboInputTypes.NONE);
  }

  public bool IsActive { get; protected set; }

  /// <summary>
  /// Unsubscribes first, so calling it twice does not attach every handler twice.
  /// </summary>
  private void StartListenInput() {
    this.StopListenInput();

    var touchManager = cachedTouchManager;
    touchManager.DidPadFlick += this.TouchManager_DidPadFlick;
    touchManager.DidInputReset += this.TouchManager_DidInputReset;
    touchManager.DidFingerBegin += this.TouchManager_DidFingerBegin;
    touchManager.DidFingerMove += this.TouchManager_DidFingerMove;
    touchManager.DidFingerEnd += this.TouchManager_DidFingerEnd;
    touchManager.DidFingerUpdate += this.TouchManager_DidFingerUpdate;
    touchManager.DidLongtouchBegin += this.TouchManager_DidLongtouchBegin;
    touchManager.DidLongtouchUpdate += this.TouchManager_DidLongtouchUpdate;
    touchManager.DidLongtouchEnd += this.TouchManager_DidLongtouchEnd;
    touchManager.DidLongtouchFlick += this.TouchManagerDidLongtouchFlick;
    touchManager.DidLongtouchTap += this.TouchManagerDidLongtouchTap;
    touchManager.DidFlick += this.TouchManagerDidFlick;
    touchManager.DidTap += this.TouchManager_DidTap;

    this.IsActive = true;
  }
  /// <summary>
  /// With no cached manager there is nothing to detach, but IsActive still drops to false, so
  /// UpdateInput stops reading input.
  /// </summary>
  private void StopListenInput() {
    var touchManager = cachedTouchManager;
    if (touchManager == null) {
      this.IsActive = false;
      return;
    }
    touchManager.DidPadFlick -= this.TouchManager_DidPadFlick;
    touchManager.DidInputReset -= this.TouchManager_DidInputReset;
    touchManager.DidFingerBegin -= this.TouchManager_DidFingerBegin;
    touchManager.DidFingerMove -= this.TouchManager_DidFingerMove;
    touchManager.DidFingerEnd -= this.TouchManager_DidFingerEnd;
    touchManager.DidFingerUpdate -= this.TouchManager_DidFingerUpdate;
    touchManager.DidLongtouchBegin -= this.TouchManager_DidLongtouchBegin;
    touchManager.DidLongtouchUpdate -= this.TouchManager_DidLongtouchUpdate;
    touchManager.DidLongtouchEnd -= this.TouchManager_DidLongtouchEnd;
    touchManager.DidLongtouchFlick -= this.TouchManagerDidLongtouchFlick;
    touchManager.DidLongtouchTap -= this.TouchManagerDidLongtouchTap;
    touchManager.DidFlick -= this.TouchManagerDidFlick;
    touchManager.DidTap -= this.TouchManager_DidTap;

    this.IsActive = false;
  }

  /// <summary>
  /// When the arts controller returns to IDLE, any charge still held is ended, which clears its
  /// level and effect.
  /// </summary>
  void ActionController_StateChanged(MotionActionController sender, MotionActionController.States oldvalue, MotionActionController.States newvalue)
  {
    switch(newvalue) {
    case MotionActionController.States.IDLE:
      CloseCharging();
      break;
    case MotionActionController.States.RUNNING:
      break;
    }
  }
  
  /// <summary>
  /// Input is read first so every later step sees this frame's context. If buffered input was
  /// consumed this frame, the charging outline is skipped.
  /// </summary>
  public void UpdateTime(float delta) {
    UpdateInput();

    if(!artsController.IsRunning) {
      CheckAndUpdateCharging();
    }

    UpdateTimeActionTouchIndicator();
    
    if (TryDispatchInput()) {
      return;
    }
    
    if (IsCharging) {
      actor.View.ShowOutline(GameSettings.Shared.actorColors.artsChargingOutline, 0.3f);
    }
  }

  /// <summary>
  /// Controller values are read first, then touch fingers override them, and last the button edges
  /// fire click, press, dodge and weapon-switch handlers.
  /// </summary>
  private void UpdateInput() {
    inputContext.Reset();

    if (!IsActive) {
      return;
    }

    // A press counts when Rewired reports either a short or a long press; the elapsed values below
    // come from Rewired's press and axis-active timers.
    inputContext.isActionPressed = wirePlayer.GetButtonShortPress(kACTION) || wirePlayer.GetButtonLongPress(kACTION);
    inputContext.isActionLongPressed = wirePlayer.GetButtonLongPress(kACTION);
    inputContext.moveAxis.x = wirePlayer.GetAxis(kMOVE_HORIZONTAL);
    inputContext.moveAxis.y = wirePlayer.GetAxis(kMOVE_VERTICAL);
    inputContext.aimAxis.x = wirePlayer.GetAxis(kAIM_HORIZONTAL);
    inputContext.aimAxis.y = wirePlayer.GetAxis(kAIM_VERTICAL);
    // Non-zero move and aim together on a controller are treated as two-finger input.
    if (inputContext.moveAxis.IsApproximatelyEqual(Vector2.zero) == false &&
        inputContext.aimAxis.IsApproximatelyEqual(Vector2.zero) == false) {
      inputContext.isTwoFinger = true;
    }
    inputContext.actionElapsed = wirePlayer.GetButtonTimePressed(kACTION);
    // Move time is the longer of the two axes' active times, so a diagonal counts from whichever
    // axis started first.
    inputContext.moveAxisElapsed = Mathf.Max(wirePlayer.GetAxisTimeActive(kMOVE_HORIZONTAL)
                                          , wirePlayer.GetAxisTimeActive(kMOVE_VERTICAL));
    inputContext.aimAxisElapsed = Mathf.Max(wirePlayer.GetAxisTimeActive(kAIM_HORIZONTAL)
                                         , wirePlayer.GetAxisTimeActive(kAIM_VERTICAL));
    if (inputContext.HasAimInput) {
      inputContext.isHoldAimMode = false;
    }

    // The first finger is the move pad and the second the aim pad; they differ only when two
    // touches are tracked.
    var firstTC = cachedTouchManager.FirstFinger;
    var secondTC = cachedTouchManager.SecondFinger;
    bool isTwoFinger = firstTC != secondTC;
    inputContext.isTwoFinger |= isTwoFinger;

    // A dragging first finger sets the move axis, and in LONG state the drag still counts as
    // holding action. An idle pad means the finger is held still, which is read as an action press
    // with zero movement.
    if (firstTC.HasFinger) {
      inputContext.isFingerInput = true;
      if (firstTC.Pad.HasInput) {
        inputContext.moveAxis = firstTC.Pad.InputDirection * firstTC.Pad.InputValue;
        inputContext.moveAxisElapsed = firstTC.Pad.State.Elapsed;
        if (CurrentActionInput.Value == ComboInputTypes.LONG) {
          inputContext.isActionPressed = true;
          inputContext.isActionLongPressed = firstTC.isLongtouch;
        }
      }
      if (firstTC.Pad.IsIdle) {
        inputContext.isActionPressed = true;
        inputContext.isActionLongPressed = firstTC.isLongtouch;
        inputContext.moveAxis = Vector2.zero;
        inputContext.moveAxisElapsed = 0f;
      }
    }

    // A second finger drives aim the same way, and its idle pad zeroes aim.
    if (isTwoFinger) {
      if (secondTC.Pad.HasInput) {
        inputContext.aimAxis = secondTC.Pad.InputDirection * secondTC.Pad.InputValue;
        inputContext.aimAxisElapsed = secondTC.Pad.State.Elapsed;
      }
      if (secondTC.Pad.IsIdle) {
        inputContext.aimAxis = Vector2.zero;
        inputContext.aimAxisElapsed = 0f;
      }
    }

    // Action time comes from the second finger when one exists, because it is the action finger
    // then, matching ActionTouchContext.
    if (firstTC.HasFinger || secondTC.HasFinger) {
      if (inputContext.isActionPressed) {
        // set to active finger time.
        if (secondTC.HasFinger) {
          inputContext.actionElapsed = secondTC.finger.touchElapsedSec;
        }
        else {
          inputContext.actionElapsed = firstTC.finger.touchElapsedSec;
        }
      }
    }

    // A long release takes priority over a short one; both end in Internal_ActionClick.
    if (wirePlayer.GetButtonLongPressUp(kACTION)) {
      this.Internal_ActionLongClick();
    }
    else if (wirePlayer.GetButtonShortPressUp(kACTION)) {
      this.Internal_ActionClick();
    }

    // Button edges mirror touch begin and end: press starts SHORT, and release turns a held charge
    // into input.
    if (wirePlayer.GetButtonDown(kACTION)) {
      inputContext.isActionPressed = true;
      this.Internal_ActionDidDown();
    }
    if (wirePlayer.GetButtonUp(kACTION)) {
      inputContext.isActionPressed = false;
      this.Internal_ActionDidUp();
    }

    // Dodge fires on release, toward the current move direction or, with no move input, toward
    // where the actor faces.
    if (wirePlayer.GetButtonUp(kDODGE)) {
      Vector2 dodgeDir;
      if (inputContext.HasMoveInput) {
        dodgeDir = inputContext.MoveDirection;
      }
      else {
        dodgeDir = actor.LookDirection;
      }
      this.Internal_HandleFlick(dodgeDir);
    }

    if (wirePlayer.GetButtonUp(kPREV_WEAPON)) {
      ai.SetActiveWeapon(ai.LiveModel.currentWeaponIndex - 1);
    }
    if (wirePlayer.GetButtonUp(kNEXT_WEAPON)) {
      ai.SetActiveWeapon(ai.LiveModel.currentWeaponIndex + 1);
    }
  }

  /// <summary>
  /// The move finger is always the first one. The action finger is the second when more than one
  /// touch exists, otherwise the first, so a single finger serves both roles.
  /// </summary>
  ActionTouchContext MoveTouchContext { get { return cachedTouchManager.FirstFinger; } }
  ActionTouchContext ActionTouchContext { get { return cachedTouchManager.CountTouch > 1 ? cachedTouchManager.SecondFinger : cachedTouchManager.FirstFinger; } }

  void TouchManager_DidPadFlick(ActionTouchContext tc) {
    if(MoveTouchContext == tc) {
      float dot = VectorExtension.Dot(tc.Pad.InputDirection, actor.WeaponView.Direction);
      if(dot >= 0.3f) {
      }
    }
  }

  /// <summary>
  /// Only the finger acting as the action finger starts an action touch.
  /// </summary>
  void TouchManager_DidFingerBegin(ActionTouchContext tc) {
    if (ActionTouchContext == tc) {
      Internal_ActionDidDown();
    }
  }

  /// <summary>
  /// Shared by the touch and Rewired paths: restarts the combo state at SHORT with an empty
  /// indicator.
  /// </summary>
  private void Internal_ActionDidDown() {
    this.BeginActionTouch();
    this.HandleDidAttackTouchBegin();
  }

  void TouchManager_DidFingerMove(ActionTouchContext tc) {
  }

  /// <summary>
  /// Any finger lifting ends hold-aim mode, even one that is not the action finger.
  /// </summary>
  void TouchManager_DidFingerEnd(ActionTouchContext tc) {
    inputContext.isHoldAimMode = false;
    if (ActionTouchContext == tc) {
      this.Internal_ActionDidUp();
    }
  }

  /// <summary>
  /// Returns the combo state to NONE and turns a held charge into a CHARGE input.
  /// </summary>
  private void Internal_ActionDidUp() {
    this.EndActionTouch();
    this.HandleDidAttackTouchEnd();
  }

  void TouchManager_DidFingerUpdate(ActionTouchContext tc) {
  }

  void TouchManager_DidTap(ActionTouchContext tc) {
    if (ActionTouchContext == tc) {
      Internal_ActionClick();
    }
  }
  /// <summary>
  /// When a trigger action takes the click, no flash runs and no attack input is buffered.
  /// </summary>
  private void Internal_ActionClick() {
    // first try trigger action
    if (ai.TryPerformTriggerAction()) {
      return;
    }
    // Flashes the indicator in the colour of the current combo state, then buffers a tap input.
    FlashActionTouchIndicator((ComboInputTypes)this.CurrentActionInput);
    this.HandleDidAttackTap();
  }

  /// <summary>
  /// Only flicks of the move finger start an evasion.
  /// </summary>
  void TouchManagerDidFlick(ActionTouchContext tc, Vector2 dir) {
    if(MoveTouchContext == tc) {
      Internal_HandleFlick(dir);
    }
  }

  void TouchManagerDidLongtouchTap(ActionTouchContext tc) {
    Internal_ActionLongClick();
  }

  private void Internal_ActionLongClick() {
    Internal_ActionClick();
  }

  void TouchManagerDidLongtouchFlick(ActionTouchContext tc, Vector2 dir) {
    if(MoveTouchContext == tc) {
      Internal_HandleFlick(dir);
    }
  }

  /// <summary>
  /// Clearing pending attacks first means a queued attack cannot fire after the evasion.
  /// </summary>
  private void Internal_HandleFlick(Vector2 dir) {
    ClearInputBuffer();
    ai.TryEvasionAction(dir);
  }

  void TouchManager_DidInputReset(ActionTouchManager manager, bool enable) {
  }
  void TouchManager_DidLongtouchBegin(ActionTouchContext tc) {
  }
  void TouchManager_DidLongtouchUpdate(ActionTouchContext tc) {
  }
  void TouchManager_DidLongtouchEnd(ActionTouchContext tc) {
  }

  private void ClearInputBuffer() {
    inputBuffer.Clear();
  }

  /// <summary>
  /// In hold-aim mode, aiming follows the reversed move input. Otherwise a held charge advances its
  /// level, and aim applies while arts are idle or a charge is held.
  /// </summary>
  private void CheckAndUpdateCharging() {
    if (inputContext.isHoldAimMode) {
      DispatchHoldAimMode();
    }
    else {
      if (IsCharging) {
        UpdateArtsCharging();
      }
      // 발사할 경우 또는 충전 중일 경우에만 Look.
      if (artsController.IsRunning == false || IsCharging) {
        DispatchAimInput();
      }
    }
  }

  /// <summary>
  /// Looks opposite the move direction, so moving (1,0) aims at (-1,0), and turns shooting on.
  /// </summary>
  private void DispatchHoldAimMode() {
    if (inputContext.HasMoveInput) {
      actor.LookOverride(inputContext.MoveDirection.Invert(), 0.2f);
      this.ai.ShootingMode.Value = PlayerHeroAi.ShootingModes.ON;
    }
  }

  /// <summary>
  /// Aim input sets the look, and holding it for at least autoRangeActionTime turns shooting on.
  /// Without aim, shooting turns off and the actor faces its target, or otherwise its move
  /// direction unless a look override is active.
  /// </summary>
  private void DispatchAimInput() {
    if (inputContext.HasAimInput) {
      actor.LookOverride(inputContext.AimDirection, 0.2f);
      if (inputContext.aimAxisElapsed >= Config.settings.autoRangeActionTime) {
        ai.ShootingMode.Value = PlayerHeroAi.ShootingModes.ON;
      }
    }
    else {
      ai.ShootingMode.Value = PlayerHeroAi.ShootingModes.OFF;
      if (actor.TargetingController.Target != null) {
        actor.TargetingController.LookTarget(false);
      }
      else if(!actor.IsLookOverriding) {
        if(inputContext.HasMoveInput) {
          actor.Look(inputContext.MoveDirection, false);
        }
      }
    }
  }

  public void HandleDidAttackTouchBegin() {
  }

  /// <summary>
  /// On release, a charge becomes a CHARGE input carrying the level it reached, unless the hero is
  /// in an evasion arts state. Either way the charge and its effect end.
  /// </summary>
  public void HandleDidAttackTouchEnd() {
    if (IsCharging == true && !ai.HeroMovingUnit.IsEvasionArtsState) {
      InputInfo input = new InputInfo {
        type = ComboInputTypes.CHARGE,
        chargeLevel = this.chargingLevel,
          timeStamp = Time.time
      };
      this.EnqueueInputBuffer(input);
    }

    this.DestroyChargingFx();
    this.CloseCharging();
  }

  /// <summary>
  /// The tap input takes the current combo state, with NONE promoted to SHORT; chargeLevel 0 marks
  /// no charge.
  /// </summary>
  public void HandleDidAttackTap() {
    ComboInputTypes t = (ComboInputTypes)this.CurrentActionInput;
    InputInfo input = new InputInfo {
      type = t == ComboInputTypes.NONE ? ComboInputTypes.SHORT : t,
        chargeLevel = 0,
        timeStamp = Time.time
    };
    this.EnqueueInputBuffer(input);
  }

  public event Action<InputInfo> DidDispatchInput;
  
  /// <summary>
  /// Runs only when the arts controller accepts actions. With kINPUT_VALID_TIME of 1s, an input
  /// stamped at 10.0 executes at 10.7 but is dropped at 11.2. It returns true whenever the buffer
  /// was consumed, even if the input was dropped.
  /// </summary>
  private bool TryDispatchInput() {
    float curTime = Time.time;

    // NOTE
    // 입력은 제때 쓰지 않으면 날아간다.
    // 모션이 끝났을 땐 이미 유효성이 체크된 후.
    if (artsController.EnableExecuteAction && inputBuffer.Count > 0) {
      var input = inputBuffer.Last.Value;
      if (curTime - input.timeStamp < kINPUT_VALID_TIME) {
        // The evasion flag is read at dispatch time, not when the input was buffered.
        input.evasion = this.ai.HeroMovingUnit.IsEvasionArtsState;
        artsController.TryExecuteArtsCombo(input, true);
        if (DidDispatchInput != null)
          DidDispatchInput(input);
      }

      this.ClearInputBuffer();
      return true;
    }
    return false;
  }

  /// <summary>
  /// Dispatches at once if the controller is ready; otherwise the input waits for TryDispatchInput
  /// in UpdateTime.
  /// </summary>
  private void EnqueueInputBuffer(InputInfo input) {
    inputBuffer.Enqueue(input);
    if (artsController.EnableExecuteAction) {
      TryDispatchInput();
    }
  }

  /// <summary>
  /// Counts as guarding while a charge is held or the action is pressed.
  /// </summary>
  public bool IsGuarding { get { if (IsCharging) return true; return inputContext.isActionPressed; } }

  #region charging
  /// <summary>
  /// -1 means not charging. InitCharging sets 1, and UpdateArtsCharging raises it up to
  /// kMAX_CHARGE_STEP.
  /// </summary>
  private int chargingLevel = -1;
  public bool IsCharging {
    get { return chargingLevel > 0; }
  }

  private void InitCharging() {
    chargingLevel = 1;
    chargingBeginTime = Time.time;
    artsController.HandleChargingBegan();
  }
  /// <summary>
  /// The null-conditional lets Clear run before Init has set artsController, as Close does on an
  /// uninitialised controller.
  /// </summary>
  private void CloseCharging() {
    artsController?.HandleChargingEnded();
    DestroyChargingFx();
    chargingLevel = -1;
    chargingBeginTime = 0f;
  }
  private float chargingBeginTime = 0f;

  private const float kINPUT_VALID_TIME = 1f;
  public const int kMAX_CHARGE_STEP = 2;

  private AssetPath pathFxCharge;
  private ChargingFx fxCharging;
  
  /// <summary>
  /// Created at most once per charge, parented to the actor at its centre offset.
  /// </summary>
  private void CreateChargingFx() {
    if (fxCharging != null)
      return;

    var go = pathFxCharge.LoadAssetNow<GameObject>().New(actor.transform);
    fxCharging = go.GetComponent<ChargingFx>();
    fxCharging.transform.SetLocalXY(actor.CenterOffset);
  }
  private void DestroyChargingFx() {
    if (fxCharging == null)
      return;
    fxCharging.ReleaseOrDestroy();
    fxCharging = null;
  }

  /// <summary>
  /// Elapsed time is measured from the charge start, so level 2 is reached at chargeTime. With
  /// chargeTime 0.8: at 0.4s the level is 1, fill 0.5 and power 0.3; at 0.8s the level is 2, fill 1
  /// and power 1.
  /// </summary>
  private void UpdateArtsCharging() {
    float chargeTime = artsController.WeaponLiveModel.ChargeArts.chargeTime;
    float elapsed = Time.time - chargingBeginTime;
    if (chargingLevel < kMAX_CHARGE_STEP && elapsed >= chargeTime) {
      chargingLevel++;
    }

    CreateChargingFx();
    this.ai.AttachedUi.touchIndicator2Bar.fillAmount = Mathf.Clamp(elapsed / chargeTime, 0f, 1f);

    switch (chargingLevel) {
    case 1:
      fxCharging.Power = 0.3f;
      break;
    case 2:
      fxCharging.Power = 1f;
      break;
    }
  }
  #endregion

#region action touch
  private float actionTouchIndicatorValue = 0f;

  public BasicFSM<PlayerHeroInputController, ComboInputTypes> CurrentActionInput { get; protected set; }

  /// <summary>
  /// LONG plays the ready motion when actions are allowed, and CHARGE starts charging at level 1.
  /// </summary>
  void Handle_CurrentActionInputChanged(PlayerHeroInputController sender, ComboInputTypes oldvalue, ComboInputTypes newvalue) {
    switch(newvalue) {
    case ComboInputTypes.NONE:
      break;
    case ComboInputTypes.SHORT:
      break;
    case ComboInputTypes.LONG:
      if(artsController.EnableExecuteAction) {
        artsController.PlayReadyMotion();
      }
      break;
    case ComboInputTypes.CHARGE:
      this.InitCharging();
      break;
    }
  }

  /// <summary>
  /// Cancels any flash so that a new press restarts the indicator from empty.
  /// </summary>
  private void BeginActionTouch() {
    this.handleActionPressIndicatorFlashing.Invalidate();
    
    this.CurrentActionInput.Value = ComboInputTypes.SHORT;
    ActionTouchIndicatorValue = 0f;
  }

  private void EndActionTouch() {
    this.CurrentActionInput.Value = ComboInputTypes.NONE;
  }

  /// <summary>
  /// Skips when there is no press or a flash is playing. A finger that moves within
  /// chargeMoveCancelTime, before CHARGE, cancels the press. Otherwise fill = actionElapsed /
  /// chargeInputTime: with chargeInputTime 1.0, an elapsed 0.5 fills half. A full bar switches to
  /// CHARGE if actions are allowed; otherwise reaching longtouchTime gives LONG.
  /// </summary>
  private void UpdateTimeActionTouchIndicator() {
    if((ComboInputTypes)this.CurrentActionInput == ComboInputTypes.NONE || handleActionPressIndicatorFlashing.IsValid) {
      return;
    }

    if (inputContext.isFingerInput && 
      (ComboInputTypes)CurrentActionInput != ComboInputTypes.CHARGE &&
        inputContext.actionElapsed < Config.settings.chargeMoveCancelTime &&
          inputContext.HasMoveInput) {
      if(artsController.EnableExecuteAction) {
        artsController.PlayIdleMotion();
      }
      ActionTouchIndicatorValue = 0f;
      EndActionTouch();
      return;
    }
    else {
      // long touched
      ActionTouchIndicatorValue = inputContext.actionElapsed / Config.settings.chargeInputTime;
      if(ActionTouchIndicatorValue >= 1f && artsController.EnableExecuteAction) {
        this.CurrentActionInput.Value = ComboInputTypes.CHARGE;
      }
      else if(inputContext.actionElapsed >= Config.settings.longtouchTime) {
        this.CurrentActionInput.Value = ComboInputTypes.LONG;
      }
      SetActionTouchIndicatorColor(this.CurrentActionInput);
    }
  }

  /// <summary>
  /// NONE and SHORT look the same; only CHARGE shows the second bar.
  /// </summary>
  private void SetActionTouchIndicatorColor(ComboInputTypes type) {
    switch (type) {
    case ComboInputTypes.NONE:
    case ComboInputTypes.SHORT:
      this.ai.AttachedUi.touchIndicator2Bar.enabled = false;
      this.ai.AttachedUi.touchIndicatorBar.color = GameSettings.Shared.actorColors.actShortColor;
      break;
    case ComboInputTypes.LONG:
      this.ai.AttachedUi.touchIndicator2Bar.enabled = false;
      this.ai.AttachedUi.touchIndicatorBar.color = GameSettings.Shared.actorColors.actLongColor;
      break;
    case ComboInputTypes.CHARGE:
      this.ai.AttachedUi.touchIndicator2Bar.enabled = true;
      this.ai.AttachedUi.touchIndicatorBar.color = GameSettings.Shared.actorColors.actChargeColor;
      this.ai.AttachedUi.touchIndicator2Bar.color = GameSettings.Shared.actorColors.actCharge2Color;
      break;
    }
  }
  
  
  /// <summary>
  /// The setter clamps to 0..1 and copies the value to the bar's fill.
  /// </summary>
  public float ActionTouchIndicatorValue {
    get { return actionTouchIndicatorValue; }
    protected set { actionTouchIndicatorValue = Mathf.Clamp(value, 0f, 1f);
      ai.AttachedUi.touchIndicatorBar.fillAmount = actionTouchIndicatorValue;
    }
  }

  private Scheduler.UpdateHandle handleActionPressIndicatorFlashing;
 
  /// <summary>
  /// The handle stays valid while the flash runs, which pauses UpdateTimeActionTouchIndicator;
  /// BeginActionTouch and Clear invalidate it.
  /// </summary>
  private void FlashActionTouchIndicator(ComboInputTypes type) {
    ScheduleExtension.StartSchedulerUpdate(CO_TouchIndicatorFlashing(type), ref handleActionPressIndicatorFlashing);
  }

  /// <summary>
  /// Easing delegate created on the first flash and then shared by all instances.
  /// </summary>
  static Interpolate.Function bao;
  /// <summary>
  /// Fills the bar and shows white for 0.02 scaled seconds. It then fades the state colour's alpha
  /// from 1 to 0 with an ease-in cubic curve over 0.35, then empties the bar and frees the handle.
  /// </summary>
  IEnumerator CO_TouchIndicatorFlashing(ComboInputTypes type) {
    if (type == ComboInputTypes.NONE) {
      this.ActionTouchIndicatorValue = 0f;
      handleActionPressIndicatorFlashing.Invalidate();
      yield break;
    }

    SetActionTouchIndicatorColor(type);

    // Above charge level 1 the flash uses the second bar's colour.
    Color flashingColor = this.chargingLevel <= 1 ? this.ai.AttachedUi.touchIndicatorBar.color :
      this.ai.AttachedUi.touchIndicator2Bar.color;
    this.ai.AttachedUi.touchIndicator2Bar.enabled = false;

    this.ActionTouchIndicatorValue = 1f;
    this.ai.AttachedUi.touchIndicatorBar.color = Color.white;
    yield return ScheduleExtension.WaitScaledSec(0.02f);
    this.ai.AttachedUi.touchIndicatorBar.color = flashingColor;
    yield return null;

    var ip = new InterpolationFloat { begin = 1f, end = 0f, easingFunc = bao ?? (bao = new Interpolate.Function(Interpolate.EaseInCubic))};
    ip.Reset(0.35f);
    while (ip.IsFinished == false) {
      ip.UpdateTime(Time.deltaTime);
      flashingColor.a = ip.value;
      this.ai.AttachedUi.touchIndicatorBar.color = flashingColor;
      yield return null;
    }

    this.ActionTouchIndicatorValue = 0f;
    handleActionPressIndicatorFlashing.Invalidate();
  }
#endregion

}






}
