/*
 * Drives a mid-fight boss through a coroutine that starts when the AI runs and loops forever over
 * a fixed pattern list. Horn bolt, laser and breath each first walk to a random corner or center
 * point of the boss room, then play a named action, while summon spawns a monster near the hero.
 * The battle runner assigns BossRoomSetting and WitchBattle, and later calls SetPhase2 to swap the
 * list the loop reads. Each tick the AI retargets whatever its target sensor sees.
 */
using System.Collections;
using UnityEngine;
using Evnonex.QueueWorker;
using Evnonex;
using Evnonex.Boss;
using Cinemachine;

namespace Evnonex.AiBoss
{
	/// <summary>
	// おじいさん氷の人の小ボスAI
	//
	// おじいさん氷の人小AIはかなりややこし勢
	// するする進み、同時にレーザーやホーンボルトを繰り出す・・
	//
	// やだなぁ・・
	// </summary>
    public class GreySmallBossAI : ActorAI
    {
		/// <summary>
		/// Supplies the corners and center that move destinations are drawn from, so it must be
		/// assigned before the first move pattern picks a point.
		/// </summary>
		public GreyBossRoomSetting BossRoomSetting { get; set; }

		public GreyWitchBattle WitchBattle { get; set; }

		// BigBoss,Witch とアクションが被るので避けたい
		private QueueWorkerHandle handleThink;
		private ActorActionTargetContext actionContext;
		private ActorMotionActionRunner runnerHornBolt;
		private ActorMotionActionRunner runnerLaser3;
		private ActorMotionActionRunner runnerBreath;

		enum Patterns
		{
			HORN_BOLT,
			LASER3,
			BREATH,
			SUMMON
		}

		/// <summary>
		/// The sequence the think loop is walking; phaseIndex points into it, and SetPhase2
		/// replaces both together.
		/// </summary>
		Patterns[] curPhase;
		int phaseIndex;

		Patterns[] phase1 = new[] { Patterns.HORN_BOLT, Patterns.LASER3, Patterns.BREATH };
		/// <summary>
		/// Phase 2 puts SUMMON first, so the swap opens with a summon.
		/// </summary>
		Patterns[] phase2 = new[] { Patterns.SUMMON, Patterns.HORN_BOLT, Patterns.LASER3, Patterns.BREATH };

		protected override void DoClose()
		{
			// Invalidates the think job and disposes the action context, then drops the room and
			// battle links the battle runner assigned.
			this.handleThink?.Invalidate();
			this.handleThink = null;
			this.actionContext?.Dispose();
			this.actionContext = null;
			this.WitchBattle = null;
			this.BossRoomSetting = null;
			base.DoClose();
		}


		protected override void OnRun()
		{
			base.OnRun();
			// Runners are looked up by action name in a context built for this actor, and the
			// think job starts only after all three are fetched.
			this.actionContext = ActorActionTargetContext.Build(Actor);
			this.runnerHornBolt = this.actionContext["horn-bolt"];
			this.runnerLaser3 = this.actionContext["laser3"];
			this.runnerBreath = this.actionContext["breath"];
			this.handleThink = this.StartJob(this.CO_Think());
		}

		protected override void OnTick(float local_delta)
		{
			base.OnTick(local_delta);
			// The target is refreshed every tick, and the actor turns toward it only when one
			// exists.
			var tg = Actor.TargetSensor.AnyTarget;
			Actor.AiBoard.Target = tg;
			Actor.LookAiTarget(tg != null);
		}

		IEnumerator CO_Think()
		{
			this.curPhase = this.phase1;
			this.phaseIndex = 0;
			while (true)
			{
				// Remembers which list ran. If SetPhase2 swapped the list mid-pattern, phaseIndex
				// is already 0 and is not advanced, so phase 2 opens with SUMMON. Example: a swap
				// during LASER3 (index 1) leaves the index at 0, and SUMMON runs next; without a
				// swap the index goes from 1 to 2.
				var ranPhase = this.curPhase;
				yield return CO_RunPattern(curPhase[phaseIndex]);
				if (ranPhase == this.curPhase)
				{
					phaseIndex++;
				}
				// Wraps the index: in phase 1, after BREATH the index becomes 3, which equals
				// Length 3, and it resets to 0.
				if (phaseIndex >= curPhase.Length)
				{
					phaseIndex = 0;
				}
				yield return 2.0f;
			}
		}

		public void SetPhase2()
		{
			this.curPhase = phase2;
			this.phaseIndex = 0;
		}


		IEnumerator CO_RunPattern(Patterns p)
		{
			switch (p)
			{
				case Patterns.LASER3:
				yield return CO_RunLaser();
				break;

				case Patterns.HORN_BOLT:
				yield return CO_RunHornBolt();
				break;

				case Patterns.BREATH:
				yield return CO_RunBreath();
				break;

				case Patterns.SUMMON:
				yield return CO_RunSummon();
				break;

				default:
				yield return ScheduleExtension.WaitScaledSec(1.5f);
				break;
			}
		}

		private readonly string[] summons = new[]{ "WORM@MON", "KOKO@MON","NEEDLE-BEAR@MON" };
		void SummonMonster(string key)
		{
			var model = key.GetKeyedModel<AiActorBaseModel>();
			// The spawn point lies within 0.64 units of the hero's last recorded position.
			var pos = BattleStage.Shared.LastHeroPosition + UnityEngine.Random.insideUnitCircle * 0.64f;
			Fx.NewSpawningFx(model.spawnFxSize, pos);
			var mons = model.pathAsset.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject,pos);
		}

		IEnumerator CO_RunSummon()
		{
			while (true)
			{
				// Adds at most one monster per SUMMON, and none when the world already holds 4 or
				// more. With 3 alive, one is added, making 4.
				if (BattleStage.Shared.World.MonsterCount < 4)
				{
					this.SummonMonster(this.summons.GetRandom());
				}
				break;
			}
			yield return null;
		}

		IEnumerator CO_TraceCheckMelee(float timelimit)
		{
			// Chases the hero in a separate job and polls each frame until the melee sensor has a
			// target or the time limit passes, then stops the chase in either case.
			var endtime = timelimit + Time.time;
			var trace = new AiActionMoveTraceActor
			{
				traceTarget = BattleStage.Shared.Hero
			};
			var trace_handle = this.StartJob(trace.Run(this.Actor));
			while (true)
			{
				if (Actor.MeleeSensor.HasTarget || Time.time > endtime)
				{
					break;
				}
				yield return null;
			}
			this.StopJob(trace_handle);
			yield break;
		}

		#region BossMove


		IEnumerator CO_MoveTo(Vector2 dest, float timelimit)
		{
			var endtime = timelimit + Time.time;
			// Walks a one-point path to dest and waits until the move is done or timelimit seconds
			// of Time.time have passed; the moving is closed in both cases.
			var moving = new FollowPathMoving();
			moving.Init(Actor.CachedMovingUnit);
			moving.SetPath(dest.ToPooledList());
			Actor.CachedMovingUnit.RunMoving(moving);
			yield return this.WaitUntil(()=>{

				return moving.IsDone || Time.time > endtime;

			});
			moving.Close();
			moving = null;
		}

		IEnumerator CO_RunHornBolt()
		{
			yield return CO_MoveTo(this.GetCornerRandom(this.Actor.WorldPosition2D),timelimit:5.0f);
			yield return CO_ExecuteAction(runnerHornBolt);
		}
		IEnumerator CO_RunLaser()
		{
			// Laser and breath pick a corner or the center with even odds, while horn bolt always
			// fires from a corner.
			if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
			{
				yield return CO_MoveTo(this.GetCornerRandom(this.Actor.WorldPosition2D),timelimit:5.0f);
			}
			else
			{
				yield return CO_MoveTo(this.GetCenterRandom(this.Actor.WorldPosition2D),timelimit:5.0f);
			}
			yield return CO_ExecuteAction(runnerLaser3);
		}

		IEnumerator CO_RunBreath()
		{
			if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
			{
				yield return CO_MoveTo(this.GetCornerRandom(this.Actor.WorldPosition2D),timelimit:5.0f);
			}
			else
			{
				yield return CO_MoveTo(this.GetCenterRandom(this.Actor.WorldPosition2D),timelimit:5.0f);
			}
			yield return CO_ExecuteAction(runnerBreath);
		}


		#endregion

		#region Random Place

		public Vector2 GetCornerRandom(Vector2 current, float min_unit = 2f)
		{
			var tile = this.BossRoomSetting;
			float dist;
			// With the default min_unit of 2, min_dist is 1.28. Points inside a random corner's
			// radius are redrawn until one lies at least that far from current.
			var min_dist = 0.64f*min_unit;
			Vector2 dest;
			do
			{
				var corner = tile.corners.GetRandom();

				dest = (Vector2)corner.transform.position + UnityEngine.Random.insideUnitCircle * corner.radius;

				// その差分を考慮する
				dist = (dest - current).magnitude;
			} while (min_dist > dist);

			return dest;
		}

		public Vector2 GetCenterRandom(Vector2 current, float min_unit = 2f)
		{
			var min_dist = 0.64f*min_unit;
			Vector2 dest;
			float dist;
			do
			{
				// Uses the same redraw rule as the corner version, with points drawn from the
				// room's center area.
				dest = this.BossRoomSetting.center.RandomPointWorld();
				dist = (dest - current).magnitude;
			} while (min_dist > dist);
			return dest;
		}
		#endregion

	}
}
