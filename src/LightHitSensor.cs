/*
 * Filters 2D trigger contacts down to valid HpUnit hits. OnTriggerEnter2D passes a contact through
 * an ignore target, the hit mask, an optional validator and, unless overlap hits are allowed, a
 * per-sensor list of units already hit. TryHit then checks evasion and raises DidHit. The sensor
 * owns its assigned Damage and closes it when replaced or cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Pathfinding;
namespace Evnonex
{
    public class LightHitSensor : ClosableMonoBehaviour, IClearInit
    {
        [HideInInspector]
        public List<Collider2D> bodyColliders = null;

        [HideInInspector]
        public Rigidbody2D cachedRBody2D;
        [SerializeField, ShowInInspector]
        public BattleEntityInfo hitMask;

        public Predicate<HpUnit> validateFunc;

        /// <summary>
        /// hitmask 적용전에 무시 대상
        /// </summary>
        [BoxGroup("hit")]
        public HpUnit ignoreTarget;

        [InfoBox("한 대상에 대해 복수 회 타격여부")]
        [BoxGroup("hit")]
        public bool useOverlapHit = false;

        private Damage damage = null;

        private Action<LightHitSensor, HpUnit, Collider2D> didHit;

        /// <summary>
        /// 명중 대상 리스트
        /// </summary>
        private HpUnitBuffer hits;

        /// <summary>
        /// 명중 감지후
        /// </summary>
        public event Action<LightHitSensor, HpUnit, Collider2D> DidHit
        {
            // Subscribes lock-free: the combined delegate is stored only if didHit is unchanged
            // since it was read; otherwise the loop retries with the newer value.
            add
            {
                var o = didHit;
                Action<LightHitSensor, HpUnit, Collider2D> prev;
                do
                {
                    prev = o;
                    o = System.Threading.Interlocked.CompareExchange(ref didHit, prev + value, prev);
                } while (!ReferenceEquals(o, prev));
            }
            remove
            {
                var o = didHit;
                Action<LightHitSensor, HpUnit, Collider2D> prev;
                do
                {
                    prev = o;
                    o = System.Threading.Interlocked.CompareExchange(ref didHit, prev - value, prev);
                } while (!ReferenceEquals(o, prev));
            }
        }

        public Damage Damage
        {
            get
            {
                return damage;
            }
            set
            {
                // Assigning the same instance is ignored; any other assignment, including null,
                // closes the previous Damage first.
                if (damage == value) return;
                damage?.Close();

                damage = value;
            }
        }

        /// <summary>
        /// Action의 종료
        /// </summary>
        public virtual void Clear()
        {
            validateFunc = null;
            cachedRBody2D.simulated = false;

            // The hit list is released, so the next run starts with no units recorded.
            hits?.ReleaseOrClose();
            hits = null;

            Damage = null;
            ignoreTarget = null;
        }

        protected override void Awake()
        {
            base.Awake();
            // Caches the rigidbody and every collider attached to it; the multi-hit scan in
            // LightHitObject iterates bodyColliders.
            cachedRBody2D = GetComponent<Rigidbody2D>();
            bodyColliders = new List<Collider2D>();
            cachedRBody2D.GetAttachedColliders(bodyColliders);
        }

        public void Start()
        {
            Init();
        }

        public virtual void Init()
        {
            if (IsInitialized) return;

            /*
             * Sudden speed change when generating and going to bullet sleep because it is simulated in Awake
             * Simulate into Start
             */
            cachedRBody2D.simulated = true;

            IsInitialized = true;
        }

        protected override void DoClose()
        {
            bodyColliders = null;
        }

        protected virtual void OnTriggerEnter2D(Collider2D c)
        {
            if (IsClosed == true) return;
            if (Damage == null) return;
            InternalOnTriggerEnter2D(c);
        }

        protected void InternalOnTriggerEnter2D(Collider2D c)
        {
            // The hit list is claimed lazily, on the first contact, and only when each unit may be
            // hit once.
            if (useOverlapHit == false && hits == null)
                hits = CacheManager.Shared.ClaimLightPoolItem<HpUnitBuffer>() ?? new HpUnitBuffer(8);

            HpUnit target = c.GetHpUnit();
            if (target == null)
                return;

            if (TestHitTarget(target))
                TryHit(target, c);
        }

        /// <summary>
        /// 타격 대상을 가려낸 후, 타격 시도
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        protected virtual bool TestHitTarget(HpUnit target)
        {
            if (ignoreTarget != null && ignoreTarget == target)
                return false;

            // The mask check runs after the ignore test, so ignoreTarget is excluded whatever its
            // entity info.
            if (hitMask.IsMatch(target.entityInfo) == false)
                return false;

            if (validateFunc != null && validateFunc(target) == false)
                return false;

            if (useOverlapHit == false)
            {
                // A unit is recorded here, before the evasion test in TryHit, so one that evades
                // is not tried again by this sensor while overlap hits are off.
                if (hits.buffer.IndexOf(target) >= 0)
                    return false;

                hits.buffer.Add(target);
            }

            return true;
        }

        /// <summary>
        /// 명중 판단이 완료된 후의 처리 수행
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="c"></param>
        protected virtual void OnHitCollider2D(HpUnit unit, Collider2D c)
        {
            // Subclasses extend this to act on the hit; the base only raises DidHit, if anyone
            // subscribed.
            if (didHit == null)
                return;

            didHit(this, unit, c);
        }

        #region Support during the game session
        public BattleActor Attacker
        {
            get
            {
                return Damage?.Attacker;
            }
        }
        #endregion

        protected bool TryHit(HpUnit target, Collider2D c)
        {
            // Evasion is tested with the Damage and collider; an evaded hit returns false and
            // raises nothing.
            if (target.TestEvasion(Damage, c)) return false;

            OnHitCollider2D(target, c);
            return true;
        }

        #region static members

        public static void Pooling()
        {
            // Warms the HpUnitBuffer pool with 32 buffers of capacity 8 and passes a callback that
            // closes a buffer.
            CacheManager.Shared.WarmUpLightPool<HpUnitBuffer>(32,
                (num, buff) => {
                    for (int i = 0; i < num; ++i)
                        buff.Add(new HpUnitBuffer(8));
                },
                (o) => {
                    (o as HpUnitBuffer).Close();
                }
            );
        }
        #endregion
    }

}
