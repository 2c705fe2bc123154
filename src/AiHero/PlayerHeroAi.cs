/*
 * Runs the player hero's behaviour in battle: it drives input, stamina, dodging, guarding, weapon
 * endurance, SP and skill gauge, collision attacks, followers and potions for the WeaponActor it
 * is bound to. Awake builds the input, aiming and shooting-mode helpers, and Init (called from
 * OnRun) binds them to the actor, hooks its HP events and registers the AI as the HP unit's damage
 * filter and evasion source. OnTick advances input, stamina regen scaling, endurance, follower
 * formation and the skill gauge each frame. When a battle run exists, Init restores HP, SP, gauge,
 * potions, endurance and the equipped weapon from BattleHeroContext. DoClose unhooks everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Evnonex.AiHero
{
    public class PlayerHeroAi : ActorAI, IWeaponActorAI, IDamageFilter, IEvasionable
    {
        public enum ShootingModes
        {
            ON,
            OFF
        }

        /// <summary>
        /// Holds the most recent bounce hit (target, contact point, normal, facing); OnCollisionHit
        /// and OnCollisionAttack read its normal, and LateUpdate drops the target once it is closed
        /// or inactive.
        /// </summary>
        public CollisionContext lastCollisionContext = new CollisionContext();

        /// <summary>
        /// Single live instance: Awake destroys any earlier one and takes its place, and DoClose
        /// clears it only if it still points to this object.
        /// </summary>
        private static PlayerHeroAi shared;

        public static PlayerHeroAi Shared
        {
            get { return shared; }
        }

        public WeaponActor WActor { get; protected set; }
        public PlayerHeroInputController InputController { get; protected set; }

        public HeroAttachUI AttachedUi { get; protected set; }

        public WeaponActor WeaponActor => WActor;
        public HeroLiveModel LiveModel => WActor.LiveModel as HeroLiveModel;
        public ArtsMovingModel MovingModel => WActor.ArtsModel.moving;
        public HeroMovingUnit HeroMovingUnit => WActor.CachedMovingUnit as HeroMovingUnit;

        protected WeaponArtsController artsController;
        protected HeroAimingController aimingController;
        protected HeroWeaponEnduranceManager weaponEnduranceManager;

        /// <summary>
        /// Stamina regen scale claim; OnTick sets it to 0.5 while charging and to 1 otherwise.
        /// </summary>
        private CoValue<float>.Token staminaRegenScaleToken;
        private CoBool.Token enableStaminaRegenToken;
        private Vector2 prevWorldPosition;
        /// <summary>
        /// Time.time before which TryEvasionAction refuses a new dodge.
        /// </summary>
        private float evasionEnableTime;

        public LinkedList<ServantAI> Followers { get; protected set; } = new LinkedList<ServantAI>();
        /// <summary>
        /// Per-follower offsets for the shooting formation; an empty list means serial follow mode,
        /// and UpdateFollowerFormation then does nothing.
        /// </summary>
        private List<Vector2> formations = new List<Vector2>(3);

        protected override void Awake()
        {
            base.Awake();

            if (shared != null) shared.Destroy();
            shared = this;

            InputController = new PlayerHeroInputController(this);
            aimingController = new HeroAimingController(this);
            AttachedUi = transform.GetChild("UICanvas").GetComponent<HeroAttachUI>();

            ShootingMode = new BasicFSM<PlayerHeroAi, ShootingModes>(this, ShootingModes.OFF);
            ShootingMode.SetOnChanged(ShootingMode_Changed);
        }

        private void Start()
        {
            PlayerUi.GetOrCreate().Init(this.WeaponActor);
            DirectionIndicator.GetOrCreate().Link(this);

            InventoryUI.GetOrCreate();
        }

        protected override void DoClose()
        {
            if (shared == this) shared = null;

            // A closed AI no longer guards or dodges for the hit point unit Init handed it to.
            if (WActor != null && WActor.Hp != null)
            {
                WActor.Hp.DamageFilter = null;
                WActor.Hp.CachedEvasionable = null;
            }

            // Hero context is destroyed only outside a raid run.
            if (RaidRunContext.Shared == null) BattleHeroContext.Destroy();

            CloseSpHandler();

            handleDying.Invalidate();

            DestroyFollowers();

            weaponEnduranceManager?.Close();
            aimingController?.Close();

            InputController?.Close();
            InputController = null;

            AttachedUi = null;

            ShootingMode?.Close();
            ShootingMode = null;

            base.DoClose();
        }

        public void Clear()
        {
            // Drops every scheduled coroutine owned by this AI (dying, zoom-out). After Clear,
            // WActor is null, so Init must run again before the AI ticks.
            Scheduler.RemoveScheduleWithOwner(this);

            staminaRegenScaleToken?.Release();
            staminaRegenScaleToken = null;

            enableStaminaRegenToken?.Release();
            enableStaminaRegenToken = null;

            this.InputController.Clear();

            this.WActor = null;
            this.artsController = null;
        }

        public void Init()
        {
            this.WActor = this.Actor as WeaponActor;
            this.artsController = this.WActor.ArtsController;
            // Set slightly off the current position so the stored history starts out different
            // from where the hero stands.
            this.prevWorldPosition = this.WorldPosition2D + Vector2.up * 0.01f;

            // Releasing before claiming keeps a repeated Init from leaving an earlier stamina
            // claim active.
            staminaRegenScaleToken?.Release();
            staminaRegenScaleToken = Actor.Stamina.regen.ClaimToken(1);

            enableStaminaRegenToken?.Release();
            enableStaminaRegenToken = Actor.Stamina.enableRegen.ClaimToken(true);

            // Removing before adding keeps a handler from being attached twice when Init runs
            // again on the same unit.
            this.HeroMovingUnit.EvasionState.Changed -= Handle_EvasionStateChanged;
            this.HeroMovingUnit.EvasionState.Changed += Handle_EvasionStateChanged;

            this.InputController.Init();
            this.InputController.CurrentActionInput.Changed += ActionInput_Changed;
            this.InputController.DidDispatchInput += InputController_DidDispatchInput;

            this.weaponEnduranceManager = new HeroWeaponEnduranceManager();
            this.weaponEnduranceManager.Init(LiveModel);

            WActor.Hp.Died -= HpOnDied;
            WActor.Hp.Died += HpOnDied;

            WActor.Hp.DamagedWithHit -= HpOnDamaged;
            WActor.Hp.DamagedWithHit += HpOnDamaged;

            // The AI is added after HpUnit's Awake looked these up, so it hands itself over here.
            WActor.Hp.DamageFilter = this;
            WActor.Hp.CachedEvasionable = this;

            InitSpHandler();

            this.damageImuneTime = 0;

            // Inside a battle run the hero carries state over from the previous stage: HP, SP,
            // skill gauge, potions, per-weapon endurance and the active weapon index. Outside one
            // a fresh context is created.
            if (BattleRunComposer.Shared != null)
            {
                var prevContext = BattleHeroContext.Shared;

                this.WActor.Hp.HpCurrent = prevContext.CurrentHp;
                this.LiveModel.SpCurrent = prevContext.CurrentSp;
                this.LiveModel.SkillCurrent = prevContext.CurrentSkillGauge;

                this.PotionCount = prevContext.CurrentPotionNum;

                // 무기 내구도 복사
                foreach (var it in LiveModel.equippedWeapons)
                {
                    // Endurance is looked up by the weapon's database key; a weapon with no saved
                    // entry starts at full endurance.
                    if (prevContext.CurrentEnduranceMap.TryGetValue(it.instanceModel.GetDbKey(), out float endurance)) it.CurrentEndurance = endurance;
                    else it.CurrentEndurance = it.MaxEndurance;
                }

                // 마지막 무기 장착
                SetActiveWeapon(prevContext.CurrentWeaponIndex);
            }
            else
            {
                BattleHeroContext.Create();
            }
        }

        protected override void OnRun()
        {
            // Init comes first because it binds WActor, which everything later in the run
            // dereferences.
            Init();
            base.OnRun();
            this.WActor.StartSpawnDashDust();
        }

        protected override void OnTick(float delta)
        {
            base.OnTick(delta);

            if (!this.WActor.Hp.IsDead)
            {
                InputController.UpdateTime(delta);

                // 기모으기(충전) 동안 스태미나 회복량 감소.
                staminaRegenScaleToken.Value = Actor.Stamina.current > 0 && InputController.IsCharging ? 0.5f : 1;

                this.weaponEnduranceManager.UpdateTime(delta);
            }


            UpdateFollowerFormation(delta);

            // Skill gauge rises 1 per second while running, even after death; AddSkillGauge
            // ignores it during the skill cooldown.
            AddSkillGauge(1.0f * delta);
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected virtual void LateUpdate()
        {
            if (!this.IsRunning) return;
            UpdateHistory();
            if (this.lastCollisionContext.target != null)
            {
                // A stale collision target is cleared once it is closed or its object is
                // deactivated.
                if (this.lastCollisionContext.target.IsClosed || !this.lastCollisionContext.target.GetActiveSelf()) this.lastCollisionContext.target = null;
            }
        }


        protected void UpdateHistory()
        {
            var current = WorldPosition2D;

            if (!this.prevWorldPosition.IsApproximatelyEqual(current))
            {
                this.prevWorldPosition = current;
            }
        }
        #region @@@@@ FixedUpdate @@@@@

        protected virtual void FixedUpdate()
        {
            if (!this.IsRunning) return;
        }

        #endregion

        // 회피
        public bool TryEvasionAction(Vector2 dir)
        {
            var currentTime = Time.time;
            // Example: a dodge at time 10 with evasionCooltime 0.8 blocks the next one until 10.8.
            if (this.evasionEnableTime > currentTime) return false;
            // TryPayEvasionCost returns true whatever the stamina payment reports, so the cooldown
            // is the only gate here.
            if (!this.TryPayEvasionCost()) return false;
            this.evasionEnableTime = currentTime + this.MovingModel.evasionCooltime;
            this.HeroMovingUnit.StartEvasionRoutine(dir);
            return true;
        }

        private void OnCollisionEnter2D(Collision2D col)
        {
            var vel = col.relativeVelocity;
            // A bounce happens only when the relative speed reaches the configured threshold and
            // the moving unit is in its evasion arts state.
            bool isBounceableState = vel.magnitude >= Config.settings.collisionVelocityThreshold && this.HeroMovingUnit.IsEvasionArtsState;
            var hitpos = col.ContactCenter(out Vector2 normal);

            var target = col.collider.GetHpUnit();
            // Colliders with no HP unit count as terrain: a fast dodge into them spawns bounce fx
            // and calls OnHitTerrain.
            if (target == null)
            {
                if (isBounceableState)
                {
                    Fx.SpawnBounce(hitpos);
                    OnHitTerrain();
                }
                return;
            }

            var targetinfo = target.entityInfo;
            // Hero-side units are never bounced off or hit.
            if (targetinfo.side.IsMatch(BattleSideFlags.HERO_SIDE)) return;

            if (!isBounceableState) return;

            // The context is filled before Bounce and before the attack, since both OnCollisionHit
            // and the monster roll read lastCollisionContext.normal.
            this.lastCollisionContext.target = target;
            this.lastCollisionContext.center = hitpos;
            this.lastCollisionContext.normal = normal;
            this.lastCollisionContext.direction = WActor.WeaponView.Direction;

            string.Format("normal:{0}", normal).DLog();
            WActor.CachedMovingUnit.Bounce(normal);

            if (IsCollisionAttackableState)
            {
                OnCollisionAttack(target, hitpos);
            }
        }

        private void OnCollisionExit2D(Collision2D col)
        {
        }

        public event Action<HpUnit, Vector2> DidCollisionAttack;
        public virtual bool IsCollisionAttackableState
        {
            get
            {
                // A collision deals damage only while the actor is alive and no weapon arts are
                // running.
                return !this.WActor.IsDead && !artsController.IsRunning;
            }
        }
        protected virtual void OnCollisionAttack(HpUnit target, Vector2 hitpos)
        {
            this.DidCollisionAttack?.Invoke(target, hitpos);

            // Hitting something ends the dodge right away.
            this.HeroMovingUnit.StopEvasionRoutine();

            OnCollisionHit(target, hitpos);

            VCameraShake.Shared?.Shake(VCameraShake.ShakeTypes.LIGHT);

            if (target.entityInfo.IsMonsterSide && target.entityInfo.IsCharacter)
            {
                MasterAudio.PlaySoundAndForget("Blow");
                var monster = target.CachedActor?.GetComponent<MonsterUnit>();
                var impulsePower = LiveModel.CollisionImpulsPower;
                // The monster is pushed opposite the contact normal, scaled by the hero's
                // collision impulse power; only a successful roll triggers the camera zoom-out.
                if (monster != null && monster.TryRolling(impulsePower * -lastCollisionContext.normal, false))
                {
                    // Started through the stored handle, which CO_CollisionZoomout invalidates
                    // when it finishes.
                    CO_CollisionZoomout(2.5f).StartSchedulerUpdate(ref this.handleCollisionZoomout);
                }
            }
        }

        private IEnumerator CO_CollisionZoomout(float duration)
        {
            var zoom = BattleStage.Shared.BattleCamera.ShouldZoomOut.ClaimToken(true);
            // Unscaled wait, so slow motion or pause does not stretch the 2.5 second zoom-out.
            yield return ScheduleExtension.WaitUnscaledSec(duration);
            zoom.Release();
            this.handleCollisionZoomout.Invalidate();
        }

        protected virtual void OnCollisionHit(HpUnit target, Vector2 hitpos)
        {
            var direction = -this.lastCollisionContext.normal;

            // Damage comes from a pool and goes back right after Apply; the reference is not kept.
            var damage = Damage.Claim();
            damage.Attacker = WActor;
            damage.type = DamageTypes.PHYSICAL;
            // Example: AttackPower 50 gives 15 physical damage, with a stun and slip effect,
            // pushed along the negated contact normal.
            damage.amount = WActor.LiveModel.AttackPower * 0.3f;
            damage.AddEffect(WorldEffect.Claim(stunned: true, slip: true));
            damage.direction = direction;

            damage.Apply(target, hitpos);

            Damage.Release(ref damage);
        }

        /// <summary>
        /// Impulse per push grade, looked up by the enum's integer value: grade 0 gives 30 and
        /// grade 2 gives 15. A value outside 0–4 throws.
        /// </summary>
        private static readonly float[] kCOLLISION_IMPULSE = new float[] { 30, 20, 15, 10, 5 };

        public float GetCollisionImpulse(GeneralGrades push_grade)
        {
            return kCOLLISION_IMPULSE[(int)push_grade];
        }


        protected virtual void OnHitTerrain()
        {

        }


        protected void Handle_EvasionStateChanged(HeroMovingUnit sender, HeroMovingUnit.EvasionStates oldvalue, HeroMovingUnit.EvasionStates newvalue)
        {
            switch (newvalue)
            {
                case HeroMovingUnit.EvasionStates.ACTIVE:
                    // Starting a dodge lets the aiming controller react to the evasion.
                    this.aimingController.HandleEvasion();
                    break;
                case HeroMovingUnit.EvasionStates.INACTIVE:

                    break;
            }
        }

        // 회피 가능한지 체크 후 비용 치르기
        protected bool TryPayEvasionCost()
        {
            // The stamina cost is charged, but its result is not used.
            this.Actor.Stamina.TryPayCost(this.MovingModel.evasionCost);
            return true;
        }

        #region @@@@@ 공격모션 지속시간 동안 연결 가능 @@@@@   

        private void ActionInput_Changed(PlayerHeroInputController input, ComboInputTypes oldvalue, ComboInputTypes newvalue)
        {
            // Leaving a charge returns followers to serial following; the new input value selects
            // nothing here.
            switch (oldvalue)
            {
                case ComboInputTypes.CHARGE:
                    ServantSerialFollowMode();
                    break;
            }

            switch (newvalue)
            {
                case ComboInputTypes.NONE:
                    break;

                case ComboInputTypes.SHORT:
                    break;

                case ComboInputTypes.LONG:
                    break;

                case ComboInputTypes.CHARGE:
                    break;
            }
        }

        static readonly AssetPath pathGuardFx = new AssetPath("@Fx/guard+fx");


        #endregion

        #region @@@@@ 무기 별 사격방식이 다름 @@@@@

        private void InputController_DidDispatchInput(InputInfo input)
        {
            if (input.chargeLevel < 1)
                return; // 최소 충전 단계 가드
        }

        #endregion



        // 시리얼 팔로이어
        public void AddServant(ServantUnit s)
        {
            var actor = s.Actor;

            // Followers form a chain: the first follows the hero and each later one follows the
            // one added before it. The index is the follower count before this servant is added.
            actor.FollowTarget = this.Followers.Count == 0 ? this.Actor : this.Followers.Last.Value.Actor;
            actor.FollowingContext.index = this.Followers.Count;
            // The servant is placed on its follow target's following position so it does not start
            // away from the chain.
            actor.WorldPosition2D = actor.FollowTarget.FollowingWorldPosition;

            this.Followers.AddLast(s.ServantAi);
            s.OnHeroFollowBegan(this);
        }

        void DestroyFollowers()
        {
            foreach (var s in Followers)
            {
                // Each servant is torn down in its own try, so an exception from one is dropped
                // and the loop goes on to the rest.
                try
                {
                    s.Servant.OnHeroFollowEnded(this);

                    s.Close();
                    UnityEngine.Object.Destroy(s.gameObject);
                }
                catch (Exception)
                {
                }
            }

            Followers?.Clear();
        }

        void ServantSerialFollowMode()
        {
            this.formations.Clear();
            // Clearing formations also stops the per-tick formation update.
            this.Followers.ForEach(ai => ai.Actor.Formation(false));
        }

        void ServantShootingFormation()
        {
            const float kBASE_DISTANCE_RATE = 1.3f;

            this.formations.Clear();

            // Example: three followers with followDistance 1 give offset 1.3 and left 1.3, so
            // offsets are (-colMid, -1.3), (-colMid, 0) and (-colMid, 1.3), a line centred behind
            // the body. One follower sits at y 0.
            var colMid = WActor.BodyRadius * 2.5f;
            var count = this.Followers.Count;
            var offset = Config.settings.followDistance * kBASE_DISTANCE_RATE;
            var left = count > 1 ? offset * (count - 1) * 0.5f : 0;

            for (int i = 0; i < count; i++)
            {
                var pos = new Vector2(-colMid, i * offset - left);
                this.formations.Add(pos);
            }
            // Applied at once with zero delta so followers take their places without waiting a
            // tick.
            UpdateFollowerFormation(0);
        }

        void UpdateFollowerFormation(float delta)
        {
            if (this.formations.Count == 0) return;

            var angle = WActor.WeaponView.Direction.ToDegree();
            var center = this.WActor.BodyCenterPosition;

            // Each offset is moved to the body centre and then turned around it by the weapon's
            // facing angle, so the formation follows the aim. Followers and formations are matched
            // by index.
            Followers.ForEach((ai, index) =>
            {
                ai.Actor.FormationPosition = formations[index] + center;
                ai.Actor.FormationPosition = ai.Actor.FormationPosition.RotateAround(angle, center);
                ai.Actor.Formation(true);
            });
        }

        public BasicFSM<PlayerHeroAi, ShootingModes> ShootingMode { get; protected set; }

        public event Action<PlayerHeroAi> DidGuard;

        private void ShootingMode_Changed(PlayerHeroAi sender, ShootingModes oldvalue, ShootingModes newvalue)
        {
            switch (newvalue)
            {
                // ON starts aiming, builds the formation, then lets followers shoot; OFF runs the
                // steps in reverse order.
                case ShootingModes.ON:
                    aimingController.Run();
                    this.ServantShootingFormation();
                    this.Followers.ForEach(s => s.StartShooting());
                    break;

                case ShootingModes.OFF:
                    this.Followers.ForEach(s => s.StopShooting());
                    aimingController.Stop();
                    this.ServantSerialFollowMode();
                    break;
            }
        }

        public float FilteringDamage(float damage)
        {
            if (this.InputController.IsGuarding)
            {
                // The guard cost depends on the current weapon's guard grade; damage is reduced
                // only if stamina pays it.
                var cost = WeaponActor.GetGuardCost(this.WActor.WeaponLiveModel.GuardGrade);

                if (this.WActor.Stamina.TryPayCostLimitOne(cost)) // 가드
                {
                    Fx.Spawn(pathGuardFx, this.WActor.BodyCenterPosition + this.WActor.LookDirection * (this.WActor.BodyRadius * 1.5f));
                    DidGuard?.Invoke(this);

                    this.WActor.ArtsController.PlayGuardMotion();

                    // DamageCut is a percent: 100 damage with a cut of 40 becomes 60, and any cut
                    // of 100 or more gives 0.
                    damage = Math.Max(0, damage * (1 - this.WActor.WeaponLiveModel.DamageCut * 0.01f));

                    // 가드 피해 처리 이벤트
                    this.WActor.HeroBuffOwner.OnGuardDamage(ref damage);
                    return damage;
                }
            }
            return damage;
        }

        public bool IsGuarding => this.InputController.IsGuarding;

        public Vector2 GetRangeFireDirection(Vector2 dir)
        {
            return aimingController.GetFireDirection(dir);
        }

        public bool TestEvasion(Damage damage, Collider2D part)
        {
            bool IsImune()
            {
                return Time.time < this.damageImuneTime;
            }

            // A hit misses during the post-damage immunity window set by HpOnDamaged, or while a
            // dodge is active.
            return IsImune() || this.HeroMovingUnit.EvasionState.Value == HeroMovingUnit.EvasionStates.ACTIVE;
        }

        public void OnArtsWillBegin()
        {
            // Starting weapon arts cancels any running dodge.
            this.HeroMovingUnit.StopEvasionRoutine();
        }

        #region @@@@@ 내구도 @@@@@

        public void StopEnduranceRecover()
        {
            this.weaponEnduranceManager.EnableRecover = false;
        }

        public void SetActiveWeapon(int index)
        {
            // Out-of-range indices snap to the ends: index 5 with three weapons equipped selects
            // index 2.
            index = Mathf.Clamp(index, 0, this.LiveModel.equippedWeapons.Count - 1);
            this.LiveModel.currentWeaponIndex = index;
            this.weaponEnduranceManager.SetActive(index);
            this.WeaponActor.SetWeapon(this.LiveModel.equippedWeapons[index]);
        }

        #endregion

        #region @@@@ 프로젝션 측정 시간을 위한 대미지 체크용 @@@@
        public void OnMeleeHitDispatched(IHitObject hit)
        {
            // Melee and ranged hits wear the active weapon the same way; the null check covers
            // hits before Init creates the manager.
            this.weaponEnduranceManager?.DecreaseEndurance();
        }

        public void OnRangeHitDispatched(IHitObject hit)
        {
            this.weaponEnduranceManager?.DecreaseEndurance();
        }
        #endregion

        #region @@@@@@ Sp @@@@@@

        void InitSpHandler()
        {
            // DamageResolver is shared across the battle, so the handler is removed before being
            // added to avoid running twice after a repeated Init.
            DamageResolver.Shared.Damaged -= DamageResolver_Damaged;
            DamageResolver.Shared.Damaged += DamageResolver_Damaged;
        }

        void CloseSpHandler()
        {
            DamageResolver.Shared.Damaged -= DamageResolver_Damaged;
        }

        /// <summary>
        /// Runs for every positive damage the resolver reports, without checking the attacker.
        /// Damage to a monster-side target gives 2 SP (scaled) and 2 gauge, damage to a hero
        /// character gives 5 and 5.
        /// </summary>
        private void DamageResolver_Damaged(HitContext hit, float amount)
        {
            if (amount <= 0) return;

            if (hit.target.entityInfo.IsMonsterSide)
            {
                this.AddSp(2 * LiveModel.SpGainScale);
                this.AddSkillGauge(2);
                // Raid score adds 5 percent of monster damage, truncated: 130 damage adds 6
                // points. Damage to a hero character adds the full amount.
                if (RaidRunContext.Shared != null) RaidRunContext.Shared.Score += (int)(amount * 0.05f);
            }
            else if (hit.target.entityInfo.IsHeroCharacter)
            {
                this.AddSp(5 * LiveModel.SpGainScale);
                this.AddSkillGauge(5);
                if (RaidRunContext.Shared != null) RaidRunContext.Shared.Score += (int)amount;
            }
        }

        public void AddSp(float amount)
        {
            // Example: SP 95 of 100 plus 10 clamps to 100.
            LiveModel.SpCurrent = Mathf.Clamp(LiveModel.SpCurrent + amount, 0, LiveModel.SpMax);
        }

        public bool TryUseSp(float amount)
        {
            // Spends nothing unless the full amount is available.
            if (LiveModel.SpCurrent >= amount)
            {
                LiveModel.SpCurrent -= amount;
                return true;
            }
            return false;
        }
        #endregion

        #region @@@@@ 스킬 사용 ︎⚔︎ @@@@@
        const float kSKILL_COOLTIME = 5.0f;
        float skillCooltime;
        /// <summary>
        /// True for 5 seconds after RunSkill; during that time AddSkillGauge ignores all gains.
        /// </summary>
        public bool IsSkillCooltime => this.skillCooltime > Time.time;
        public void AddSkillGauge(float amount)
        {
            if (this.IsSkillCooltime) return;
            LiveModel.SkillCurrent = Mathf.Clamp(LiveModel.SkillCurrent + amount, 0, LiveModel.SkillMax);
        }

        public bool IsUseableSkillGauge
        {
            get
            {
                return LiveModel.SkillCurrent >= LiveModel.SkillMax;
            }
        }

        public void RunSkill()
        {
            // The cooldown starts and the gauge empties before the skill runs, so gains made while
            // it executes are ignored.
            this.skillCooltime = Time.time + kSKILL_COOLTIME;
            LiveModel.SkillCurrent = 0;
            var skillmodel = this.LiveModel.baseModel.spSkillModelProxy.Value;
            // A new runner handler is created for each use, bound to the actor and the skill
            // model, then executed.
            var handler = skillmodel.runner.New();
            handler.Init(this.WActor, skillmodel);
            handler.Execute();
            MasterAudio.PlaySoundAndForget("Holy");
        }
        #endregion

        #region @@@@@@ dying @@@@@@
        /// <summary>
        /// Time.time until which TestEvasion treats the hero as immune; Init resets it to 0.
        /// </summary>
        protected float damageImuneTime = 0;
        private Scheduler.UpdateHandle handleDying, handleCollisionZoomout;

        private void HpOnDied(HpUnit hp)
        {
            CO_Dying().StartSchedulerUpdate(ref this.handleDying);
        }

        private void HpOnDamaged(HpUnit hp, HitContext hit)
        {
            if (hit.damageAmount > 0)
            {
                // The immunity window is set before the vibration check, so turning vibration off
                // does not affect it.
                this.damageImuneTime = Time.time + Config.settings.damageImuneTime;

                if (VKGameSystem.Shared.userData.isOffVibration) return;

                Handheld.Vibrate();
            }
        }

        private IEnumerator CO_Dying()
        {
            // The run composer hears of the death first; then arts, weapon, hands and dodge stop
            // before the KO motion plays.
            if (BattleRunComposer.Shared != null)
            {
                BattleRunComposer.Shared.OnHeroDied();
            }

            WActor.ArtsController.Stop();
            WActor.WeaponView.Hide();
            WActor.WeaponView.HideHands();
            HeroMovingUnit.StopEvasionRoutine();
            yield return WActor.BodyMotion.PlayAndWaitFinish(ActorMotionTypes.KO, 1.0f);
        }
        #endregion

        #region @@@@@@ weapon death status @@@@@@

        public void OnWeaponBroken()
        {
            Fx.SpawnResource("Fx/broken+fx", WActor.BodyCenterPosition);
            this.WActor.WeaponView.OnBroken();
            MasterAudio.PlaySoundAndForget("Crash");
        }

        public void OnWeaponRecovered()
        {
            this.WActor.WeaponView.OnRecovered();
        }

        public void OnWeaponChanged(WeaponLiveModel lmodel)
        {
            // Switching to a weapon with broken endurance plays the break effects; any other state
            // restores the weapon view.
            if (lmodel.EnduranceState.Value == WeaponEnduranceStates.BREAK)
            {
                this.OnWeaponBroken();
            }
            else
            {
                this.OnWeaponRecovered();
            }
        }
        #endregion

        #region @@@@@@ ActionTrigger @@@@@@
        IActionTrigger activeActionTrigger;
        public IActionTrigger ActiveActionTrigger
        {
            get { return activeActionTrigger; }
            set
            {
                // Assigning the same trigger does nothing; otherwise the old trigger is exited
                // before the new one is entered.
                if (this.activeActionTrigger == value) return;
                this.activeActionTrigger?.OnExitActionTrigger();
                this.activeActionTrigger = value;
                this.activeActionTrigger?.OnEnterActionTrigger();
            }
        }

        public bool TryPerformTriggerAction()
        {
            if (this.ActiveActionTrigger != null)
            {
                ActiveActionTrigger.OnPerformActionTrigger();
                return true;
            }
            return false;
        }
        #endregion

        #region @@@@@@ potion @@@@@@

        public int PotionCount { get; protected set; }

        public void AddPotion(int amount)
        {
            this.PotionCount += amount;
        }

        /// <summary>
        /// Only decrements the count; healing is a separate call to OnConsumePotion.
        /// </summary>
        public bool TryConsumePotion()
        {
            if (this.PotionCount > 0)
            {
                this.PotionCount--;
                return true;
            }
            return false;
        }

        public void OnConsumePotion()
        {
            // Heals a fraction of max HP: potionPower 0.3 with HpMax 200 heals 60.
            var amount = VKGameSystem.Shared.userData.potionPower * this.LiveModel.HpMax;
            this.WActor.Hp.Heal(amount);
            MasterAudio.PlaySoundAndForget("PotionDrink");
        }

        #endregion
    }
}
