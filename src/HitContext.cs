using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Pooled per-hit record built by Damage.MakeHitContext and consumed by DamageResolver.Resolve.
    /// </summary>
    public class HitContext : IClosable
    {

        //타겟을 때린 주체
        public BattleActor attacker;

        public BattleEntityInfo attackerEntity;

        //공격의 방향
        public Vector2 attackDirection;

        //타격 당하는 대상 객체
        public HpUnit target;

        public DamageTypes type;
        //순수 원 공격력 데미지 량
        public float damageAmount;
        //Orverride 명중 Fx
        public AssetPath pathFxOnHit;

        public DamageUserData userData;

        //화면상의 타격 위치
        public Vector2 position;

        public float degree;
        //최종 Damage
        public float finalDamage;

        public bool isCritical;

        public List<IDamageEffect> effects = new List<IDamageEffect>(2);

        public readonly List<ConditionDamageData> conditionDamages = new List<ConditionDamageData>(2);


        public HitContext()
        {
        }

        /// <summary>
        /// Fields marked Clear X are not reset here; every pooled reuse must overwrite them, as
        /// MakeHitContext does.
        /// </summary>
        public void Clear()
        {
            attacker = null;
            //attackerEntity Clear X;
            //attackDirection Clear X;
            target = null;
            //type Clear X
            //prdamageAmount Clear X;
            //pathFxOnHit Clear X 
            userData.Clear();
            // Releases the refs taken by MakeHitContext before the list is emptied, so each
            // effect's count stays balanced.
            effects.ReleaseRefCount();
            effects.Clear();
            //finalDamage Clear X;
            degree = 0;
            position = Vector2.zero;
            conditionDamages.Clear();
            isCritical = false;
        }

        /// <summary>
        /// After Close the effects list is null, so a closed record must not go back into use.
        /// </summary>
        public void Close()
        {
            Clear();
            effects = null;
        }

        public static HitContext Claim()
        {
            // May return null when the pool is empty; callers fall back to new HitContext.
            return CacheManager.Shared.ClaimLightPoolItem<HitContext>();
        }
    }
}
