/*
 * Drives the big snake boss with a fixed attack rotation. OnRun fetches the action runners by key
 * and starts a think coroutine that cycles claw, breath, stomp and tail shot, waiting 1.5 scaled
 * seconds after each. Every tick the sensed target is written to the AI board and faced. DoClose
 * stops the coroutine, disposes the context and clears the runner references.
 */
using System.Collections;
using Evnonex;
using Evnonex.QueueWorker;
using UnityEngine;

namespace Evnonex.AiBoss
{
    public class SnakeBigBossAI : ActorAI
    {
        enum Patterns
        {
            IDLE,
            CLAW,
            BREATH,
            TAIL_SHOT,
            STOMP,
        }

        QueueWorkerHandle handleThink;
        ActorActionTargetContext actionContext;
        ActorMotionActionRunner runnerClaw;
        ActorMotionActionRunner runnerBreath;
        ActorMotionActionRunner runnerTailShot;
        ActorMotionActionRunner runnerStomp;

        protected override void DoClose()
        {
            if (handleThink != null)
            { 
                handleThink.Invalidate();
            }
            handleThink = null;
            if (actionContext != null)
            {
                actionContext.Dispose();
            }
            actionContext = null;
            // The runner references came from the disposed context and are cleared along with it.
            this.runnerClaw = this.runnerBreath = this.runnerTailShot = this.runnerStomp = null;
            base.DoClose();
        }

        protected override void OnRun()
        {
            base.OnRun();

            actionContext = ActorActionTargetContext.Build(Actor);
            runnerClaw = actionContext["claw"];
            runnerBreath = actionContext["breath"];
            runnerTailShot = actionContext["tail-shot"];
            runnerStomp = actionContext["stomp"];

            handleThink = StartJob(CO_Think());
        }

        protected override void OnTick(float local_delta)
        {
            base.OnTick(local_delta);
            var t = Actor.TargetSensor.AnyTarget;
            Actor.AiBoard.Target = t;
            Actor.LookAiTarget(false);
        }

        IEnumerator CO_Think()
        {
            // The rotation order differs from the enum order, and IDLE is never scheduled here.
            var patterns = new Patterns[]
            {
                Patterns.CLAW,
                Patterns.BREATH,
                Patterns.STOMP,
                Patterns.TAIL_SHOT
            };

            int pindex = 0;
            while (true)
            {
                var p = patterns[pindex];
                var r = GetPatternRunner(p);
                yield return CO_ExecuteAction(r);

                // After index 3 (tail shot) the index wraps to 0, so the four attacks repeat for
                // as long as the coroutine runs.
                pindex++;
                if (pindex >= patterns.Length)
                {
                    pindex = 0;
                }

                yield return ScheduleExtension.WaitScaledSec(1.5f);
            }
        }

        /// <summary>
        /// Maps a pattern to the runner fetched in OnRun; IDLE or any unlisted value yields null.
        /// </summary>
        ActorMotionActionRunner GetPatternRunner(Patterns p)
        {
            switch (p)
            {
                case Patterns.CLAW:
                    return runnerClaw;
                case Patterns.BREATH:
                    return runnerBreath;
                case Patterns.TAIL_SHOT:
                    return runnerTailShot;
                case Patterns.STOMP:
                    return runnerStomp;
                default:
                    break;
            }

            return null;
        }
    }
}
