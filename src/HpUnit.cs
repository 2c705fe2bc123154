/*
 * Tracks a battle unit's health: max and current HP, per-frame regeneration, filtered damage,
 * healing, death and revival, plus a fading hit flash on an optional view. Damage flows from
 * Damage(HitContext) through the damage and resist filters into InternalDamage, which lowers
 * HpCurrent, raises Damaged and restarts the flash coroutine. Death is not decided there:
 * UpdateHp, run from LateUpdate or Kill, switches the state machine to DEAD and raises Died. Awake
 * builds the state machine and caches sibling components, Init must run before use, and Clear
 * resets the init flag and drops every subscriber. The file also holds side/entity flag masks, a
 * target record, a poolable unit list and collider lookup, distance and line-of-sight helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Evnonex
{
	public class HpUnit : BattleEntity, IClearInit
	{
        /// <summary>
        /// Holds LIVING or DEAD; its change handler clears the flash whenever the state returns to
        /// LIVING.
        /// </summary>
        public BasicFSM<HpUnit, HpUnitStates> State { get; protected set; }

		/// <summary>
		/// Found with GetComponentInParent in Awake, which also registers this unit as the actor's
		/// Hp; it supplies the delta time for regen and the head position for heal effects.
		/// </summary>
		public BattleActor CachedActor { get; protected set; }

		/// <summary>
		/// This and the three filters below come from the same GameObject in Awake; a null one
		/// simply skips its step in the damage path.
		/// </summary>
		public IEvasionable CachedEvasionable { get; set; }

		public IDamageFilter DamageFilter { get; set; }

        public IDamageResistFilter DamageResistFilter { get; set; }

        public IConditionDamageReceiver ConditionDamageReceiver { get; set; }

        public IFlashingView flashingView;

		public Color flashColor = Color.white;

		public float damageFlashingTime = 0.1f;

        [NonSerialized]
        [HideInInspector]
        public BattleActor killer;

        /// <summary>
        /// Copied from the hit's userData only on the hit that takes HP from above zero to zero or
        /// below, together with killer.
        /// </summary>
        public DamageUserData killerHitData;

        public event Action<HpUnit> Died;

		public event ChangedAction<HpUnit, float> HpMaxChanged;

		public event ChangedAction<HpUnit, float> HpCurrentChanged;

		protected float hpMax = 0f;

		protected float hpCurrent = 0f;

		[ShowInInspector]
		public float HpMax
		{
			get { return hpMax; }
			set
			{
                // Returns early on an effectively equal value, so HpMaxChanged is not raised for
                // it.
                if (Mathf.Approximately(hpMax, value)) return;

				var old = hpMax;
				// Floored at 1, so HpRatio never divides by zero; setting 0 stores 1.
				hpMax = Math.Max(1, value);
                if (HpMaxChanged != null)
				    HpMaxChanged(this, old, hpMax);
			}
		}

		[ShowInInspector]
		public float HpCurrent
		{
			get { return hpCurrent; }
			set
			{
				// There is no equality check, so HpCurrentChanged fires on every assignment, even
				// an unchanged one.
				var old = hpCurrent;
				// Floored at 0 but not capped at HpMax: 5 - 8 stores 0, while overheal or Revive
				// with a ratio above 1 can exceed the max.
				hpCurrent = Math.Max(0, value);
                if (HpCurrentChanged != null)
                    HpCurrentChanged(this, old, hpCurrent);
			}
		}

        UnityEngine.Coroutine routineFlashing;

		/// <summary>
		/// Sets max and current together without touching State or IsInitialized.
		/// </summary>
		public void ResetHp(float max, float regen = 0)
		{
			var new_value = max;

			HpMax = new_value;
			HpCurrent = new_value;
		}

		[ShowInInspector]
		public float HpRegen { get; set; }

		/// <summary>
		/// Stays finite because HpMax is at least 1, and can exceed 1 after an overheal.
		/// </summary>
		public float HpRatio { get { return HpCurrent / HpMax; } }

		public event Action<HpUnit, float> Damaged;

		public event Action<HpUnit, HitContext> DamagedWithHit;

		public bool IsDead { get { return State == HpUnitStates.DEAD; } }

		/// <summary>
		/// Becomes true as soon as HP reaches 0, before UpdateHp has switched State to DEAD, so
		/// IsDead can still be false for the rest of that frame.
		/// </summary>
		public bool ShouldDie { get { return HpCurrent <= 0f; } }

        #region -- EventMessages ------------

        protected override void Awake()
        {
            base.Awake();

            // Eases from 1 down to 0; CO_Flashing copies its value into the view's flash amount
            // each frame.
            this.flashing = new InterpolationFloat()
            {
                easingFunc = Interpolate.EaseInCirc,
                begin = 1f,
                end = 0f,
                value = 0f,
            };

            // Defaults that keep HpRatio defined before Init supplies real values.
            HpMax = 1f;
            HpCurrent = 1f;
            HpRegen = 0f;

			State = new BasicFSM<HpUnit, HpUnitStates>(this, HpUnitStates.LIVING);
			State.SetOnChanged(Handle_HpUnitStateChanged);

			CachedActor = GetComponentInParent<BattleActor>();

			if (CachedActor != null)
				CachedActor.Hp = this;

            CachedEvasionable = GetComponent<IEvasionable>();
			DamageFilter = GetComponent<IDamageFilter>();
			DamageResistFilter = GetComponent<IDamageResistFilter>();
			ConditionDamageReceiver = GetComponent<IConditionDamageReceiver>();
        }

		void Start()
		{
			var init_info = this.GetComponentInParent<IHpUnitInitializer>();

            if (init_info != null)
				return;
        }

        /// <summary>
        /// Clear runs first because it calls State.Clear() and needs State, which is nulled at the
        /// end.
        /// </summary>
        protected override void DoClose()
        {
            Clear();

            if (flashing != null)
				flashing.Close();

			flashing = null;
			CachedActor = null;
			CachedEvasionable = null;
			DamageFilter = null;
			DamageResistFilter = null;
			ConditionDamageReceiver = null;
            flashingView = null;

            if (State != null)
                State.Close();

            State = null;
        }

        /// <summary>
        /// Drops every subscriber, Healed included, so listeners must re-subscribe after a Clear.
        /// </summary>
        public override void ClearEvent()
        {
            base.ClearEvent();

            // Released.
            Died = null;
            Damaged = null;
            DamagedWithHit = null;
            Healed = null;

            HpCurrentChanged = null;
			HpMaxChanged = null;
        }

        #endregion

        /// <summary>
        /// Resets IsInitialized so the next Init runs again, and wipes the killer record; it needs
        /// State to be non-null, so it cannot run after DoClose.
        /// </summary>
        public void Clear()
		{
			IsInitialized = false;
            ClearEvent();
            ClearFlashing();

            killer = null;
            killerHitData.Clear();

            State.Clear();
		}

		/// <summary>
		/// HP is assigned even when the unit is already initialized, because Init returns early
		/// only after these two assignments.
		/// </summary>
		public void Init(float hpmax)
		{
			var new_value = hpmax;

			HpMax = new_value;
			HpCurrent = new_value;

			Init();
		}

		/// <summary>
		/// One-shot until Clear; it reads the flash time from Config, restarts the interpolation at
		/// 0, refills HP to HpMax and forces LIVING.
		/// </summary>
		public void Init()
		{
            if (IsInitialized)
                return;

            IsInitialized = true;

			damageFlashingTime = Config.settings.damageFlashTime;

            this.flashing.value = 0f;
            this.flashing.Reset(0f);
            
            HpCurrent = HpMax;

			State.Value = HpUnitStates.LIVING;
        }

		/// <summary>
		/// Only works on a dead unit; 0.5 × 200 max gives 100 HP. A ratio of 0 leaves it LIVING
		/// with 0 HP, so the next UpdateHp marks it DEAD and raises Died again.
		/// </summary>
		public void Revive(float ratio = 1f)
		{
			if (State != HpUnitStates.DEAD)
				return;
			
            HpCurrent = ratio * HpMax;
			State.Value = HpUnitStates.LIVING;
		}

		/// <summary>
		/// Runs UpdateHp immediately, so Died fires now instead of at LateUpdate; regen is skipped
		/// because HP is exactly 0.
		/// </summary>
		public void Kill()
		{
			if (State == HpUnitStates.LIVING)
			{
				HpCurrent = 0f;
				UpdateHp();
			}
		}

		void Handle_HpUnitStateChanged(HpUnit sender, HpUnitStates oldvalue, HpUnitStates newvalue)
		{
			switch (newvalue)
			{
			case HpUnitStates.LIVING:
				ClearFlashing();
				break;

			case HpUnitStates.DEAD:
                break;
			}
		}

        #region -- Flashing --

		/// <summary>
		/// Without a view nothing happens, and a non-positive duration just clears the flash.
		/// </summary>
		void StartFlashing(float duration)
		{
			if (flashingView == null)
				return;

			if (duration <= 0)
			{
				ClearFlashing();
				return;
			}

            // Restarts the fade with damageFlashingTime; a running coroutine is reused, so
            // repeated hits restart one fade instead of stacking coroutines.
            flashing.Reset(damageFlashingTime);

			if (routineFlashing == null)
				this.SafeStartCoroutine(ref routineFlashing, CO_Flashing());
		}

		/// <summary>
		/// Stops the fade and puts the view back to no flash with the configured color.
		/// </summary>
		void ClearFlashing()
		{
			this.SafeStopCoroutine(ref routineFlashing);

			if (flashingView != null)
			{
				flashingView.FlashAmount = 0f;
				flashingView.FlashColor = flashColor;
			}
		}

        InterpolationFloat flashing; 

        /// <summary>
        /// Jumps to full flash, then advances on Time.deltaTime, not actor time, until the
        /// interpolation finishes; nulling routineFlashing at the end lets the next hit start a new
        /// coroutine.
        /// </summary>
        IEnumerator CO_Flashing()
        {
            flashingView.FlashAmount = 1f;
            flashingView.FlashColor = flashColor;

            while (!flashing.IsFinished)
            {
                flashing.UpdateTime(Time.deltaTime);

                flashingView.FlashAmount = flashing.value;

                yield return null;
            }

            flashingView.FlashAmount = 0f;
			routineFlashing = null;
		}

        #endregion

        #region -- Update --

        void LateUpdate()
		{
			UpdateHp();
		}

		/// <summary>
		/// Regen scales with the actor's delta time when there is an actor: HpRegen 5 at 0.02 s
		/// adds 0.1 HP. It is not capped at HpMax.
		/// </summary>
		void UpdateHp()
		{
			if (State != HpUnitStates.LIVING)
				return;

			float regen = HpRegen * (CachedActor != null ? CachedActor.ActorDeltaTime : Time.deltaTime);

			// Regen is only applied to a unit above zero, so a unit brought to exactly zero still
			// dies in the death check below.
			if (regen > 0 && HpCurrent > 0)
				HpCurrent += regen;

			// Setting DEAD first means later calls return at the LIVING check, so Died fires once
			// per death.
			if (HpCurrent <= 0)
			{
				State.Value = HpUnitStates.DEAD;

                if (Died != null)
                    Died(this);
			}
		}

		#endregion

		#region -- Damage --

		/// <summary>
		/// Applies only the damage filter, not resistances, and returns the filtered amount even
		/// when it is zero or negative and HP is unchanged.
		/// </summary>
		public float Damage(float damage, bool use_flashing = true)
		{
            // 피해감소 적용
            if (DamageFilter != null)
                damage = DamageFilter.FilteringDamage(damage);

            InternalDamage(damage, use_flashing);

			// 최종 피해값 리턴
			return damage;
		}

		public float Damage(HitContext context)
		{
            // Captured before any damage so that only the killing blow records the killer.
            bool was_alive = !ShouldDie;

            context.finalDamage = Damage(context.type, context.damageAmount);

            // 조건피해 적용
            if (ConditionDamageReceiver != null)
            {
                var buf = context.conditionDamages;
                int count = buf.Count;
                for (int i = 0; i < count; ++i)
                {
                    var data = buf[i];
                    var receive_amount = ConditionDamageReceiver.ApplyConditionDamage(data.type, data.amount);
                }
            }

            // 효과 적용
            {
                // Effects run after the damage and condition damage, so they see the reduced HP.
                var buf = context.effects;
				int count = buf.Count;
                for (int i = 0; i < count; ++i)
                {
                    var effect = buf[i];
                    effect.ApplyDamageEffect(this);
                }
            }

            // Both checks use HP, not State, because the state changes only later in UpdateHp.
            if (was_alive && ShouldDie)
            {
                killer = context.attacker;
                killerHitData.CopyFrom(ref context.userData);
            }

            // Raised even when the filtered damage was zero and HP did not change.
            if (DamagedWithHit != null)
                DamagedWithHit(this, context);
                                         
            return context.finalDamage;
		}

        /// <summary>
        /// The damage filter runs before the resist filter, so resistance applies to the already
        /// reduced amount.
        /// </summary>
        float Damage(DamageTypes type, float damage, bool use_flasing = true)
        {
            // 피해감소 적용
            if (DamageFilter != null)
                damage = DamageFilter.FilteringDamage(damage);

            // 내성 적용
            if (DamageResistFilter != null)
            {
                damage = DamageResistFilter.FilteringDamage(type, damage);
            }

            InternalDamage(damage, use_flasing);

            // 최종 피해값 리턴
            return damage;
        }

        /// <summary>
        /// Amounts of zero or less are ignored, so a negative damage value never heals; Damaged and
        /// the flash happen only when HP actually drops.
        /// </summary>
        void InternalDamage(float damage, bool use_flashing)
        {
            if (damage <= 0) // 회복은 따로 처리
                return;

            HpCurrent -= damage;

            if (Damaged != null)
                Damaged(this, damage);

            if (use_flashing)
                StartFlashing(damageFlashingTime);
        }

        /// <summary>
        /// False whenever no IEvasionable was found on the GameObject.
        /// </summary>
        public bool TestEvasion(Damage damage, Collider2D part = null)
        {
			return CachedEvasionable != null && CachedEvasionable.TestEvasion(damage, part);
        }
		#endregion

		#region -- Heal --
		public event Action<HpUnit, float> Healed;

		/// <summary>
		/// Without over_heal the result is capped at HpMax: 90 of 100 plus 30 gives 100. There is
		/// no state check, so a dead unit gains HP but stays DEAD until Revive.
		/// </summary>
		public void Heal(float amount, bool over_heal = false, bool use_fx = false)
		{
            if (over_heal)
				HpCurrent += amount;
			else
				HpCurrent = Math.Min(HpMax, HpCurrent + amount);

			if (use_fx && CachedActor != null)
                Fx.SpawnHealFx(CachedActor.PositionHead.position);

			// Receives the requested amount, 30 in that example, not the 10 actually restored.
			if (Healed != null)
				Healed(this, amount);
		}

		#endregion
	}

    /// <summary>
    /// Pairs side flags with entity-kind flags; these act as masks when one entity is tested
    /// against another.
    /// </summary>
    [Serializable]
    public struct BattleEntityInfo : IEquatable<BattleEntityInfo>
    {
        [HideLabel]
        [EnumToggleButtons]
        [Title("Side", bold: false)]
        [SerializeField]
        public BattleSideFlags side;

        [HideLabel]
        [EnumToggleButtons]
        [Title("Entity", bold: false)]
        [SerializeField]
        public BattleEntityFlags flags;

        public void Set(BattleSideFlags side, BattleEntityFlags flags)
        {
            this.side = side;
            this.flags = flags;
        }

        /// <summary>
        /// Sides must share a bit, and kinds must be equal or share a bit; the equality branch lets
        /// two empty kind sets match.
        /// </summary>
        public bool IsMatch(BattleEntityInfo other)
        {
            return (side & other.side) != 0 && (flags == other.flags || (flags & other.flags) != 0);
        }

        /// <summary>
        /// The mask of what this entity attacks: characters and obstacles of every other side.
        /// </summary>
        public BattleEntityInfo GetAttackTargetEntity()
        {
            // A HERO_SIDE entity gets ALL minus HERO_SIDE, with the character and obstacle kinds.
            return new BattleEntityInfo() { side = BattleSideFlags.ALL & ~side, flags = BattleEntityFlags.CHARACTER | BattleEntityFlags.OBSTACLE };
        }

        public bool IsHeroCharacter
        {
            get
            {
                return (side & BattleSideFlags.HERO_SIDE) != 0 &&
                       (flags & BattleEntityFlags.CHARACTER) != 0;
            }
        }

        public bool IsHeroSide { get { return (side & BattleSideFlags.HERO_SIDE) != 0; } }
        public bool IsMonsterSide { get { return (side & BattleSideFlags.MONSTER_SIDE) != 0; } }
        public bool IsNeutralSide { get { return (side & BattleSideFlags.NEUTRAL_SIDE) != 0; } }
        public bool IsEnvironment { get { return (side & BattleSideFlags.ENVIRONMENT) != 0; } }

        public bool IsCharacter { get { return (flags & BattleEntityFlags.CHARACTER) != 0; } }
        public bool IsMeleeHit { get { return (flags & BattleEntityFlags.MELEE_HIT) != 0; } }
        public bool IsProjectile { get { return (flags & BattleEntityFlags.RANGE_HIT) != 0; } }
        public bool IsObstacle { get { return (flags & BattleEntityFlags.OBSTACLE) != 0; } }
        public bool IsTerrain { get { return (flags & BattleEntityFlags.TERRAIN) != 0; } }

        public static implicit operator BattleSideFlags(BattleEntityInfo info) { return info.side; }
        public static implicit operator BattleEntityFlags(BattleEntityInfo info) { return info.flags; }

        public bool Equals(BattleEntityInfo other)
        {
            return side == other.side && flags == other.flags;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(null, obj)) return false;
            return obj is BattleEntityInfo && Equals((BattleEntityInfo)obj);
        }

        public override int GetHashCode()
        {
            return 17 + 31 * side.GetHashCode()
                   + 31 * flags.GetHashCode();
        }
    }

    /// <summary>
    /// A target given either by an entity or, failing that, by a fixed position.
    /// </summary>
    public struct HpUnitTargetInfo : IEquatable<HpUnitTargetInfo>
    {
        public BattleEntity unit;
        public Vector2 position;
        public Collider2D collider;

        public HpUnit HpUnit { get { return unit as HpUnit; } }

        // 이미 파괴된 적 타겟당함.
        public bool IsInvalid { get { return unit == null || unit.IsClosed == true || collider == null; } }

        /// <summary>
        /// Needs a non-null collider; check IsInvalid first.
        /// </summary>
        public Vector2 GetClosestPoint(Vector2 from)
        {
            return collider.bounds.ClosestPoint(from);
        }

        public bool HasTarget { get { return unit != null; } }

        public Vector2 GetTargetPosition()
        {
            return HasTarget ? unit.GetTargetingPosition() : position;
        }

        /// <summary>
        /// Keeps position, so GetTargetPosition falls back to the last stored point.
        /// </summary>
        public void Clear()
        {
            unit = null;
            collider = null;
        }

        /// <summary>
        /// Compares only the unit, so two records for one unit with different colliders are equal.
        /// </summary>
        public bool Equals(HpUnitTargetInfo other)
        {
            return unit == other.unit;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is HpUnitTargetInfo))
                return false;

            var c = (HpUnitTargetInfo)obj;
            return Equals(c);
        }

        public override int GetHashCode()
        {
            return unit != null ? unit.GetHashCode() : 0;
        }
    }

    /// <summary>
    /// Wraps a reusable HpUnit list for a pool; Clear and Init need the list, so they must not run
    /// after Close nulls it.
    /// </summary>
    public class HpUnitBuffer : IPoolable, IClosable, IClearInit
    {
        public List<HpUnit> buffer { get; protected set; }

        public HpUnitBuffer(int capacity)
        {
            buffer = new List<HpUnit>(capacity);
        }

        public void Close()
        {
            buffer = null;
        }

        #region -- Clearables --

        public void Clear()
        {
            buffer.Clear();
        }

        public void Init()
        {
            if (buffer.Count > 0)
                buffer.Clear();
        }

        #endregion

        #region -- Poolable --

        public bool IsInPool { get; set; }

        public IPool LinkedPool { get; set; }

        #endregion
    }

    public static class HpUnitExtension
    {
        public static float Distance(this BattleEntity self, BattleActor other)
        {
            return (self.WorldPosition2D - other.WorldPosition2D).magnitude;
        }

        public static float Distance(this BattleEntity self, BattleEntity other)
        {
            return (self.WorldPosition2D - other.WorldPosition2D).magnitude;
        }

        // 이동가능한 적은 곧 HpUnit 이며, 중앙 몸통 위치를 참조할 일이 많아짐으로서, 그 좌표형식으로 반영한다.
        public static Vector2 GetTargetingPosition(this BattleEntity target)
        {
            var tg_hp = target as HpUnit;
            if (tg_hp == null)
                return target.WorldPosition2D;

            return tg_hp.CachedActor != null ? tg_hp.CachedActor.BodyCenterPosition : tg_hp.WorldPosition2D;
        }

        /// <summary>
        /// Shared across calls: an empty queue is refilled with 1024 small lists, so the fallback
        /// allocation after the refill is never reached.
        /// </summary>
        static Queue<List<BattleEntity>> poolEntities = new Queue<List<BattleEntity>>(20);

        static List<BattleEntity> ClaimEntityList()
        {
            if (poolEntities.Count == 0)
            {
                for (int i = 0; i < 1024; ++i)
                    poolEntities.Enqueue(new List<BattleEntity>(2));
            }

            return poolEntities.Count > 0 ? poolEntities.Dequeue() : new List<BattleEntity>(2);
        }

        static void ReleaseEntityList(List<BattleEntity> list)
        {
            list.Clear();
            poolEntities.Enqueue(list);
        }

        /// <summary>
        /// One shared scratch list, so GetEntity must not be reentered while its result is being
        /// collected.
        /// </summary>
        static List<BattleEntity> entityBuf = new List<BattleEntity>(1);

        /// <summary>
        /// Looks at the rigidbody's components first and then at the collider's own, returning the
        /// first BattleEntity found.
        /// </summary>
        public static BattleEntity GetEntity(this Collider2D c)
        {
            if (c == null)
                return null;
            
            var buf = entityBuf;
            buf.Clear();
         
            if (c.attachedRigidbody != null)
            {
                c.attachedRigidbody.GetComponents<BattleEntity>(buf);
                if (buf.Count > 0)
                    return buf[0];
            }

            c.GetComponents<BattleEntity>(buf);
            if (buf.Count > 0)
                return buf[0];

            return null;
        }

        /// <summary>
        /// Returns null unless the HpUnit's entity is a hero-side character whose actor is a
        /// WeaponActor.
        /// </summary>
        public static WeaponActor GetHeroActor(this Collider2D c)
        {
            if (c == null)
                return null;

            var hp = c.GetHpUnit();

            if (hp == null || hp.entityInfo.IsHeroCharacter == false)
                return null;

            return hp.CachedActor as WeaponActor;
        }

        /// <summary>
        /// Looks at the collider's own GameObject first and then at its attached rigidbody.
        /// </summary>
        public static HpUnit GetHpUnit(this Collider2D c)
        {
            if (c == null)
                return null;

            var unit = c.GetComponent<HpUnit>();
            if (unit == null)
                unit = c.attachedRigidbody?.GetComponent<HpUnit>();

            return unit;
        }

        /// <summary>
        /// Falls back to the component's own transform when GetChild1Depth finds nothing.
        /// </summary>
        public static Transform GetViewNode(this Component c)
        {
            var view = c.transform.GetChild1Depth("@VIEW");
            if (view == null)
                view = c.transform;

            return view;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a dead unit is rejected only when allow_dead is
        /// false; closed, inactive or non-HpUnit targets always fail.
        /// </summary>
        public static bool IsValidTarget(this BattleEntity target, bool allow_dead = true)
        {
            var tg_hp = target as HpUnit;
            if (tg_hp == null)
                return false;

            if (target.IsClosed || !target.GetActiveSelf() || allow_dead == false && tg_hp.IsDead)
                return false;

            return true;
        }

        /// <summary>
        /// Casts from the given point toward the target across their full distance on the terrain
        /// layer, and is true when nothing is hit.
        /// </summary>
        public static bool TestNoTerrainBetween(this BattleEntity target, Vector2 from)
        {
            var delta = target.WorldPosition2D - from;
            var dist = delta.magnitude;
            var dir = delta.normalized;

            return Physics2D.Raycast(from, dir, dist, CommonConsts.kLAYERMASK_TERRAIN).collider == null;
        }

        /// <summary>
        /// The same test, also returning the unit direction from the given point to the target.
        /// </summary>
        public static bool TestNoTerrainBetween(this BattleEntity target, Vector2 from, out Vector2 dir)
        {
            var delta = target.WorldPosition2D - from;
            var dist = delta.magnitude;
            dir = delta.normalized;

            return Physics2D.Raycast(from, dir, dist, CommonConsts.kLAYERMASK_TERRAIN).collider == null;
        }
    }
}
