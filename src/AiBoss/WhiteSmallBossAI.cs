/*
 * Runs a small boss that loops through laser, bolt and sword attacks in a fixed order. Laser first
 * moves to a random room corner and bolt to a random center point, while sword first chases the
 * hero until the hero is within melee reach; each then plays its named action. GreyWitchBattle
 * supplies the room and battle links once this AI exists, and each tick the AI retargets whatever
 * the sensor sees.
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
	/// お姉さん熱の人の小ボスAI
	/// </summary>
    public class WhiteSmallBossAI : ActorAI
    {
		/// <summary>
		/// Set by the battle after spawn and read by both random-place methods, so it must be
		/// assigned before the first laser or bolt picks its destination.
		/// </summary>
		public GreyBossRoomSetting BossRoomSetting { get; set; }

		public GreyWitchBattle WitchBattle { get; set; }

		// BigBoss,Witch とアクションが被るので避けたい
		private QueueWorkerHandle handleThink;
		private ActorActionTargetContext actionContext;
		private ActorMotionActionRunner runnerLaser2;
		private ActorMotionActionRunner runnerBolt;
		private ActorMotionActionRunner runnerSword2;

		enum Patterns
		{
			IDLE,
			LASER2,
			BOLT,
			SWORD2,
		}

		protected override void DoClose()
		{
			if (this.handleThink != null)
			{
				this.handleThink.Invalidate();
			}
			this.handleThink = null;
			if (this.actionContext != null)
			{
				this.actionContext.Dispose();
			}
			this.actionContext = null;
			this.BossRoomSetting = null;
			this.WitchBattle = null;
			base.DoClose();
		}


		protected override void OnRun()
		{
			base.OnRun();

			this.actionContext = ActorActionTargetContext.Build(Actor);

			this.runnerLaser2 = this.actionContext["laser2"];
			this.runnerBolt = this.actionContext["bolt"];
			this.runnerSword2 = this.actionContext["sword2"];

			this.handleThink = this.StartJob(this.CO_Think());
		}

		protected override void OnTick(float local_delta)
		{
			base.OnTick(local_delta);
			var tg = Actor.TargetSensor.AnyTarget;
			Actor.AiBoard.Target = tg;
			Actor.LookAiTarget(tg != null);
		}

		IEnumerator CO_Think()
		{
			// IDLE is not in this sequence. The index wraps from 3 back to 0, so LASER2 follows
			// SWORD2.
			Patterns[] phase = new[] { Patterns.LASER2, Patterns.BOLT, Patterns.SWORD2 };

			int phaseIndex = 0;
			while (true)
			{
				yield return CO_RunPattern(phase[ phaseIndex ]);

				phaseIndex++;
				if( phaseIndex >= phase.Length )
				{
					phaseIndex = 0;
				}

				yield return 2.0f;
			}

		}


		IEnumerator CO_RunPattern(Patterns p)
		{
			switch (p)
			{
				case Patterns.LASER2:
				yield return CO_RunLaser2();
				break;

				case Patterns.BOLT:
				yield return CO_RunBolt();
				break;

				case Patterns.SWORD2:
				yield return CO_RunSword2();
				break;

				// IDLE and any other value just yield 1.5f to the scheduler instead of acting.
				case Patterns.IDLE:
				default:
				yield return 1.5f;
				break;
			}
		}


		#region Melee Behaviour

		IEnumerator CO_TraceCheckMelee(float timelimit)
		{
			var endtime = timelimit + Time.time;
			var trace = new AiActionMoveTraceActor
			{
				traceTarget = BattleStage.Shared.Hero
			};
			// The trace runs as its own job so this loop can poll the melee sensor every frame. It
			// is stopped on exit whether the hero was reached or the limit expired.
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

		#endregion

		#region BossMove

		IEnumerator CO_MoveTo(Vector2 dest, float timelimit)
		{
			// The limit bounds the wait: with timelimit 5 and Time.time at 10, the wait ends by 15
			// even if the path is unfinished, and the moving is closed afterwards.
			var endtime = timelimit + Time.time;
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


		IEnumerator CO_RunLaser2()
		{
			yield return CO_MoveTo(this.GetCornerRandom(this.Actor.WorldPosition2D),timelimit:5.0f);
			yield return CO_ExecuteAction(runnerLaser2);
		}
		IEnumerator CO_RunBolt()
		{
			yield return CO_MoveTo(this.GetCenterRandom(this.Actor.WorldPosition2D),timelimit:5.0f);
			yield return CO_ExecuteAction(runnerBolt);
		}
		IEnumerator CO_RunSword2()
		{
			// Sword2 fires after at most 5 seconds of chasing, whether or not the hero is in
			// reach.
			yield return CO_TraceCheckMelee(5.0f);
			yield return CO_ExecuteAction(runnerSword2);
		}

 		#endregion

		#region Random Place

		public Vector2 GetCornerRandom(Vector2 current, float min_unit = 2f)
		{
			var tile = this.BossRoomSetting;
			float dist;
			// With min_unit 2 the minimum distance is 1.28, and draws inside a random corner's
			// radius repeat until one is at least that far from current.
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
				// Repeats draws from the center area under the same minimum distance.
				dest = this.BossRoomSetting.center.RandomPointWorld();
				dist = (dest - current).magnitude;
			} while (min_dist > dist);
			return dest;
		}

		#endregion

	}
}
