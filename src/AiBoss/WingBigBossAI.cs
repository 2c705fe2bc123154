/*
 * Drives a boss actor that repeats three motion actions in a fixed order. OnRun builds an action
 * context from the actor, looks up the three runners by key and starts the think job. OnTick turns
 * the actor toward any sensed target on every tick, so each action aims at whatever the sensor
 * currently reports. The think loop hands each runner to CO_ExecuteAction, waits two scaled
 * seconds and moves on. DoClose invalidates the job handle before it disposes the context.
 */
using System.Collections.Generic;

namespace Evnonex.AiBoss
{
    public class WingBigBossAI : ActorAI
    {
        private enum Patterns
        {
            FSTORM,
            TORNADO,
            CLAWS,
        }

        private QueueWorker.QueueWorkerHandle handleThink;



        private ActorActionTargetContext actionContext;
        private ActorMotionActionRunner runnerFStorm;
        private ActorMotionActionRunner runnerTornado;
        private ActorMotionActionRunner runnerClaws;

        protected override void DoClose()
        {

            // The think job is invalidated before the context that owns the runners is disposed.
            handleThink?.Invalidate();
            handleThink = null;

            this.actionContext?.Dispose();
            this.actionContext = null;

            runnerFStorm = runnerTornado = null;
            runnerClaws = null;

            base.DoClose();
        }

        protected override void OnRun()
        {
            base.OnRun();

            this.actionContext = ActorActionTargetContext.Build(this.Actor);

            this.runnerFStorm = this.actionContext["fstorm"];
            this.runnerTornado = this.actionContext["tornado"];
            this.runnerClaws = this.actionContext["claws"];

            // The handle is kept so DoClose can invalidate the endless think job.
            handleThink = this.StartJob(this.CO_Think());
        }


        protected override void OnTick(float local_delta)
        {
            base.OnTick(local_delta);

            BattleEntity e = this.Actor.TargetSensor.AnyTarget;

            this.Actor.AiBoard.Target = e;
            this.Actor.LookAiTarget();
        }

        private System.Collections.IEnumerator CO_Think()
        {
            // TORNADO appears twice, so in each cycle of four actions the tornado runner fills
            // every second slot (indices 1 and 3).
            var patterns = new Patterns[]
                {
                    Patterns.FSTORM,
                    Patterns.TORNADO,
                    Patterns.CLAWS,
                    Patterns.TORNADO,
                };
            int pindex = 0;
            while (true)
            {
                var r = GetPatternRunner(patterns[pindex]);
                yield return CO_ExecuteAction(r);
                pindex++;
                // After index 3, pindex becomes 4, which equals Length, so it resets to 0 and
                // FSTORM runs next.
                if (pindex >= patterns.Length)
                {
                    pindex = 0;
                }

                // The two-second pause comes after each action has finished, not alongside it.
                yield return ScheduleExtension.WaitScaledSec(2.0f);

            }
        }

        private ActorMotionActionRunner GetPatternRunner(Patterns p)
        {
            switch (p)
            {
                case Patterns.FSTORM:
                    return this.runnerFStorm;
                case Patterns.TORNADO:
                    return this.runnerTornado;
                case Patterns.CLAWS:
                    return this.runnerClaws;
            }
            // None of the three enum values reaches this line; any other value gives null.
            return null;
        }

    }
}
