/*
 * Keeps an actor asleep until its wake-up sensor reports a target or it takes a hit. It then
 * stores that target on the AI blackboard and switches the AI state to ACTIVE. OnRun starts a job
 * that polls the sensor every 0.3 scaled seconds.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Evnonex.AiMon
{
    public class BasicSleep : ActorAI
    {
        protected override void OnRun()
        {
            base.OnRun();
            StartJob(CO_CheckAwake());
        }

        private System.Collections.IEnumerator CO_CheckAwake()
        {
            while (true)
            {
                var t = Actor.GetSensorAnyTarget(Actor.WakeupSensor, true);
                if (t != null) {
                    SetTarget(t);
                    break;
                }

                yield return ScheduleExtension.WaitScaledSec(0.3f);
            }
        }

        private void SetTarget(HpUnit target)
        {
            Actor.AiBoard.Target = target;
            Actor.AiState.Value = BattleActor.AiStates.ACTIVE;
        }

        public override void OnDamagedWithHit(HpUnit hp, HitContext hit)
        {
            base.OnDamagedWithHit(hp, hit);
            // A hit with no attacker still wakes the actor, but it leaves the blackboard target
            // null.
            SetTarget(hit.attacker?.Hp);
        }
    }
}
