/*
 * Drives the small Sakura boss. Once running, it builds its action runners and starts one think
 * coroutine that loops through a fixed list of patterns, pausing half a scaled second between
 * them. Each tick it refreshes the target on the AI board and turns toward it. Moving patterns
 * approach the target or a random room corner for at most ten seconds before attacking, and each
 * attack waits until the runner, the controller and the stamina cost allow it. The battle runner
 * sets BossRoomSetting and WitchBattle after spawning and may call SetPhase2 to swap in a longer
 * list; spear throws then also trigger a servant combination.
 */
using System.Collections;
using System.Collections.Generic;
using Evnonex;
using Evnonex.AiMon;
using Evnonex.Boss;
using Evnonex.QueueWorker;
using UnityEngine;
using UnityEngine.Playables;

namespace Evnonex.AiBoss
{
    public class SakuraSmallBossAI : ActorAI
    {
        private enum Patterns
        {
            IDLE,
            LEAF_THROW,
            HAMMER,
            THRUST,
            SPEAR_THROW,
        }

        /// <summary>
        /// Handle of the think coroutine, invalidated on close.
        /// </summary>
        QueueWorkerHandle handleThink;
        /// <summary>
        /// Context the runner fields below are fetched from by key in OnRun; it is disposed on
        /// close.
        /// </summary>
        ActorActionTargetContext actionContext;
        ActorMotionActionRunner runnerLeafThrow;
        ActorMotionActionRunner runnerHammer;
        ActorMotionActionRunner runnerThrust;
        ActorMotionActionRunner runnerSpearThrow;

        /// <summary>
        /// Phase one order, played from index 0 and wrapping back after its seventh entry.
        /// </summary>
        Patterns[] phase1 = new Patterns[]
        {
            Patterns.LEAF_THROW,
            Patterns.HAMMER,
            Patterns.IDLE,
            Patterns.LEAF_THROW,
            Patterns.HAMMER,
            Patterns.IDLE,
            Patterns.THRUST,
        };
        /// <summary>
        /// Phase two order of nine entries, selected by SetPhase2.
        /// </summary>
        Patterns[] phase2 = new Patterns[]
        {
            Patterns.LEAF_THROW,
            Patterns.IDLE,
            Patterns.SPEAR_THROW,
            Patterns.LEAF_THROW,
            Patterns.THRUST,
            Patterns.HAMMER,
            Patterns.SPEAR_THROW,
            Patterns.IDLE,
            Patterns.THRUST,
        };
        /// <summary>
        /// The pattern list in use and the index of the next pattern in it; CO_Think and SetPhase2
        /// both write these.
        /// </summary>
        Patterns[] curPhase;
        int phaseIndex;

        /// <summary>
        /// Set by the battle runner after spawning; read in DoServantCombination to reach the
        /// servant.
        /// </summary>
        public Evnonex.Boss.SakuraWitchBattle WitchBattle { get; set; }

        /// <summary>
        /// Stops the think job, closes the action runners and drops the battle back-reference so
        /// the closed AI no longer reaches the servant through it.
        /// </summary>
        protected override void DoClose()
        {
            handleThink?.Invalidate();
            handleThink = null;
            actionContext?.Dispose();
            actionContext = null;
            WitchBattle = null;
            base.DoClose();
        }

        protected override void OnRun()
        {
            base.OnRun();

            actionContext = ActorActionTargetContext.Build(Actor);
            runnerLeafThrow = actionContext["leaf-throw"];
            runnerHammer = actionContext["hammer-wave"];
            runnerThrust = actionContext["thrust"];
            runnerSpearThrow = actionContext["spear-throw"];

            // The think loop starts only after the runners are fetched, because every pattern
            // reads them.
            handleThink = StartJob(CO_Think());
        }

        protected override void OnTick(float local_delta)
        {
            base.OnTick(local_delta);
            // Refreshes the board target every tick, so each attack aims at the latest sensed
            // target.
            var t = Actor.TargetSensor.AnyTarget;
            Actor.AiBoard.Target = t;
            Actor.LookAiTarget(false);
        }

        IEnumerator CO_Think()
        {
            curPhase = phase1;
            phaseIndex = 0;
            while (true)
            {
                // If SetPhase2 swaps the list while a pattern runs, it has already reset the index
                // to 0. The index is then not advanced, so phase two begins at its first entry
                // rather than its second.
                var ranPhase = this.curPhase;
                yield return CO_RunPattern(curPhase[phaseIndex]);
                if (ranPhase == this.curPhase)
                {
                    this.phaseIndex++;
                }
                // After THRUST at index 6 of phase1, the index becomes 7, which equals the length,
                // so it returns to 0.
                if (this.phaseIndex >= this.curPhase.Length)
                {
                    this.phaseIndex = 0;
                }
                yield return ScheduleExtension.WaitScaledSec(0.5f);
            }
        }

        /// <summary>
        /// May be called at any time. The running pattern finishes first, and CO_Think then
        /// continues at phase2[0].
        /// </summary>
        public void SetPhase2()
        {
            curPhase = phase2;
            phaseIndex = 0;
        }

        IEnumerator CO_RunPattern(Patterns p)
        {
            switch (p)
            {
                case Patterns.LEAF_THROW:
                    yield return CO_RunLeafThrow();
                    break;
                case Patterns.HAMMER:
                    yield return CO_RunHammer();
                    break;
                case Patterns.THRUST:
                    yield return CO_RunThrust();
                    break;
                case Patterns.SPEAR_THROW:
                    yield return CO_RunSpearThrow();
                    break;
                default:
                    // IDLE, and any value without a case, rests for a random 3.0 to 3.5 scaled
                    // seconds.
                    yield return ScheduleExtension.WaitScaledSec(Random.Range(3.0f, 3.5f));
                    break;
            }
        }

        /// <summary>
        /// Chases the sensed target with a trace job until the melee sensor reports a target or ten
        /// seconds of Time.time pass. It then stops the trace before executing the thrust.
        /// </summary>
        IEnumerator CO_RunThrust()
        {
            float timelimit = 10f + Time.time;

            var handle_trace = StartJob(new AiActionMoveTraceTarget().Run(Actor));

            while (true)
            {
                // 攻撃可能距離になるまで近づく
                if (Actor.MeleeSensor.HasTarget || Time.time > timelimit)
                {
                    break;
                }

                yield return null;
            }

            StopJob(handle_trace);
            yield return ExecuteAct(runnerThrust);
        }

        IEnumerator CO_RunHammer()
        {
            yield return ExecuteAct(runnerHammer);
        }

        /// <summary>
        /// Runs to a random point near one of the room corners, giving up after ten seconds, then
        /// throws leaves from wherever it stopped.
        /// </summary>
        IEnumerator CO_RunLeafThrow()
        {
            float timelimit = 10f + Time.time;

            var moving = new FollowPathMoving();
            moving.Init(Actor.CachedMovingUnit);
            var pos = GetCornerRandom(Actor.WorldPosition2D);
            moving.SetPath(pos.ToPooledList());
            Actor.CachedMovingUnit.RunMoving(moving);
            yield return this.WaitUntil(() => 
                moving.IsDone || Time.time > timelimit
            );
            // The path mover is closed whether it arrived or timed out.
            moving.Close();
            moving = null;

            yield return ExecuteAct(runnerLeafThrow);
        }

        /// <summary>
        /// Works like the thrust, but chases the hero from BattleStage instead of the sensed
        /// target. After the throw it asks the servant, if any, to run its spear-throw combination.
        /// </summary>
        IEnumerator CO_RunSpearThrow()
        {
            float timelimit = 10f + Time.time;

            var trace = new AiActionMoveTraceActor
            {
                traceTarget = BattleStage.Shared.Hero,
            };
            var trace_handle = StartJob(trace.Run(Actor));

            while (true)
            {
                // 攻撃可能距離になるまで近づく
                if (Actor.MeleeSensor.HasTarget || Time.time > timelimit)
                {
                    break;
                }

                yield return null;
            }

            StopJob(trace_handle);
            yield return ExecuteAct(runnerSpearThrow);
            DoServantCombination(Evnonex.AiMon.SakuraBossCombinationTypes.THROW_SPEAR);
        }

        /// <summary>
        /// Retries every frame until the action is accepted. The runner's ExecutableTime must be
        /// reached in actor time, the controller must allow actions and the stamina cost must be
        /// paid. Then the target is set up and Execute is tried, and a refusal means another frame
        /// and another full check.
        /// </summary>
        IEnumerator ExecuteAct(ActorMotionActionRunner act)
        {
            while (true)
            {
                if (act.ExecutableTime <= Actor.ActorTime && Actor.CachedActionController.EnableExecuteAction
                    && Actor.Stamina.TryPayCost(act.Model.cost))
                {
                    act.SetupAnyTarget();

                    if (Actor.CachedActionController.Execute(act))
                    {
                        break;
                    }
                    yield return null;
                }
                else
                {
                    yield return null;
                }
            }

            // 攻撃が終わるのを待つ
            yield return this.WaitUntil(() =>
                Actor.CachedActionController.EnableExecuteAction
            );
        }

        public SakuraBossRoomSetting BossRoomSetting { get; set; }
        
        /// <summary>
        /// Picks a random point inside a random corner circle and redraws until the point is at
        /// least 0.64 × min_unit from current. With the default of 2 that distance is 1.28, so a
        /// point 1.0 away is rejected. BossRoomSetting must be set.
        /// </summary>
        public Vector2 GetCornerRandom(Vector2 current, float min_unit = 2f)
        {
            float min_sqr = 0.64f * min_unit;
            float dist;
            Vector2 rv;
            do
            {
                var circle = this.BossRoomSetting.corners.GetRandom();
                rv = (Vector2)circle.transform.position + Random.insideUnitCircle * circle.radius;
                dist = (rv - current).magnitude;
            } while (dist < min_sqr);
            return rv;
        }
        /// <summary>
        /// Follows the same distance rule as GetCornerRandom but samples from the room's center
        /// area.
        /// </summary>
        public Vector2 GetCenterRandom(Vector2 current, float min_unit = 2f)
        {
            float min_sqr = 0.64f * min_unit;
            float dist;
            Vector2 rv;
            do
            {
                rv = this.BossRoomSetting.center.RandomPointWorld();
                dist = (rv - current).magnitude;
            } while (dist < min_sqr);
            return rv;
        }

        /// <summary>
        /// Does nothing when BossServant is null, that is when no live servant exists; WitchBattle
        /// itself must be set.
        /// </summary>
        public void DoServantCombination(SakuraBossCombinationTypes t)
        {
            this.WitchBattle.BossServant?.HandleRunCombination(t);
        }
    }
}
