using System;
using System.Collections.Generic;
using Chronos;
using UnityEngine;

namespace Evnonex {
    /// <summary>
    /// A living unit of the battle. Its parts register themselves on it from their Awake (hp,
    /// defense, sensors, body, view, targeting); motions and moving are found among its children.
    /// Init takes the live model, Run starts the AI of the first state, and the death of its hp
    /// kills it and switches the AI to DYING.
    /// </summary>
    public class BattleActor : LivingMonoBehaviour, IGameObjectDestroyable, ISerialFollowable, IFormationalbe {
        public enum AiStates {
            NONE,
            SLEEP,
            ACTIVE,
            DYING
        }

        /// <summary>
        /// Name of the child transform that marks the head in PositionMap.
        /// </summary>
        public const string kPOSITION_HEAD = "head";
        private const float kFOLLOW_STOP_DISTANCE = 0.05f;

        /// <summary>
        /// Node of this actor in its World list; World.Enter sets it and World.Exit clears it.
        /// </summary>
        public LinkedListNode<BattleActor> worldNode;

        public IActorLiveModel LiveModel { get; protected set; }
        public HpUnit Hp { get; set; }
        public DefenseUnit CachedDefenseUnit { get; set; }
        public StaminaUnit Stamina { get; protected set; } = new StaminaUnit();

        /// <summary>
        /// The side and kind of this actor, as its hp unit is matched by hits and sensors.
        /// </summary>
        public BattleEntityInfo EntityInfo { get { return Hp != null ? Hp.entityInfo : default; } }
        public BattleEntityInfo DamageableEntityMask { get { return EntityInfo.GetAttackTargetEntity(); } }

        public TargetSensor TargetSensor { get; set; }
        public TargetSensor MeleeSensor { get; set; }
        public TargetSensor WakeupSensor { get; set; }
        public TargetSensor CloseSensor { get; set; }

        public ITargetingController TargetingController { get; set; }
        public IBattleActorView View { get; set; }

        #region -- Motion & Moving --
        IActionMotionOwner actionMotion;
        IActorBodyMotionOwner bodyMotion;
        MotionActionController actionController;
        IMovableActor movingUnit;

        public IActionMotionOwner ActionMotion {
            get { return actionMotion ?? (actionMotion = GetComponentInChildren<IActionMotionOwner>()); }
            set { actionMotion = value; }
        }
        public IActorBodyMotionOwner BodyMotion {
            get { return bodyMotion ?? (bodyMotion = GetComponentInChildren<IActorBodyMotionOwner>()); }
            set { bodyMotion = value; }
        }
        public MotionActionController CachedActionController {
            get { return actionController ?? (actionController = GetComponentInChildren<MotionActionController>()); }
            set { actionController = value; }
        }
        public IMovableActor CachedMovingUnit {
            get { return movingUnit ?? (movingUnit = GetComponentInChildren<IMovableActor>()); }
            set { movingUnit = value; }
        }
        #endregion

        #region -- Time --
        public Timeline CachedTimeScaler { get; protected set; }
        public float ActorTime { get { return CachedTimeScaler != null ? CachedTimeScaler.time : Time.time; } }
        public float ActorDeltaTime { get { return CachedTimeScaler != null ? CachedTimeScaler.deltaTime : Time.deltaTime; } }
        #endregion

        #region -- Body --
        public Transform BodyNode { get; set; }
        public CircleCollider2D BodyCollider { get; set; }
        /// <summary>
        /// Offset of the body centre from the actor's position.
        /// </summary>
        public Vector2 CenterOffset { get; set; }
        public float BodyRadius { get { return BodyCollider != null ? BodyCollider.radius : 0f; } }
        public Vector2 BodyCenterPosition { get { return WorldPosition2D + CenterOffset; } }

        Dictionary<string, Transform> positionMap;
        /// <summary>
        /// Every transform under the actor by its name (the first one of a name wins); action
        /// models name the points they shoot or stomp from.
        /// </summary>
        public Dictionary<string, Transform> PositionMap {
            get {
                if (positionMap == null) {
                    positionMap = new Dictionary<string, Transform>(StringComparer.Ordinal);
                    foreach (var t in GetComponentsInChildren<Transform>(true)) {
                        if (!positionMap.ContainsKey(t.name)) {
                            positionMap.Add(t.name, t);
                        }
                    }
                }
                return positionMap;
            }
        }
        public Transform PositionHead {
            get {
                Transform head;
                if (PositionMap.TryGetValue(kPOSITION_HEAD, out head)) return head;
                return BodyNode != null ? BodyNode : transform;
            }
        }
        #endregion

        #region -- Look --
        Vector2 lookTarget = Vector2.left;
        /// <summary>
        /// Starts left, the facing a view has before its first look.
        /// </summary>
        public Vector2 LookDirection { get; protected set; } = Vector2.left;
        float RotateSpeed { get { return LiveModel != null ? LiveModel.RotateSpeed : 0f; } }

        /// <summary>
        /// Turns toward dir at the model's rotate speed (degrees per second) while running; a
        /// forced look, an actor not running or one without rotate speed turns at once. lockView
        /// also locks the view's facing; isResetIdleState puts the actor back in its idle motion
        /// state, stopping any motion it plays.
        /// </summary>
        public void Look(Vector2 dir, bool force_look = false, bool lockView = false, bool isResetIdleState = false) {
            if (dir.sqrMagnitude <= 0f) return;
            lookTarget = dir.normalized;
            if (force_look || lockView || !IsRunning || RotateSpeed <= 0f) {
                SetLookDirection(lookTarget);
            }
            if (lockView && View != null) {
                View.LookLock();
            }
            if (isResetIdleState) {
                ActionMotion?.Stop();
            }
        }

        public void LookAiTarget(bool instantly = false) {
            var target = AiBoard.Target;
            if (target == null || target.IsClosed) return;
            Look(target.GetTargetingPosition() - BodyCenterPosition, instantly);
        }

        void SetLookDirection(Vector2 dir) {
            LookDirection = dir;
            // A straight up or down look keeps the current facing.
            if (View != null && dir.x != 0f) {
                View.FaceDirection = dir.x < 0f ? FaceDirection.FACING_LEFT : FaceDirection.FACING_RIGHT;
            }
        }

        void UpdateLook(float delta_sec) {
            if (LookDirection == lookTarget) return;
            float step = RotateSpeed * delta_sec;
            if (Vector2.Angle(LookDirection, lookTarget) <= step) {
                SetLookDirection(lookTarget);
            } else {
                SetLookDirection(LookDirection.RotateToward(lookTarget, (Degree)step));
            }
        }
        #endregion

        #region -- Sensors --
        /// <summary>
        /// First valid, living hp unit the sensor holds; with check_sight it must also be in line
        /// of sight from the body centre (no terrain between).
        /// </summary>
        public HpUnit GetSensorAnyTarget(TargetSensor sensor, bool check_sight) {
            if (sensor == null || !sensor.HasTarget) return null;
            var targets = sensor.detectedTargets;
            for (int i = 0; i < targets.Count; ++i) {
                var hp = targets[i].HpUnit;
                if (hp == null || !hp.IsValidTarget(false)) continue;
                if (check_sight && !hp.TestNoTerrainBetween(BodyCenterPosition)) continue;
                return hp;
            }
            return null;
        }
        #endregion

        #region -- AI --
        public ActorAI AiRunner { get; protected set; }
        public ActorAIBlackboard AiBoard { get; protected set; } = new ActorAIBlackboard();
        public BasicFSM<BattleActor, AiStates> AiState { get; protected set; }

        /// <summary>
        /// Replaces the running AI with a new runner of type T on this object.
        /// </summary>
        public T StartAi<T>() where T : ActorAI {
            var ai = gameObject.AddComponent<T>();
            SwitchAi(ai);
            return ai;
        }

        void SwitchAi(ActorAI ai) {
            if (AiRunner != null) {
                AiRunner.Close();
                Destroy(AiRunner);
            }
            AiRunner = ai;
            ai.Run(this);
        }

        /// <summary>
        /// A state the model maps to no runner keeps the current one.
        /// </summary>
        void Handle_AiStateChanged(BattleActor sender, AiStates oldvalue, AiStates newvalue) {
            var map = LiveModel != null ? LiveModel.AiMap : null;
            TypeString runner;
            if (map == null || !map.TryGetValue(newvalue, out runner)) return;
            SwitchAi(runner.AddAndCastComponent<ActorAI>(gameObject));
        }
        #endregion

        #region -- Following --
        public class FollowingInfo {
            /// <summary>
            /// Place in the follower chain, 0 following the hero.
            /// </summary>
            public int index;
        }

        bool isFormation;

        public ISerialFollowable FollowTarget { get; set; }
        public FollowingInfo FollowingContext { get; } = new FollowingInfo();
        public Vector2 FormationPosition { get; set; }

        /// <summary>
        /// Where a follower of this actor stands: followDistance behind it.
        /// </summary>
        public Vector2 FollowingWorldPosition { get { return GetFollowUpPosition(); } }

        public Vector2 GetFollowUpPosition() {
            return WorldPosition2D - LookDirection * Config.settings.followDistance;
        }

        public void Formation(bool active) {
            isFormation = active;
        }

        /// <summary>
        /// A follower moves to its formation position while in formation, otherwise to the place
        /// behind its follow target, at most at its move speed.
        /// </summary>
        void UpdateFollowing(float delta_sec) {
            var moving = CachedMovingUnit;
            if (FollowTarget == null || moving == null || delta_sec <= 0f) return;
            var goal = isFormation ? FormationPosition : FollowTarget.GetFollowUpPosition();
            var delta = goal - WorldPosition2D;
            float dist = delta.magnitude;
            if (dist <= kFOLLOW_STOP_DISTANCE) {
                moving.Velocity = Vector2.zero;
                return;
            }
            moving.Velocity = delta / dist * Mathf.Min(moving.MoveSpeed.Final, dist / delta_sec);
        }
        #endregion

        #region -- World --
        /// <summary>
        /// Inside a world the body can be hit and sensed; outside it cannot.
        /// </summary>
        public virtual void OnWorldEnter() {
            if (BodyCollider != null) BodyCollider.enabled = true;
        }

        /// <summary>
        /// An actor out of the world takes no more hits, and its running conditions end with it.
        /// </summary>
        public virtual void OnWorldExit() {
            if (BodyCollider != null) BodyCollider.enabled = false;
            CachedDefenseUnit?.ClearAllConditions();
        }
        #endregion

        #region -- Life --
        protected override void Awake() {
            base.Awake();
            CachedTimeScaler = GetComponent<Timeline>();
            AiState = new BasicFSM<BattleActor, AiStates>(this, AiStates.NONE);
            AiState.SetOnChanged(Handle_AiStateChanged);
        }

        public virtual void Init(IActorLiveModel model) {
            LiveModel = model;
            Init();
        }

        protected override void DoInit() {
            if (Hp != null) {
                Hp.Init(LiveModel.HpMax);
                Hp.HpRegen = LiveModel.HpRegen;
                Hp.Died -= Hp_Died;
                Hp.Died += Hp_Died;
            }
            Stamina.Init(LiveModel.StaminaMax, LiveModel.StaminaRegen);
            if (CachedDefenseUnit != null) {
                CachedDefenseUnit.Model = LiveModel.Defense;
            }
            var moving = CachedMovingUnit;
            if (moving != null) {
                moving.MoveSpeed.Base = LiveModel.MovingSpeed;
                // The body brakes by the model's power, so a push with nothing steering dies away.
                moving.Drag = moving.BrakePower;
            }
            IsInitialized = true;
        }

        /// <summary>
        /// Starts the AI the model maps to SLEEP, or to ACTIVE when it has no sleep runner.
        /// </summary>
        protected override bool DoRun() {
            var map = LiveModel.AiMap;
            if (map != null) {
                AiState.Value = map.ContainsKey(AiStates.SLEEP) ? AiStates.SLEEP : AiStates.ACTIVE;
            }
            return true;
        }

        protected virtual void Update() {
            if (IsRunning) {
                UpdateTime(ActorDeltaTime);
            }
        }

        protected override void DoUpdateTime(float delta_sec) {
            Stamina.UpdateTime(delta_sec);
            UpdateLook(delta_sec);
            UpdateFollowing(delta_sec);
        }

        protected override void DoDie(bool instantly) {
            FollowTarget = null;
            AiState.Value = AiStates.DYING;
        }

        void Hp_Died(HpUnit hp) {
            Die();
        }

        /// <summary>
        /// An actor destroyed while still in the battle world leaves it, so the world never keeps
        /// a dead unit.
        /// </summary>
        protected override void DoClose() {
            if (worldNode != null && BattleStage.Shared != null) {
                BattleStage.Shared.World.Exit(this);
            }
            if (AiRunner != null) {
                AiRunner.Close();
                AiRunner = null;
            }
            AiState?.Close();
            AiState = null;
            Stamina?.Close();
            Stamina = null;
            FollowTarget = null;
            LiveModel = null;
            Hp = null;
            CachedDefenseUnit = null;
            TargetSensor = MeleeSensor = WakeupSensor = CloseSensor = null;
            TargetingController = null;
            View = null;
            actionMotion = null;
            bodyMotion = null;
            actionController = null;
            movingUnit = null;
            positionMap = null;
            base.DoClose();
        }
        #endregion
    }
}
