/*
 * Runs the bleed condition. Life drains every frame at a rate set by the actor's bleed resist
 * grade. Each time the actor's motion state changes to RUNNING, the actor takes pure damage of 10%
 * of max HP, or 1% for a boss monster. The coroutine ends when the actor dies or life reaches
 * zero, and then calls OnFinished.
 */
using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// bleed 상태이상의 actor 측 게임 연산을 담당하는 곳.
    /// </summary>
    public class ConditionBleed : ConditionRunner
    {
        /// <summary>
        /// Five life-per-second rates, indexed by grade. Index 0 empties the starting 100 life in 4
        /// seconds; index 4, about 6.67 per second, takes 15 seconds.
        /// </summary>
        private static readonly float[] reductionPerSecMap = new float[] {
            25f, 25f / 1.5f, 25f / 2f, 25f / 2.5f, 25f / 3.75f
        };
        
        public ConditionBleed() {
           
        }

        public override void Close() {
            // Any exception from the unsubscribe is swallowed, so base.Close still runs.
            try {
                actor.CachedActionController.State.Changed -= ActorState_Changed;
            } catch (System.Exception) {
            }

            base.Close();
        }

        protected override IEnumerator CO_Run() {
            // Removing before adding keeps at most one subscription if the coroutine is started
            // again.
            actor.CachedActionController.State.Changed -= ActorState_Changed;
            actor.CachedActionController.State.Changed += ActorState_Changed;
            while(!actor.IsDead && life > 0f) {
                yield return null;
                life -= ReductionPerSec(Model.resist.conditions[ConditionTypes.BLEED]) * Time.deltaTime;
            }

            OnFinished();
        }
        
        private void ActorState_Changed(MotionActionController sender, MotionActionController.States oldvalue, MotionActionController.States newvalue) {
            // State changes that arrive after OnFinished has cleared IsRunning deal no damage.
            if (!IsRunning) return;
            float tick_damage = actor.Hp.HpMax * 0.1f;
            MonsterUnit monster = actor.GetComponent<MonsterUnit>();
            if(monster != null && monster.LiveModel.Type == MonsterTypes.BOSS) {
                tick_damage = actor.Hp.HpMax * 0.01f;
            }
            
            if (newvalue == MotionActionController.States.RUNNING) {
                Damage d = Damage.Claim();
                d.Attacker = actor;
                d.amount = tick_damage;
                d.type = DamageTypes.PURE;
                d.Apply(actor.Hp, actor.BodyCenterPosition);
                Damage.Release(ref d);
                Fx.SpawnResource(BattleHelper.GetConditionDamageApplyFxPath(type), actor.BodyCenterPosition, (Degree)UnityEngine.Random.Range(0f, 360f));
            }
           
        }

        public static float ReductionPerSec(ResistGrades g)
        {
            return reductionPerSecMap[(int)g];
        }
    }
}
