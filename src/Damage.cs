/*
 * Describes one attack as a reusable template: attacker, direction, type, amount, effects,
 * condition damages, hit fx and optional sub-damages. Apply turns it into one HitContext per
 * target through MakeHitContext. It then either queues that record on DamageResolver.Shared for a
 * later Resolve or hands it straight to the target. It repeats this for every sub-damage at the
 * same position. Shared effects are reference-counted: each HitContext or copy retains them, and
 * Clear releases this instance's references. LightHitObject and MeleeHit call Apply when they
 * detect contact.
 */
using Pathfinding;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    public class Damage : ClosableBase, IPoolable, IDisposable, ICloneable, IClearInit
    {
        /// <summary>
        /// 공격자 Actor
        /// </summary>
        BattleActor attacker;

        /// <summary>
        /// Setting the attacker also refreshes attackerEntity from its EntityInfo, or resets it to
        /// default when the attacker converts to false, so the two stay in step; CopyFrom and Clear
        /// both go through this setter.
        /// </summary>
        public BattleActor Attacker
        {
            get
            {
                return attacker;
            }
            set
            {
                attacker = value;
                attackerEntity = attacker ? attacker.EntityInfo : default;
            }
        }

        public BattleEntityInfo attackerEntity;

        //방향
        public Vector2 direction;


        //데미지 사격의 방식을 명시
        public DamageTypes type;

        //순수 데미지 기준 량
        //무기 사격 체계의 경우, 투사체 하나가 접촉 할때 이값으로 계산
        //무기 사격의 경우, 순수 사격 공격력 데미지를 의미
        public float amount;

        //trigger가 되는 동안 여러번의 trigger가 되는지의 flag
        public FloatArray multiHitDelays;

        public int multiHitCount;

        //dmgData.type == DamageTypes.Attack일 때만 적용
        public bool isCritical;

        public DamageUserData userData;

        public List<Damage> subDamages = new List<Damage>();

        public readonly List<ConditionDamageData> conditionDamages = new List<ConditionDamageData>(2);

        protected readonly List<IDamageEffect> effects = new List<IDamageEffect>(2);

        public AssetPath pathFxOnHit;

        private Vector2 contactPos;
        public bool useRotateFx = true;

        /// <summary>
        /// True when multi-hit delays exist but multiHitCount is zero or less; for example, delays
        /// set with count 0 make LightHitObject's re-hit loop never end, while count 3 gives three
        /// extra passes.
        /// </summary>
        public bool IsInfiniteMultiHit
        {
            get
            {
                return multiHitDelays != null && multiHitCount <= 0;
            }
        }

        public Damage()
        {
        }

        public void Dispose()
        {
            Close();
        }

        protected override void DoClose()
        {
            pathFxOnHit = null;
        }

        /// <summary>
        /// Releases this instance's retained effects and passes every sub-damage to Release before
        /// emptying the lists; scalar settings such as direction and isCritical are reset by Init
        /// instead.
        /// </summary>
        public void Clear()
        {
            Attacker = null;
            multiHitDelays = null;
            multiHitCount = 0;
            userData.Clear();
            effects.ReleaseRefCount();
            effects.Clear();
            pathFxOnHit = null;

            int num_sub = subDamages.Count;
            for (int i = 0; i < num_sub; ++i)
            {
                var s = subDamages[i];
                Release(ref s);
            }
            subDamages.Clear();
            conditionDamages.Clear();
        }

        public void Init()
        {
            direction = Vector2.zero;
            useRotateFx = true;
            pathFxOnHit = null;
            multiHitDelays = null;
            multiHitCount = 0;
            isCritical = false;
        }

        public void Apply(HpUnit target, Vector2 contact_pos)
        {
            if (target == null) return;
            // The contact point is parked in a field so the overload below, called with true,
            // reads it instead of the target's position.
            contactPos = contact_pos;
            Apply(target, true);
        }

        public void Apply(HpUnit target, bool use_contactpos = false)
        {
            if (target.IsClosed) return;

            var hitData = MakeHitContext();
            hitData.target = target;
            if (useRotateFx)
            {
                // With a zero direction the fx angle is drawn at random from 0 to 360 degrees;
                // otherwise it follows the attack direction.
                hitData.degree = direction == Vector2.zero ? UnityEngine.Random.Range(0f, 360f) : direction.ToDegree();
            }
            else
            {
                hitData.degree = 0;
            }

            hitData.position = use_contactpos ? contactPos : target.WorldPosition2D;

            // With a resolver the hit is only queued and takes effect at the next Resolve, which
            // also spawns fx and raises Damaged; without one the target takes the damage at once
            // and neither of those happens here.
            if (DamageResolver.Shared != null)
                DamageResolver.Shared.Add(hitData);
            else
                target.Damage(hitData);

            //효과 체계 적용
            //현재는 child로 기능하도록 한다.
            int num = subDamages.Count;
            // Each sub-damage builds its own HitContext, using the parent's hit position as its
            // contact point, and only after the parent's hit has been queued or applied.
            for (int i = 0; i < num; ++i)
            {
                var d = subDamages[i];
                d.Apply(target, hitData.position);
            }
        }

        public HitContext MakeHitContext()
        {
            var result = HitContext.Claim() ?? new HitContext();

            result.attacker = Attacker;
            result.attackerEntity = attackerEntity;
            result.attackDirection = direction;
            result.isCritical = isCritical;

            result.type = type;
            result.damageAmount = amount;
            result.pathFxOnHit = pathFxOnHit.Clone();

            // Each copied effect is retained so the record holds its own reference, which
            // HitContext.Clear releases again.
            int num = effects.Count;
            for (int i = 0; i < num; ++i)
            {
                var s = effects[i];
                s.RetainRefCount();
                result.effects.Add(s);
            }

            num = conditionDamages.Count;
            for (int i = 0; i < num; ++i)
                result.conditionDamages.Add(conditionDamages[i]);

            result.userData.CopyFrom(ref userData);
            return result;
        }

        /// <summary>
        /// 데미지 효과 부착
        /// </summary>
        /// <param name="d"></param>
        public void AddEffect(IDamageEffect d)
        {
            effects.Add(d);
        }

        public static Damage Claim()
        {
            return new Damage();
        }

        public static void Release(ref Damage d)
        {
            d = null;
        }

        public static void Pooling()
        {
        }

        /// <summary>
        /// Appends effects and condition damages to whatever this instance already holds, so it
        /// expects a cleared receiver; isCritical and subDamages are not taken from src.
        /// </summary>
        public void CopyFrom(Damage src)
        {
            Attacker = src.Attacker;

            direction = src.direction;
            multiHitDelays = src.multiHitDelays?.Clone();
            multiHitCount = src.multiHitCount;
            type = src.type;
            amount = src.amount;

            int num = src.effects.Count;
            for (int i = 0; i < num; ++i)
            {
                var s = src.effects[i];
                s.RetainRefCount();
                effects.Add(s);
            }

            num = src.conditionDamages.Count;
            for (int i = 0; i < num; ++i)
            {
                var c = src.conditionDamages[i];
                conditionDamages.Add(c);
            }

            userData.CopyFrom(ref src.userData);
            pathFxOnHit = src.pathFxOnHit.Clone();
            useRotateFx = src.useRotateFx;
        }

        public Damage Clone()
        {
            var result = Claim();
            result.CopyFrom(this);
            return result;
        }

        object ICloneable.Clone() => Clone();

        #region IPoolable
        public bool IsInPool { get; set; }
        public IPool LinkedPool { get; set; }
        #endregion
    }

}
