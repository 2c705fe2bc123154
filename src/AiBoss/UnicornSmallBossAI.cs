/*
 * Drives the small unicorn boss with an endless coroutine that cycles a pattern list. Before
 * MELEE4 it chases the hero, and before the other attacks it moves to a corner or center point of
 * the room. UnicornWitchBattle assigns BossRoomSetting, which the point pickers need, and calls
 * SetPhase2 to switch from three patterns to five. OnTick keeps the AI target and facing current,
 * and DoClose stops the think job and disposes the runner context.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Evnonex.QueueWorker;
using Evnonex.Boss;

namespace Evnonex.AiBoss
{

	public class UnicornSmallBossAI : ActorAI
	{
		public UnicornBossRoomSetting BossRoomSetting { get; set; }
		public UnicornWitchBattle WitchBattle { get; set; }

		private QueueWorkerHandle handleThink;
		private ActorActionTargetContext actionContext;

		private ActorMotionActionRunner runnerMelee4;
		private ActorMotionActionRunner runnerUniBolt;
		private ActorMotionActionRunner runnerSiegeBolt;
		private ActorMotionActionRunner runnerStomp;
		private ActorMotionActionRunner runnerSpearThrow;

		/// <summary>
		/// These are shared between CO_Think and SetPhase2, which may reassign both while a pattern
		/// is still running.
		/// </summary>
		private Patterns[] curPhase;
		private int phaseIndex = 0;

		private Patterns[] phase1 = new Patterns[]{
			Patterns.MELEE4,
			Patterns.UNI_BOLT,
			Patterns.SIEGE_BOLT
		};
		/// <summary>
		/// After the switch this list starts with STOMP, because SetPhase2 resets phaseIndex to 0.
		/// </summary>
		private Patterns[] phase2 = new Patterns[]{
			Patterns.STOMP,
			Patterns.MELEE4,
			Patterns.SPEAR_THROW,
			Patterns.UNI_BOLT,
			Patterns.SIEGE_BOLT
		};

		protected override void DoClose ()
		{
			if ( this.handleThink != null ) { this.handleThink.Invalidate(); }
			this.handleThink = null;
			if ( this.actionContext != null ) { this.actionContext.Dispose(); }
			this.actionContext = null;
			this.BossRoomSetting = null;
			this.WitchBattle = null;
			
			base.DoClose ();
		}

		protected override void OnRun ()
		{
			base.OnRun ();

			actionContext = ActorActionTargetContext.Build( Actor );
			// Each runner is looked up once by key, and the pattern coroutines reuse these runners
			// for the life of the AI.
			runnerMelee4 = this.actionContext["melee4"];
			runnerUniBolt = this.actionContext["uni-bolt"];
			runnerSiegeBolt = this.actionContext["siege-bolt"];
			runnerStomp = this.actionContext["stomp"];
			runnerSpearThrow = this.actionContext["spear-throw"];

			this.handleThink = StartJob( CO_Think() );
		}

		protected override void OnTick (float local_delta) 
		{
			base.OnTick (local_delta);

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
				// If SetPhase2 runs during the pattern, curPhase changes and the increment is
				// skipped, so phase2[0] (STOMP) runs next. Example: UNI_BOLT at phase 1 index 1 is
				// running when phase 2 starts; the index stays 0 and STOMP follows.
				var running_phase = curPhase;
				yield return CO_RunPattern( curPhase[phaseIndex] );

				if ( running_phase == curPhase ) {
					phaseIndex++;
					// In phase 1 the index wraps after SIEGE_BOLT at index 2; in phase 2 it wraps
					// after SIEGE_BOLT at index 4.
					if ( phaseIndex >= curPhase.Length ) { 
						phaseIndex = 0; 
					}
				}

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
			MELEE4,
			UNI_BOLT,
			SIEGE_BOLT,
			STOMP,
			SPEAR_THROW,
		}
		
		/// <summary>
		/// IDLE, which neither list contains, and any unmapped value fall through to a 1.5
		/// scaled-second wait.
		/// </summary>
		IEnumerator CO_RunPattern( Patterns p )
		{
			switch ( p )
			{
				case Patterns.MELEE4:
					yield return CO_RunMelee4();
					break;
				case Patterns.UNI_BOLT:
					yield return CO_RunUniBolt();
					break;
				case Patterns.SIEGE_BOLT:
					yield return CO_RunSiegeBolt();
					break;
				case Patterns.STOMP:
					yield return CO_RunStomp();
					break;
				case Patterns.SPEAR_THROW:
					yield return CO_RunSpearThrow();
					break;
				default:
					yield return ScheduleExtension.WaitScaledSec( 1.5f );
					break;
			}		
		}

		/// <summary>
		/// Chases the hero for up to 5 seconds, then attacks whether or not it reached melee range.
		/// </summary>
		IEnumerator CO_RunMelee4()
		{
			yield return CO_TraceCheckMelee( 5f );
			yield return CO_ExecuteAction( runnerMelee4 );
		}

		IEnumerator CO_RunUniBolt()
		{
			yield return CO_MoveTo( GetCornerRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerUniBolt );
		}

		/// <summary>
		/// SIEGE_BOLT is the only pattern here that moves to the center area first; the other
		/// moving patterns use corners.
		/// </summary>
		IEnumerator CO_RunSiegeBolt()
		{
			yield return CO_MoveTo( GetCenterRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerSiegeBolt );
		}

		IEnumerator CO_RunStomp()
		{
			yield return CO_MoveTo( GetCornerRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerStomp );
		}

		IEnumerator CO_RunSpearThrow()
		{
			yield return CO_MoveTo( GetCornerRandom( this.Actor.WorldPosition2D, 2f ), 5f );
			yield return CO_ExecuteAction( runnerSpearThrow );
		}

		/// <summary>
		/// Polls once per frame and stops the trace job as soon as the melee sensor finds a target
		/// or the time limit passes.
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
		/// Waits until the path is done or the limit passes. The mover is closed either way, so the
		/// following attack runs from wherever the boss stopped.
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
		/// Retries, with no cap on attempts, until the random corner point is at least 0.64 ×
		/// min_unit from current, which is 1.28 units with the default of 2.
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
		/// Uses the same distance rule as GetCornerRandom, but samples from the room center area.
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
