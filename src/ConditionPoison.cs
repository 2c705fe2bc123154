/*
 * Runs poison. Every 0.3 scaled seconds the actor takes pure damage of 1% of max HP (0.3% for a
 * boss monster) with the condition's hit effect, while life drops by the poison grade's per-second
 * rate times 0.3.
 */
using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// poison 상태이상의 actor 측 게임 연산을 담당하는 곳.
    /// </summary>
    public class ConditionPoison : ConditionRunner
    {
        private static readonly float[] reductionPerSecMap = new float[] {
            25f, 25f / 1.5f, 25f / 2f, 25f / 2.5f, 25f / 3.75f
        };
        
        public ConditionPoison() {
        }

        protected override IEnumerator CO_Run()
        {
            float tick_damage = actor.Hp.HpMax * 0.01f;
            MonsterUnit monster = actor.GetComponent<MonsterUnit>();
            if(monster != null && monster.LiveModel.Type == MonsterTypes.BOSS) {
                tick_damage = actor.Hp.HpMax * 0.003f;
            }
            
            while(!actor.IsDead && life > 0f) {
                // Life drains by the 0.3 scaled seconds each tick waits.
                life -= ReductionPerSec(Model.resist.conditions[ConditionTypes.POISON]) * 0.3f;
                // Life is cut before the hit, so the hit that takes life to zero or below still
                // lands. At index 0 (7.5 per tick) that makes 14 hits.
                Damage d = Damage.Claim();
                d.Attacker = actor;
                d.type = DamageTypes.PURE;
                d.amount = tick_damage;
                d.pathFxOnHit = (AssetPath)string.Format("@{0}", BattleHelper.GetConditionDamageApplyFxPath(type));
                d.Apply(actor.Hp, actor.BodyCenterPosition);
                Damage.Release(ref d);
                yield return ScheduleExtension.WaitScaledSec(0.3f);
            }

            OnFinished();
        }
        

        public static float ReductionPerSec(ResistGrades g)
        {
            return reductionPerSecMap[(int)g];
        }
    }
}
