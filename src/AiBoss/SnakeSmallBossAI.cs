/*
 * Drives the small snake boss with an endless coroutine that steps through a fixed list of attack
 * patterns, moving to a spot in the boss room before most attacks. OnRun looks up the action
 * runners by key and starts CO_Think as a job, while OnTick refreshes the AI board target and
 * facing every tick. SnakeWitchBattle must assign BossRoomSetting before the first move pattern
 * runs, because the corner and center pickers read it. It also calls SetPhase2 to swap in the
 * longer pattern list mid-fight. DoClose stops the think job and disposes the runner context.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Evnonex.QueueWorker;
using Evnonex.Boss;

namespace Evnonex.AiBoss
{

	public class SnakeSmallBossAI : ActorAI
	{
		public SnakeBossRoomSetting BossRoomSetting { get; set; }
		public SnakeWitchBattle WitchBattle { get; set; }

		private QueueWorkerHandle handleThink;
		private ActorActionTargetContext actionContext;

		private ActorMotionActionRunner runnerClaw3;
		private ActorMotionActionRunner runnerBreath;
		private ActorMotionActionRunner runnerTailShot;
		private ActorMotionActionRunner runnerStomp;
		private ActorMotionActionRunner runnerMultiShot;
		private ActorMotionActionRunner runnerAroundShot;

		/// <summary>
		/// curPhase and phaseIndex are shared between CO_Think and SetPhase2, and SetPhase2 may
		/// replace both while a pattern is still running.
		/// </summary>
		private Patterns[] curPhase;
		private int phaseIndex = 0;

		private Patterns[] phase1 = new Patterns[]{
			Patterns.CLAW3,
			Patterns.BREATH,
			Patterns.MULTI_SHOT,
			Patterns.AROUND_SHOT
		};
		/// <summary>
		/// After the switch this list starts with SUMMON, because SetPhase2 resets the index to 0.
		/// </summary>
		private Patterns[] phase2 = new Patterns[]{
			Patterns.SUMMON,
			Patterns.CLAW3,
			Patterns.BREATH,
			Patterns.TAIL_SHOT,
			Patterns.STOMP,
			Patterns.MULTI_SHOT,
			Patterns.AROUND_SHOT
		};

		/// <summary>
		/// The think job is invalidated before the context is disposed, so the loop is stopped
		/// before the runners it uses are released.
		/// </summary>
		protected override void DoClose ()
		{
			this.handleThink?.Invalidate();
			this.handleThink = null;
			this.actionContext?.Dispose();
			this.actionContext = null;
			this.WitchBattle = null;
			this.BossRoomSetting = null;
			
			base.DoClose ();
		}

		protected override void OnRun ()
		{
			base.OnRun ();

			// All six runners are looked up once here by key, and every pattern coroutine reuses
			// them for the life of the AI.
			actionContext = ActorActionTargetContext.Build( Actor );
			runnerClaw3 = this.actionContext["claw3"];
			runnerBreath = this.actionContext["breath"];
			runnerTailShot = this.actionContext["tail-shot"];
			runnerStomp = this.actionContext["stomp"];
			runnerMultiShot = this.actionContext["multi-shot"];
			runnerAroundShot = this.actionContext["around-shot"];

			this.handleThink = StartJob( CO_Think() );
		}

		protected override void OnTick (float local_delta) 
		{
			base.OnTick (local_delta);

			// The target is published to the AI board each tick, and the boss turns toward it only
			// while one exists.
			var any_target = Actor.TargetSensor.AnyTarget;
			this.Actor.AiBoard.Target = any_target;
			this.Actor.LookAiTarget( any_target != null );
		}


		IEnumerator CO_Think()
		{
			curPhase = phase1;
			phaseIndex = 0;
			while( true )
			{
				// running_phase captures the list before the pattern runs. If SetPhase2 fires
				// during the pattern, curPhase no longer matches and the increment is skipped, so
				// phase2[0] (SUMMON) runs next instead of phase2[1]. Example: MULTI_SHOT at phase
				// 1 index 2 is running when phase 2 begins; the index stays 0 and SUMMON follows.
				var running_phase = curPhase;
				yield return CO_RunPattern( curPhase[phaseIndex] );

				if ( running_phase == curPhase ) {
					phaseIndex++;
					// The index wraps after the last entry. In phase 1, for example, AROUND_SHOT
					// at index 3 is followed by CLAW3 at index 0.
					if ( phaseIndex >= curPhase.Length ) { 
						phaseIndex = 0; 
					}
				}

				// This is the gap between patterns, yielded to the job runner as a plain 2f.
				yield return 2f;
			}
		}

		public void SetPhase2()
		{
			curPhase = phase2;
			phaseIndex = 0;
		}

		enum Patterns
		{
			IDLE,
			CLAW3,
			BREATH,
			TAIL_SHOT,
			STOMP,
			MULTI_SHOT,
			AROUND_SHOT,
			SUMMON,
		}
		
		/// <summary>
		/// Maps a pattern to its coroutine. IDLE, which neither phase list contains, and any
		/// unmapped value fall through to a 1.5 scaled-second wait.
		/// </summary>
		IEnumerator CO_RunPattern( Patterns p )
		{
			switch ( p )
			{
				case Patterns.CLAW3:
					yield return CO_RunClaw3();
					break;
				case Patterns.BREATH:
					yield return CO_RunBreath();
					break;
				case Patterns.TAIL_SHOT:
					yield return CO_RunTailShot();
					break;
				case Patterns.STOMP:
					yield return CO_RunStomp();
					break;
				case Patterns.MULTI_SHOT:
					yield return CO_RunMultiShot();
					break;
				case Patterns.AROUND_SHOT:
					yield return CO_RunAroundShot();
					break;

				case Patterns.SUMMON:
					yield return CO_RunSummon();
					break;

				default:
					yield return ScheduleExtension.WaitScaledSec( 1.5f );
					break;
			}		
		}

		IEnumerator CO_RunSummon()
		{
			// A worm is spawned only while the world holds at most 8 monsters. Otherwise the
			// pattern ends at once with nothing spawned.
			if ( BattleStage.Shared.World.MonsterCount <= 8 )
			{
				var modelkey = "WORM@MON";
				var worm_model = LocalDBExtension.GetKeyedModel<AiActorBaseModel>( modelkey );
				// The spawn point lies 0.64 units from the boss in a random direction, because the
				// random in-circle vector is normalized to length 1 first.
				var pos = this.Actor.WorldPosition2D + UnityEngine.Random.insideUnitCircle.normalized * 0.64f;
				Fx.NewSpawningFx( worm_model.spawnFxSize, pos );

				// The worm is parented under the active room's node when a BattleRunComposer
				// exists, and under the stage node otherwise.
				var spawn_fx_node = BattleRunComposer.Shared != null ? BattleRunComposer.Shared.ActiveRoom.nodeObject : BattleStage.Shared.NodeObject;
				var worm_unit = worm_model.pathAsset.NewNow<MonsterUnit>( spawn_fx_node, pos );
				worm_unit.modelKey = worm_model.GetDbKey();
			}

			yield break;
		}

		/// <summary>
		/// Chases the hero for up to 5 seconds, then swipes whether or not it reached melee range.
		/// </summary>
		IEnumerator CO_RunClaw3()
		{
			yield return CO_TraceCheckMelee( 5f );
			yield return CO_ExecuteAction( runnerClaw3 );
		}

		IEnumerator CO_RunBreath()
		{
			yield return CO_MoveTo( GetCornerRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerBreath );
		}

		IEnumerator CO_RunTailShot()
		{
			yield return CO_MoveTo( GetCornerRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerTailShot );
		}

		IEnumerator CO_RunStomp()
		{
			yield return CO_MoveTo( GetCenterRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerStomp );
		}

		IEnumerator CO_RunMultiShot()
		{
			yield return CO_MoveTo( GetCornerRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerMultiShot );
		}

		IEnumerator CO_RunAroundShot()
		{
			yield return CO_MoveTo( GetCenterRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerAroundShot );
		}

		/// <summary>
		/// Runs a trace-move job toward the hero and polls once per frame. It ends as soon as the
		/// melee sensor has a target or timelimit seconds of Time.time have passed. It then stops
		/// the trace job so that job no longer steers the actor.
		/// </summary>
		IEnumerator CO_TraceCheckMelee( float timelimit )
		{
			var endtime = timelimit + Time.time;
			var trace = new AiActionMoveTraceActor() { traceTarget = BattleStage.Shared.Hero };
			var trace_handle = this.StartJob( trace.Run( Actor ) );
			while ( true )
			{
				if ( this.Actor.MeleeSensor.HasTarget || Time.time > endtime )
				{
					break;
				}

				yield return null; 
			}
			this.StopJob( trace_handle );
		}

		/// <summary>
		/// Gives the moving unit a one-point path to dest and waits until the move reports done or
		/// the time limit passes. The mover is closed either way, so a boss that cannot reach the
		/// spot still attacks from wherever it stopped after 5 seconds.
		/// </summary>
		IEnumerator CO_MoveTo( Vector2 dest, float timelimit )
		{
			var endtime = timelimit + Time.time;
			var moving = new FollowPathMoving();
			moving.Init( Actor.CachedMovingUnit );
			moving.SetPath( dest.ToPooledList() );
			this.Actor.CachedMovingUnit.RunMoving( moving );

			yield return this.WaitUntil( () => moving.IsDone || Time.time > endtime );
			moving.Close();
			moving = null;
		}

		/// <summary>
		/// Picks a random point inside a random corner collider. It retries, with no cap on
		/// attempts, until the point lies at least 0.64 × min_unit from current, which is 1.28
		/// units with the default of 2. The check compares plain magnitude.
		/// </summary>
		public Vector2 GetCornerRandom( Vector2 current, float min_unit = 2f )
		{
			var rangeSqr = ( 0.64f * min_unit );

			Vector2 dist;
			Vector2 wpos;
			do 
			{	 
				var col2d = this.BossRoomSetting.corners.GetRandom();
				wpos = (Vector2)col2d.transform.position + UnityEngine.Random.insideUnitCircle * col2d.radius; 
				dist = wpos - current;
			} while ( dist.magnitude < rangeSqr );	

			return wpos;
		}

		/// <summary>
		/// Uses the same distance and retry rule as GetCornerRandom, but samples from the room's
		/// center area instead of the corners.
		/// </summary>
		public Vector2 GetCenterRandom( Vector2 current, float min_unit = 2f )
		{
			var rangeSqr = ( 0.64f * min_unit );

			Vector2 dist;
			Vector2 wpos;
			do 
			{	 
				wpos = this.BossRoomSetting.center.RandomPointWorld();
				dist = wpos - current;
			} while ( dist.magnitude < rangeSqr );	

			return wpos;
		}
	}

}
