/*
 * Repeats a spawn action from a job started in OnRun. Every 0.5 scaled seconds it uses one of at
 * most ten attempts, and it runs the runner keyed "spawn" only while the world holds fewer than
 * ten monsters. After ten attempts the loop keeps running but only waits.
 */
using System.Collections;
using UnityEngine;

namespace Evnonex.AiMon
{
    public class WormSpawnAI : ActorAI
    {
        private ActorActionTargetContext actionContext;
        private const int kMAX_SPAWN = 10;
        public int spawnCount;
        private ActorMotionActionRunner runnerSpawn;
        private Evnonex.QueueWorker.QueueWorkerHandle handleThink;

        private AiActorLiveModel AiLiveModel => Actor.LiveModel as AiActorLiveModel;

        protected override void DoClose()
        {
            handleThink?.Invalidate();
            handleThink = null;
            actionContext?.Dispose();
            actionContext = null;
            runnerSpawn = null;
            base.DoClose();
        }

        protected override void OnRun()
        {
            base.OnRun();
            actionContext = ActorActionTargetContext.Build(Actor);
            // The runner comes from the target context built for this actor and is looked up by
            // the key "spawn".
            runnerSpawn = actionContext["spawn"];
            handleThink = StartJob(CO_Think());
        }

        private IEnumerator CO_Think()
        {
            spawnCount = 0;
            while (true) {
                if (spawnCount < kMAX_SPAWN) {
                    // The count rises before the world check, so an attempt skipped because the
                    // world is full still uses up one of the ten.
                    ++spawnCount;
                    // Spawn only while the world holds fewer monsters than the limit.
                    if (BattleStage.Shared.World.MonsterCount < kMAX_SPAWN) {
                        // The loop waits for the spawn action to finish before the 0.5 s pause
                        // begins.
                        yield return CO_ExecuteAction(runnerSpawn);
                    }
                }

                yield return ScheduleExtension.WaitScaledSec(0.5f);
            }
        }
    }
}
