/*
 * Drives a weapon actor's view from a separate animated rig. Awake finds the rig's body, weapon
 * and hand nodes by name and records which sorting component each weapon and hand node carries.
 * Init then binds the matching nodes on a WeaponActor, loads its animator override controller, and
 * applies the per-model offset, sorting orders and hand visibility from the weaponArtsTable row.
 * On each animator state move, UpdateMotion copies every source node's local transform onto its
 * target, rotating the body's forward step by the actor's look direction, and pushes the rig's
 * sorting orders onto the target SortingGroups. Init must run before any state move, because the
 * targets stay null until then.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Evnonex {
  public class WeaponArtsAnimatorHelper : MotionAnimatorHelper, IGameObjectDestroyable {
    public static readonly int kREADY_HASH = KyExtension.AnimatorHash("ready");

    public WeaponActor Actor { get; protected set; }

    /// <summary>
    /// These nodes are inside this animated prefab, and their local transforms are read on every
    /// state move.
    /// </summary>
    protected Transform nodeBodyMotionSrc;
    protected Transform nodeBodyCenterMotionSrc;
    protected Transform nodeBodyViewMotionSrc;
    protected Transform nodeWeaponMotionSrc;
    protected Transform nodeWeapon2MotionSrc;
    protected Transform nodeHandLeftSrc;
    protected Transform nodeHandRightSrc;
    public UnityEngine.Transform nodeWeaponOffset { get; protected set; }

    /// <summary>
    /// These nodes are on the actor's view and receive the copied transforms. Init sets them.
    /// </summary>
    protected Transform nodeBodyMotionTarget;
    protected Transform nodeBodyCenterMotionTarget;
    protected Transform nodeBodyViewMotionTarget;
    protected Transform nodeWeaponMotionTarget;
    protected Transform nodeWeapon2MotionTarget;
    protected Transform nodeHandLeftTarget;
    protected Transform nodeHandRightTarget;

    /// <summary>
    /// Each helper records whether a SortingGroup or a Renderer governs its rig node's order, so an
    /// animated order can be read back from the right component.
    /// </summary>
    private SortingOrderHelper handLeftSortingOrderSrc;
    private SortingOrderHelper handRightSortingOrderSrc;
    private SortingOrderHelper weaponSortingOrderSrc;
    private SortingOrderHelper weapon2SortingOrderSrc;

    /// <summary>
    /// These are the SortingGroups on the target nodes. Init fetches them, and UpdateMotion writes
    /// them only when the matching source helper is valid.
    /// </summary>
    private SortingGroup handLeftSortingGroupTarget;
    private SortingGroup handRightSortingGroupTarget;
    private SortingGroup weaponSortingGroupTarget;
    private SortingGroup weapon2SortingGroupTarget;

    bool isHandLeftVisible;
    bool isHandRightVisible;

    GameObject IGameObjectDestroyable.gameObject
    {
      get
      {
        return this.gameObject;
      }
    }
    protected override void Awake() {
      base.Awake();

      nodeBodyMotionSrc = transform.GetChild1Depth("#BODY-MOTION");
      nodeBodyCenterMotionSrc = nodeBodyMotionSrc.GetChild1Depth("#CENTER");
      nodeBodyViewMotionSrc = nodeBodyCenterMotionSrc.GetChild1Depth("#VIEW");
      nodeWeaponOffset = nodeBodyMotionSrc.GetChild1Depth("@WEAPON-OFFSET");
      nodeWeaponMotionSrc = nodeWeaponOffset.GetChild1Depth("#WP-MOTION");
      nodeWeapon2MotionSrc = nodeWeaponOffset.GetChild1Depth("#WP-MOTION2");
      nodeHandLeftSrc = nodeWeaponOffset.GetChild1Depth("#L-HAND");
      nodeHandRightSrc = nodeWeaponOffset.GetChild1Depth("#R-HAND");

      isHandLeftVisible = isHandRightVisible = true;

      // Sorting components are grabbed once here. A node with neither a SortingGroup nor a
      // Renderer leaves its helper invalid, and UpdateMotion then skips that node's order.
      weaponSortingOrderSrc.Grab(nodeWeaponMotionSrc);
      weapon2SortingOrderSrc.Grab(nodeWeapon2MotionSrc);
      handLeftSortingOrderSrc.Grab(nodeHandLeftSrc);
      handRightSortingOrderSrc.Grab(nodeHandRightSrc);
    }

    /// <summary>
    /// Drops the cached node and component references and the actor, then defers to the base close.
    /// </summary>
    protected override void DoClose() {
      nodeBodyMotionSrc = null;
      nodeBodyCenterMotionSrc = null;
      nodeBodyViewMotionSrc = null;
      nodeWeaponMotionSrc = null;
      nodeHandLeftSrc = null;
      nodeHandRightSrc = null;
      nodeWeaponOffset = null;

      nodeBodyMotionTarget = null;
      nodeBodyCenterMotionTarget = null;
      nodeBodyViewMotionTarget = null;
      nodeWeaponMotionTarget = null;
      nodeHandLeftTarget = null;
      nodeHandRightTarget = null;
      this.handRightSortingGroupTarget = this.handLeftSortingGroupTarget = null;
      this.weaponSortingGroupTarget = this.weapon2SortingGroupTarget = null;

      weaponSortingOrderSrc.Invalidate();
      weapon2SortingOrderSrc.Invalidate();
      handLeftSortingOrderSrc.Invalidate();
      handRightSortingOrderSrc.Invalidate();


      Actor = null;

      base.DoClose();
    }

    /// <summary>
    /// ClearEvent and the base Init run first. The local position is then reset so the rig sits at
    /// the actor's origin.
    /// </summary>
    public void Init(WeaponActor actor) {
      ClearEvent();
      Init();

      transform.localPosition = Vector3.zero;

      Actor = actor;
      nodeBodyMotionTarget = Actor.NodeViewMotion;
      nodeBodyCenterMotionTarget = Actor.NodeViewCenterMotion;
      nodeBodyViewMotionTarget = Actor.NodeBodyViewMotion;

      nodeWeaponMotionTarget = Actor.WeaponView.Weapon.nodeMotion;
      nodeWeapon2MotionTarget = Actor.WeaponView.Weapon2.nodeMotion;
      nodeHandLeftTarget = Actor.WeaponView.NodeLeftHand;
      nodeHandRightTarget = Actor.WeaponView.NodeRightHand;

      handLeftSortingGroupTarget = nodeHandLeftTarget.GetComponent<SortingGroup>();
      handRightSortingGroupTarget = nodeHandRightTarget.GetComponent<SortingGroup>();
      weaponSortingGroupTarget = Actor.WeaponView.Weapon.nodeMotion.GetComponent<SortingGroup>();
      weapon2SortingGroupTarget = Actor.WeaponView.Weapon2.nodeMotion.GetComponent<SortingGroup>();

      // The loaded controller is stored in overrideController as well as assigned. Update(0)
      // advances the animator by zero time, so the new controller's first pose is evaluated at
      // once.
      CachedAnimator.runtimeAnimatorController = overrideController = Actor.ArtsModel.pathAniController.LoadAssetNow<UnityEngine.AnimatorOverrideController>();
      CachedAnimator.Update(0);

      {
        // Per-model tuning is looked up by the arts model's database key. The offset, the four
        // sorting orders and the hand visibility all come from this row.
        WeaponArtsTableData world_model = VkDB.weaponArtsTable[Actor.ArtsModel.GetDbKey()];

        nodeWeaponOffset.localPosition = world_model.artsWeaponOffset.ToVector2();
        weaponSortingOrderSrc.SortingOrder = world_model.artsWeapon1Order;
        weapon2SortingOrderSrc.SortingOrder = world_model.artsWeapon2Order;
        handLeftSortingOrderSrc.SortingOrder = world_model.artsHandlLeftOrder;
        handRightSortingOrderSrc.SortingOrder = world_model.artsHandRightOrder;


        // Both hands share the one flag from the row, and hidden hands are deactivated on the
        // view.
        isHandLeftVisible = isHandRightVisible = world_model.artsShowHands;
        if (!isHandLeftVisible) {
          Actor.WeaponView.DeactivateLeftHand();
        }
        if (!isHandRightVisible) {
          Actor.WeaponView.DeactivateRightHand();
        }

        // The offset node's position is reinterpreted for the weapon view: y becomes a vertical
        // offset and x the orbit radius. For example, (0.4, 0.2) gives Offset (0, 0.2) and Radius
        // 0.4, with the direction reset to straight down before UpdatePosition.
        var offset = nodeWeaponOffset.localPosition;
        Actor.WeaponView.Offset = new Vector2(0, offset.y);
        Actor.WeaponView.Radius = offset.x;
        Actor.WeaponView.Direction = Vector2.down;
        Actor.WeaponView.UpdatePosition();
      }
    }

    /// <summary>
    /// After the base handling, this mirrors the rig onto the actor for this animator update.
    /// </summary>
    public override void OnStateMove(int layer_index, AnimatorStateInfo stateinfo) {
      base.OnStateMove(layer_index, stateinfo);
      UpdateMotion();
    }

    public void UpdateMotion() {
      Vector2 lookDir = Actor.LookDirection;
      // The whole local transform is copied first, and then x and y are replaced below.
      nodeBodyMotionTarget.CopyLocalTRS(nodeBodyMotionSrc);

      // The body node's x is treated as a forward step and its y as a jump height. The step is
      // rotated by the look angle, while the height is added unrotated, so a jump stays vertical
      // whichever way the actor faces. At a look angle of 0, the result equals the local position.
      Vector2 step_forward_xy = new Vector2(nodeBodyMotionSrc.localPosition.x, 0.0f);
      Vector2 jump_height_xy = new Vector2(0.0f, nodeBodyMotionSrc.localPosition.y);
      Vector2 result = step_forward_xy.Rotate((float)lookDir.ToDegree()) + jump_height_xy;
      nodeBodyMotionTarget.SetLocalXY(result);

      // The actor receives the raw, unrotated step and height.
      Actor.StepForward = step_forward_xy.x;
      Actor.JumpHeight = jump_height_xy.y;

      // A failure while copying the remaining nodes is logged and swallowed, so the sorting-order
      // sync below still runs.
      try {
        nodeBodyCenterMotionTarget.CopyLocalTRS(nodeBodyCenterMotionSrc);

        nodeBodyViewMotionTarget.CopyLocalTRS(nodeBodyViewMotionSrc);

        nodeWeaponMotionTarget.CopyLocalTRS(nodeWeaponMotionSrc);
        // The second weapon is optional and is copied only when both its source and its target
        // exist.
        if (nodeWeapon2MotionTarget != null && nodeWeapon2MotionSrc != null) {
          nodeWeapon2MotionTarget.CopyLocalTRS(nodeWeapon2MotionSrc);
        }

        nodeHandLeftTarget.CopyLocalTRS(nodeHandLeftSrc);
        nodeHandRightTarget.CopyLocalTRS(nodeHandRightSrc);

      } catch (Exception e) {
        string msg = string.Format("EAT exception {0}", e);
        KyExtension.DLog(msg);
      }
      // Each order is read from whichever component the rig node carries, so an order animated on
      // the rig reaches the actor's SortingGroups.
      if(handLeftSortingOrderSrc.IsValid) {
        handLeftSortingGroupTarget.sortingOrder = handLeftSortingOrderSrc.SortingOrder;
      }
      if (handRightSortingOrderSrc.IsValid) {
        handRightSortingGroupTarget.sortingOrder = handRightSortingOrderSrc.SortingOrder;
      }
      if (weaponSortingOrderSrc.IsValid) {
        weaponSortingGroupTarget.sortingOrder = weaponSortingOrderSrc.SortingOrder;
      }
      if (weapon2SortingOrderSrc.IsValid) {
        weapon2SortingGroupTarget.sortingOrder = weapon2SortingOrderSrc.SortingOrder;
      }
    }

    protected override void Handle_DidMotionStateChange(
        MotionAnimatorHelper helper,
        ActionMotionStates oldvalue,
        ActionMotionStates newvalue) {
      // When the state returns to NONE, the body offset and the actor's step and jump values are
      // zeroed, so a motion that was cut off mid-step leaves no leftover displacement.
      base.Handle_DidMotionStateChange(helper, oldvalue, newvalue);

      switch(newvalue) {
        case ActionMotionStates.NONE:
          {
            nodeBodyMotionTarget.SetLocalXY(Vector2.zero);
            Actor.StepForward = 0.0f;
            Actor.JumpHeight = 0.0f;
          }
          break;
      }
    }
  }
}
