/*
 * Runs the burn condition. Once per scaled second the actor takes FIRE damage of 2% of its max HP,
 * and life drops by the rate for its burn resist grade until the actor is dead or life reaches
 * zero.
 */
using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// burn 상태이상의 actor 측 게임 연산을 담당하는 곳.
    /// </summary>
    public class ConditionBurn : ConditionRunner
    {
        private static readonly float[] reductionPerSecMap = new float[] {
            25f, 25f / 1.5f, 25f / 2f, 25f / 2.5f, 25f / 3.75f
        };
        
        public ConditionBurn() {
           
        }

        protected override IEnumerator CO_Run() {
            float tick_damage = actor.Hp.HpMax * 0.02f;
            while(!actor.IsDead && life > 0f) {
                // Damage lands before the wait. At grade index 0 (25 per tick) life goes 100, 75,
                // 50, 25, 0, which gives four hits.
                Damage d = Damage.Claim();
                d.Attacker = actor;
                d.type = DamageTypes.FIRE;
                d.amount = tick_damage;
                d.Apply(actor.Hp, actor.BodyCenterPosition);
                Damage.Release(ref d);
                yield return ScheduleExtension.WaitScaledSec(1f);
                // Life drains by the one scaled second each tick waits.
                life -= ReductionPerSec(Model.resist.conditions[ConditionTypes.BURN]) * 1f;
            }

            OnFinished();
        }

        public static float ReductionPerSec(ResistGrades g)
        {
            return reductionPerSecMap[(int)g];
        }
    }
}
