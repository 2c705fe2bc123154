/*
 * Drives the small needle boss: a looping job picks the next attack from a fixed pattern list,
 * moves the actor into position, then runs the matching motion action. OnRun builds the action
 * context and looks up each runner by name before it starts the think job, and DoClose invalidates
 * that job and disposes the context. NeedleWitchBattle assigns BossRoomSetting and WitchBattle
 * after the AI is running, and later calls SetPhase2, which swaps the list the loop reads.
 * Position helpers sample random points from the room's corners or its center area.
 */
using System.Collections;
using Evnonex.AiMon;
using Evnonex.QueueWorker;
using UnityEngine;

namespace Evnonex.AiBoss
{
	public class NeedleSmallBossAI : ActorAI
	{
		private enum Patterns
		{
			IDLE,
			AROUND_SHOT,
			MULTI_SHOT3,
			CATLING,
			STOMP,
			SCISSORS,
			SIEGE_SHOT,
		}

		QueueWorkerHandle handleThink;

		public NeedleBossRoomSetting BossRoomSetting { get; set;}

		public Boss.NeedleWitchBattle WitchBattle { get; set; }


		/// <summary>
		/// Owned by this AI: built in OnRun and disposed in DoClose, and the runner fields below
		/// are read from it by action name.
		/// </summary>
		ActorActionTargetContext actionContext;
		ActorMotionActionRunner runnerAroundShot;
		ActorMotionActionRunner runnerMultishot3;
		ActorMotionActionRunner runnerCatling;
		ActorMotionActionRunner runnerStomp;
		ActorMotionActionRunner runnerScissorsThrust;
		ActorMotionActionRunner runnerSiegeShot;

		protected override void DoClose()
		{
			// Stops the think job before the action context it uses is disposed.
			handleThink?.Invalidate();
			handleThink = null;
			actionContext?.Dispose();
			actionContext = null;
			WitchBattle = null;
			BossRoomSetting = null;
			
			base.DoClose();
		}

		protected override void OnRun()
		{
			base.OnRun();
			actionContext = ActorActionTargetContext.Build(this.Actor);
			this.runnerAroundShot = this.actionContext["around-shot"];
			this.runnerMultishot3 = this.actionContext["multi-shot3"];
			this.runnerCatling = this.actionContext["catling"];
			this.runnerStomp = this.actionContext["stomp"];
			this.runnerScissorsThrust = this.actionContext["scissors-thrust"];
			this.runnerSiegeShot = this.actionContext["siege-shot"];

			// Started last, because every pattern reads the runner fields assigned above.
			this.handleThink = StartJob(CO_Think());
		}

		protected override void OnTick(float local_delta)
		{
			base.OnTick(local_delta);
			var target = this.Actor.TargetSensor.AnyTarget;
			this.Actor.AiBoard.Target = target;
			// The double negation turns the target into a bool, so the actor looks at a target
			// only when one exists.
			this.Actor.LookAiTarget(!!target);
		}

		IEnumerator CO_Think()
		{
			curPhase = phase1;
			phaseIndex = 0;
			while(true)
			{
				// Remembers which list ran, so that a SetPhase2 call made during the pattern,
				// which already reset phaseIndex to 0, does not get advanced past the new list's
				// first entry.
				var ranPhase = this.curPhase;
				yield return CO_RunPattern(curPhase[this.phaseIndex]);
				if (ranPhase == this.curPhase) this.phaseIndex++;
				// Wraps around: phase1 has 7 entries, so after index 6 the next pattern is index 0
				// again.
				if (this.phaseIndex >= this.curPhase.Length) this.phaseIndex = 0;
				yield return 2f;
			}
		}

		/// <summary>
		/// Called by NeedleWitchBattle when the boss HP ratio reaches 0.6; CO_Think reads the new
		/// list once the running pattern finishes.
		/// </summary>
		public void SetPhase2()
		{
			this.curPhase = this.phase2;
			this.phaseIndex = 0;
		}

		Patterns[] phase1 = new Patterns[]{
			Patterns.AROUND_SHOT,
			Patterns.MULTI_SHOT3,
			Patterns.STOMP,
			Patterns.SIEGE_SHOT,
			Patterns.AROUND_SHOT,
			Patterns.MULTI_SHOT3,
			Patterns.SIEGE_SHOT,
		};

		Patterns[] phase2 = new Patterns[]{
			Patterns.CATLING,
			Patterns.AROUND_SHOT,
			Patterns.SCISSORS,
			Patterns.MULTI_SHOT3,
			
			Patterns.SCISSORS,
			Patterns.STOMP,
			Patterns.SIEGE_SHOT,
			Patterns.CATLING,

			Patterns.AROUND_SHOT,
			Patterns.SCISSORS,
			Patterns.MULTI_SHOT3,
			Patterns.SCISSORS,
		};

		/// <summary>
		/// The current pattern list and the index of its next entry. Only CO_Think and SetPhase2
		/// write them.
		/// </summary>
		Patterns[] curPhase;
		int phaseIndex;

		IEnumerator CO_RunPattern(Patterns p)
		{
			switch (p)
			{
				case Patterns.AROUND_SHOT:
				{
					yield return CO_RunAroundShot();
				}
				break;
				case Patterns.MULTI_SHOT3:
				{
					yield return CO_RunMultiShot3();
				}
				break;
				case Patterns.CATLING:
				{
					yield return CO_RunCatling();
				}
				break;
				case Patterns.STOMP:
				{
					yield return CO_RunStomp();
				}
				break;
				case Patterns.SCISSORS:
				{
					yield return CO_RunScissors();
				}
				break;
				case Patterns.SIEGE_SHOT:
				{
					yield return CO_RunSiegeShot();
				}
				break;
				// IDLE lands here and only waits 1.5 scaled seconds.
				default:
				{
					yield return ScheduleExtension.WaitScaledSec(1.5f);
				}
				break;
			}
		}

		IEnumerator CO_RunAroundShot()
		{
			yield return CO_MoveTo(GetCenterRandom(Actor.WorldPosition2D), 5);
			yield return CO_ExecuteAction(runnerAroundShot);
		}

		IEnumerator CO_RunMultiShot3()
		{
			yield return CO_MoveTo(GetCornerRandom(Actor.WorldPosition2D), 5);
			yield return CO_ExecuteAction(runnerMultishot3);
		}

		IEnumerator CO_RunCatling()
		{
			// Even chance of moving to a corner or near the center before firing.
			if (UnityEngine.Random.Range(0, 1f) < 0.5f)
				yield return CO_MoveTo(GetCornerRandom(Actor.WorldPosition2D), 5);
			else
				yield return CO_MoveTo(GetCenterRandom(Actor.WorldPosition2D), 5);
			yield return CO_ExecuteAction(runnerCatling);
		}

		IEnumerator CO_RunStomp()
		{
			// Melee patterns chase the hero for up to 5 seconds, and the action runs whether or
			// not the hero was reached.
			yield return CO_TraceCheckMelee(5f);
			yield return CO_ExecuteAction(runnerStomp);
		}

		IEnumerator CO_RunScissors()
		{
			yield return CO_TraceCheckMelee(5f);
			yield return CO_ExecuteAction(runnerScissorsThrust);
		}

		IEnumerator CO_RunSiegeShot()
		{
			yield return CO_MoveTo(GetCenterRandom(Actor.WorldPosition2D), 5);
			yield return CO_ExecuteAction(runnerSiegeShot);
		}

		IEnumerator CO_TraceCheckMelee(float timelimit)
		{
			// The deadline is in Time.time seconds. The loop ends on the first frame the melee
			// sensor sees a target or the deadline passes.
			float endtime = timelimit + Time.time;
			var trace = new AiActionMoveTraceActor()
			{
				traceTarget = BattleStage.Shared.Hero,
			};
			var trace_handle = StartJob(trace.Run(this.Actor));
			while (!this.Actor.MeleeSensor.HasTarget && Time.time <= endtime)
			{
				yield return null;
			}
			// The chase job is stopped either way, so the following action starts from wherever
			// the actor ended up.
			StopJob(trace_handle);
		}

		IEnumerator CO_MoveTo(Vector2 dest, float timelimit)
		{
			float endtime = timelimit + Time.time;
			var moving = new FollowPathMoving();
			moving.Init(this.Actor.CachedMovingUnit);
			// The path has a single point, dest. The wait ends when the move completes or
			// timelimit seconds pass, and the moving object is closed in both cases.
			moving.SetPath(IMovableActorExtension.ToPooledList(dest));
			this.Actor.CachedMovingUnit.RunMoving(moving);
			yield return this.WaitUntil(()=>{ return moving.IsDone || Time.time > endtime; });
			moving.Close();
			moving = null;
		}

		public Vector2 GetCornerRandom(Vector2 current, float min_unit = 2f)
		{
			// With the default min_unit of 2, the point must be at least 1.28 units from current,
			// and any closer candidate is re-rolled.
			float mindist = 0.64f * min_unit;
			float dist;
			Vector2 pos;
			do
			{
				var corner = ListExtension.GetRandom(this.BossRoomSetting.corners);
				// Random point inside the chosen corner's circle of radius corner.radius.
				pos = (Vector2)corner.transform.position + UnityEngine.Random.insideUnitCircle * corner.radius;
				dist = (pos - current).magnitude;
			} while (dist < mindist);
			return pos;
		}

		public Vector2 GetCenterRandom(Vector2 current, float min_unit = 2f)
		{
			// Same 1.28-unit minimum as GetCornerRandom, but candidates come from the room's
			// center area through KyExtension.RandomPointWorld.
			float mindist = 0.64f * min_unit;
			float dist;
			Vector2 pos;
			do
			{
				pos = KyExtension.RandomPointWorld(this.BossRoomSetting.center);
				dist = (pos - current).magnitude;
			} while (dist < mindist);
			return pos;
		}
	}
}
