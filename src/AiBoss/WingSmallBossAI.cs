/*
 * Drives the smaller boss of a two-phase fight by walking a pattern list in an endless think job.
 * OnRun resolves six action runners from the actor's action context by key and starts CO_Think,
 * and OnTick keeps the actor facing any sensed target. Each pattern first positions the actor and
 * then runs one action through ExecuteAct, which waits for cooldown and stamina. The actor moves
 * to a random corner, to a random point in the room centre, or toward the hero until it is in
 * melee range. The corner and centre picks read BossRoomSetting, which the battle runner assigns
 * after spawning. SetPhase2 swaps the pattern list mid-fight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex.AiBoss
{
    public class WingSmallBossAI : ActorAI
    {
        private enum Patterns
        {
            IDLE,
            TORNADO,
            FSTORM,
            KICKCOMBO,
            SWORD,
        }

        /// <summary>
        /// This is the handle of the think job, and DoClose invalidates it.
        /// </summary>
        private QueueWorker.QueueWorkerHandle handleThink;

        /// <summary>
        /// It supplies the corner areas and the centre area used to pick move destinations.
        /// </summary>
        public WingBossRoomSetting BossRoomSetting { get; set; }
        public global::Evnonex.Boss.WingWitchBattle WitchBattle { get; set; }


        private ActorActionTargetContext actionContext;
        private ActorMotionActionRunner runnerTornado1;
        private ActorMotionActionRunner runnerTornado2;
        private ActorMotionActionRunner runnerTornado3;
        private ActorMotionActionRunner runnerFStormx2;
        private ActorMotionActionRunner runnerKickcombo;
        private ActorMotionActionRunner runnerSword;

        /// <summary>
        /// This is the phase-one order. The IDLE entries only wait a random 1 to 1.5 scaled
        /// seconds.
        /// </summary>
        Patterns[] phase1 = new Patterns[]
        {
            Patterns.KICKCOMBO,
            Patterns.TORNADO,
            Patterns.IDLE,
            Patterns.FSTORM,
            Patterns.TORNADO,
            Patterns.IDLE,
            Patterns.TORNADO,
            Patterns.SWORD,
            Patterns.TORNADO,
        };


        /// <summary>
        /// Phase two has no IDLE entries, so the boss goes from one action to the next with only
        /// the short wait between patterns.
        /// </summary>
        Patterns[] phase2 = new Patterns[]
        {
            Patterns.KICKCOMBO,
            Patterns.TORNADO,
            Patterns.SWORD,
            Patterns.TORNADO,
            Patterns.FSTORM,
            Patterns.SWORD,
        };

        /// <summary>
        /// CO_Think and SetPhase2 share this state. SetPhase2 may replace both values while a
        /// pattern is still running.
        /// </summary>
        Patterns[] curPhase;
        int phaseIndex;

        protected override void DoClose()
        {

            handleThink?.Invalidate();
            handleThink = null;

            this.actionContext?.Dispose();
            this.actionContext = null;

            runnerTornado1 = runnerTornado2 = runnerTornado3 = null;
            runnerFStormx2 = runnerKickcombo = runnerSword = null;

            this.WitchBattle = null;
            this.BossRoomSetting = null;

            base.DoClose();
        }

        protected override void OnRun()
        {
            base.OnRun();

            this.actionContext = ActorActionTargetContext.Build(this.Actor);

            this.runnerTornado1 = this.actionContext["tornado1"];
            this.runnerTornado2 = this.actionContext["tornado2"];
            this.runnerTornado3 = this.actionContext["tornado3"];

            this.runnerFStormx2 = this.actionContext["fstormx2"];
            this.runnerKickcombo = this.actionContext["kickcombo"];
            this.runnerSword = this.actionContext["sword"];

            handleThink = this.StartJob(this.CO_Think());
        }


        protected override void OnTick(float local_delta)
        {
            base.OnTick(local_delta);

            BattleEntity e = this.Actor.TargetSensor.AnyTarget;

            this.Actor.AiBoard.Target = e;
            this.Actor.LookAiTarget();
        }

        private IEnumerator CO_Think()
        {
            curPhase = phase1;
            phaseIndex = 0;

            while (true)
            {
                // The list is captured before the pattern runs. If SetPhase2 swapped it meanwhile,
                // phaseIndex has already been reset to 0 and must not advance, so phase two starts
                // with its KICKCOMBO. For example, if SetPhase2 is called while phase1[4] runs,
                // the index stays 0.
                var ranPhase = this.curPhase;
                yield return CO_RunPattern(curPhase[phaseIndex]);
                if (ranPhase == this.curPhase)
                {
                    phaseIndex++;
                }
                // phase1 has 9 entries, so after index 8 the index wraps to 0. phase2 wraps after
                // index 5.
                if (phaseIndex >= curPhase.Length)
                {
                    phaseIndex = 0;
                }

                yield return 1.0f;

            }
        }

        /// <summary>
        /// WingWitchBattle calls this once the boss HP ratio has fallen to 0.6 or below.
        /// </summary>
        public void SetPhase2()
        {
            curPhase = phase2;
            phaseIndex = 0;
        }

        private IEnumerator CO_RunPattern(Patterns p)
        {
            switch(p)
            {
                case Patterns.TORNADO:
                    yield return this.CO_RunTornadoGroup();
                    break;
                case Patterns.FSTORM:
                    yield return this.CO_RunFStorm();
                    break;
                case Patterns.KICKCOMBO:
                    yield return this.CO_RunKickcombo();
                    break;
                case Patterns.SWORD:
                    yield return this.CO_RunSword();
                    break;

                // IDLE, and any value without a case, only pauses.
                default:
                    yield return ScheduleExtension.WaitScaledSec(Random.Range(1.0f, 1.5f));
                    break;
            }
        }

        private IEnumerator CO_RunSword()
        {
            {
                // The boss chases the hero until it is in melee range or 5 seconds have passed.
                // The sword action then runs either way.
                yield return this.CO_TraceCheckMelee(5.0f);
            }

            yield return ExecuteAct(this.runnerSword);

        }

        private IEnumerator CO_RunKickcombo()
        {
            {
                // The destination is at least 1.28 units away (0.64 × the default 2.0). The move
                // gives up after 5 seconds even if the boss has not arrived.
                UnityEngine.Vector2 center = this.GetCenterRandom(this.Actor.WorldPosition2D);
                yield return CO_MoveTo(center, 5.0f);
            }
            yield return this.ExecuteAct(this.runnerKickcombo);
        }

        private IEnumerator CO_TraceCheckMelee(float timelimit)
        {
            // This is an absolute deadline. For example, a limit of 5 at Time.time 10 gives 15.
            var endtime = timelimit + Time.time;
            // The chase target is always the stage's hero, not the target chosen in OnTick.
            var trace = new AiActionMoveTraceActor()
            {
                traceTarget = BattleStage.Shared.Hero,
            };

            // The chase runs as a separate job, so this loop only polls the exit conditions each
            // frame.
            var trace_handle = this.StartJob(trace.Run(this.Actor));

            while (true)
            {
                if (this.Actor.MeleeSensor.HasTarget)
                {
                    break;
                }
                if (Time.time > endtime)
                {
                    break;
                }
                yield return null;
            }

            // The chase job is stopped whether melee contact or the deadline ended the loop.
            this.StopJob(trace_handle);
        }

        private IEnumerator CO_RunFStorm()
        {
            {
                yield return this.CO_TraceCheckMelee(5.0f);
            }

            yield return ExecuteAct(this.runnerFStormx2);
        }

        private IEnumerator CO_MoveTo(UnityEngine.Vector2 dest, float timelimit)
        {
            var endtime = timelimit + Time.time;


            // The path holds a single point, so the unit heads straight toward dest.
            var moving = new FollowPathMoving();
            moving.Init(this.Actor.CachedMovingUnit);
            moving.SetPath(dest.ToPooledList());
            this.Actor.CachedMovingUnit.RunMoving(moving);

            // The wait ends when the path is done or the deadline passes. The moving is then
            // closed either way, possibly short of dest.
            yield return this.WaitUntil(() =>
            {
                if (moving.IsDone)
                {
                    return true;
                }
                if (Time.time > endtime)
                {
                    return true;
                }
                return false;
            });

            moving.Close();
            moving = null;

        }

        private IEnumerator CO_RunTornadoGroup()
        {
            {
                UnityEngine.Vector2 c = this.GetCornerRandom(this.Actor.WorldPosition2D);
                yield return CO_MoveTo(c, 5.0f);

            }

            // The boss picks one of three tornado variants at random each time this pattern runs.
            var tornados = new ActorMotionActionRunner[]
            {
                this.runnerTornado1,
                this.runnerTornado2,
                this.runnerTornado3,
            };
            yield return ExecuteAct(tornados.GetRandom());

        }

        private IEnumerator ExecuteAct(ActorMotionActionRunner act)
        {
            bool paid = false;
            while (true)
            {
                // The boss waits frame by frame until the runner's executable time is reached on
                // the actor's own clock.
                if (act.ExecutableTime > this.Actor.ActorTime)
                {
                    yield return null;
                    continue;
                }

                // Stamina is polled each frame until TryPayCost succeeds. Once paid is set, the
                // cost is skipped on later retries.
                if (!paid && !this.Actor.Stamina.TryPayCost(act.Model.cost))
                {
                    yield return null;
                    continue;
                }
                paid = true;

                // The target is set up again on every attempt, so a retry aims at the current
                // target.
                act.SetupAnyTarget();

                // 뭔가 이유로 실행안됨.
                if (!this.Actor.CachedActionController.Execute(act))
                {
                    // Retries on the next frame; the stamina already paid is not paid again.
                    yield return null;
                    continue;
                }
                break;
            }

            // The next pattern cannot start until the controller can accept another action again.
            yield return this.WaitUntil(() =>
            {
                return this.Actor.CachedActionController.EnableExecuteAction;
            });
        }


        /// <summary>
        /// The method picks a random corner and then a random point within that corner's radius. It
        /// rerolls until the point is at least 0.64 × min_unit from current, which is 1.28 with the
        /// default of 2.
        /// </summary>
        public UnityEngine.Vector2 GetCornerRandom(UnityEngine.Vector2 current, float min_unit = 2.0f)
        {
            float min_dist = (0.64f * min_unit);

            UnityEngine.Vector2 to_dest;
            UnityEngine.Vector2 dest;
            do
            {
                var corner = this.BossRoomSetting.corners.GetRandom();
                dest = (UnityEngine.Vector2)corner.transform.position + UnityEngine.Random.insideUnitCircle * corner.radius;
                to_dest = dest - current;
            } while (to_dest.magnitude < min_dist);

            return dest;
        }

        /// <summary>
        /// This works like GetCornerRandom, but it samples the room's centre area. With the default
        /// min_unit, the result is at least 1.28 units from current.
        /// </summary>
        public UnityEngine.Vector2 GetCenterRandom(UnityEngine.Vector2 current, float min_unit = 2.0f)
        {
            float min_dist = (0.64f * min_unit);

            UnityEngine.Vector2 to_dest;
            UnityEngine.Vector2 dest;
            do
            {
                dest = this.BossRoomSetting.center.RandomPointWorld();
                to_dest = dest - current;
            } while (to_dest.magnitude < min_dist);

            return dest;
        }
    }

}
