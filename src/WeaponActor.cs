using System.Collections;
using Evnonex.AiHero;
using NodeCanvas.StateMachines;
using UnityEngine;

namespace Evnonex {
    /// <summary>
    /// A battle actor that fights with a weapon art: the hero, or a monster whose model names a
    /// weapon. It carries the weapon view and the arts controller, and the view nodes the arts
    /// animator moves.
    /// </summary>
    public class WeaponActor : BattleActor, IAttackActPointProvider {
        public const string kDASH_DUST_FX = "Fx/dash-dust+fx";

        [SerializeField] Transform nodeViewMotion;
        [SerializeField] Transform nodeViewCenterMotion;
        [SerializeField] Transform nodeBodyViewMotion;
        [SerializeField] Transform nodeViewFlipMotion;

        public Transform NodeViewMotion { get { return nodeViewMotion; } }
        public Transform NodeViewCenterMotion { get { return nodeViewCenterMotion; } }
        public Transform NodeBodyViewMotion { get { return nodeBodyViewMotion; } }
        public Transform NodeViewFlipMotion { get { return nodeViewFlipMotion; } }

        public WeaponLiveModel WeaponLiveModel { get; protected set; }
        public HeroLiveModel HeroLiveModel { get { return LiveModel as HeroLiveModel; } }
        public bool IsHero { get { return LiveModel is HeroLiveModel; } }

        public ArtsWeaponView WeaponView { get; set; }
        public WeaponArtsController ArtsController { get { return CachedActionController as WeaponArtsController; } }
        public WeaponArtsModel ArtsModel { get { return WeaponLiveModel != null ? WeaponLiveModel.Arts : null; } }

        FSMOwner fsmOwner;
        public FSMOwner FsmOwner { get { return fsmOwner ?? (fsmOwner = GetComponentInChildren<FSMOwner>()); } }

        public IWeaponActorAI WeaponActorAi { get { return AiRunner as IWeaponActorAI; } }
        public PlayerHeroAi HeroAi { get { return AiRunner as PlayerHeroAi; } }

        public IBuffOwner BuffOwner { get; set; }
        public HeroBuffOwner HeroBuffOwner { get { return BuffOwner as HeroBuffOwner; } }
        /// <summary>
        /// Buffs carried by the weapon itself; it sees every damage the weapon creates.
        /// </summary>
        public HeroBuffOwner WeaponRunner { get; set; }
        public DirectionIndicator Indicator { get; set; }
        public BattleActorColors ActorGradient { get { return GameSettings.Shared.actorColors; } }

        /// <summary>
        /// Offsets of the current motion, along the look direction and up.
        /// </summary>
        public float StepForward { get; set; }
        public float JumpHeight { get; set; }

        /// <summary>
        /// Seconds between dust puffs while moving; 0 spawns none.
        /// </summary>
        public float dustSpawnDelay;
        Coroutine routineDashDust;

        #region -- Look override --
        float lookOverrideLeft;

        public bool IsLookOverriding { get { return lookOverrideLeft > 0f; } }

        /// <summary>
        /// Looks at dir at once and holds that look for duration seconds of actor time; callers
        /// leave the look alone while IsLookOverriding.
        /// </summary>
        public void LookOverride(Vector2 dir, float duration) {
            Look(dir, true);
            lookOverrideLeft = duration;
        }

        public void StopLookOverride() {
            lookOverrideLeft = 0f;
        }
        #endregion

        /// <summary>
        /// Stamina cost of a guard by the weapon's guard grade.
        /// </summary>
        public static float GetGuardCost(GeneralGrades g) {
            switch (g) {
                case GeneralGrades.S: return 10f;
                case GeneralGrades.A: return 15f;
                case GeneralGrades.B: return 20f;
                case GeneralGrades.C: return 25f;
                default: return 30f;
            }
        }

        /// <summary>
        /// A hero takes its current equipped weapon; a monster the weapon its model names.
        /// </summary>
        protected override void DoInit() {
            base.DoInit();
            var hero = HeroLiveModel;
            if (hero != null) {
                SetWeapon(hero.CurrentWeaponLiveModel);
                return;
            }
            var ai = LiveModel as AiActorLiveModel;
            if (ai != null && !ai.baseModel.weaponKey.IsNullOrEmpty()) {
                var weapon = new WeaponLiveModel() {
                    baseModel = ai.baseModel.weaponKey.GetKeyedModel<WeaponModel>()
                };
                weapon.SetupVars();
                SetWeapon(weapon);
            }
        }

        /// <summary>
        /// Puts the weapon's views in the hands and rebuilds the arts controller for its art.
        /// </summary>
        public void SetWeapon(WeaponLiveModel model) {
            WeaponLiveModel = model;
            WeaponView.Clear();
            WeaponView.Init(model);
            var arts = ArtsController;
            arts.Clear();
            arts.Setup(model.Arts);
            HeroAi?.OnWeaponChanged(model);
        }

        protected override void DoUpdateTime(float delta_sec) {
            base.DoUpdateTime(delta_sec);
            if (lookOverrideLeft > 0f) {
                lookOverrideLeft -= delta_sec;
            }
        }

        public void StartSpawnDashDust() {
            this.SafeStartCoroutine(ref routineDashDust, CO_SpawnDashDust());
        }

        IEnumerator CO_SpawnDashDust() {
            float elapsed = 0f;
            while (true) {
                yield return null;
                if (dustSpawnDelay <= 0f) {
                    elapsed = 0f;
                    continue;
                }
                elapsed += ActorDeltaTime;
                if (elapsed >= dustSpawnDelay) {
                    elapsed = 0f;
                    Fx.SpawnResource(kDASH_DUST_FX, WorldPosition2D);
                }
            }
        }

        #region -- Arts callbacks --
        public void OnArtsWillBegin() {
            WeaponActorAi?.OnArtsWillBegin();
        }

        /// <summary>
        /// While the art's action plays the actor keeps facing where it strikes; the end motion
        /// frees the look again.
        /// </summary>
        public void OnArtsActionState() {
            lookOverrideLeft = float.PositiveInfinity;
        }

        public void OnArtsEndMotionState() {
            StopLookOverride();
        }

        public void OnMeleeHitDispatched(IHitObject hit) {
            HeroAi?.OnMeleeHitDispatched(hit);
        }

        public void OnRangeHitDispatched(IHitObject hit) {
            HeroAi?.OnRangeHitDispatched(hit);
        }
        #endregion

        #region -- Action trigger --
        /// <summary>
        /// The body (the one collider on this rigidbody; the sensors have their own) entering a
        /// station's trigger makes it the hero's active action trigger; leaving clears it if still active.
        /// </summary>
        void OnTriggerEnter2D(Collider2D c) {
            var trigger = c.GetComponent<IActionTrigger>();
            if (trigger != null && HeroAi != null) {
                HeroAi.ActiveActionTrigger = trigger;
            }
        }

        void OnTriggerExit2D(Collider2D c) {
            if (HeroAi != null && HeroAi.ActiveActionTrigger == c.GetComponent<IActionTrigger>()) {
                HeroAi.ActiveActionTrigger = null;
            }
        }
        #endregion

        /// <summary>
        /// Begins at the body centre. Flag 2 strikes straight ahead and flag 5 along the aim of the
        /// weapon view; the others strike toward the target (the hero's targeting target, else the
        /// AI's) and straight ahead when there is none.
        /// </summary>
        public void GetActionDirectionAndPoint(int flag, ref ActionPointInfo result) {
            result.beginPoint = BodyCenterPosition;
            BattleEntity target = null;
            if (flag != 2 && flag != 5) {
                target = TargetingController != null && TargetingController.Target != null ? TargetingController.Target : AiBoard.Target;
            }
            if (target != null && target.IsValidTarget(false)) {
                result.targetPoint = target.GetTargetingPosition();
                result.direction = (result.targetPoint - result.beginPoint).normalized;
                return;
            }
            result.direction = flag == 5 && WeaponView != null ? WeaponView.Direction : LookDirection;
            result.targetPoint = result.beginPoint + result.direction;
        }

        protected override void DoClose() {
            this.SafeStopCoroutine(ref routineDashDust);
            WeaponLiveModel = null;
            WeaponView = null;
            BuffOwner = null;
            WeaponRunner = null;
            Indicator = null;
            fsmOwner = null;
            base.DoClose();
        }
    }
}
