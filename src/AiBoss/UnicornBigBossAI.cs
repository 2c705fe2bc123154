/*
 * Drives the big unicorn boss by running four attack runners in a fixed cycle: CLAW3,
 * UNICORN_BOLT, STOMP, SIEGE_BOLT. There is no movement between attacks and a 1.5 scaled-second
 * pause after each one. OnRun builds the runners and starts the loop; DoClose invalidates the loop
 * and disposes the runner context.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Evnonex.QueueWorker;
using Evnonex;
using Evnonex.Boss;

namespace Evnonex.AiBoss
{
	public class UnicornBigBossAI : ActorAI
	{
		private QueueWorkerHandle handleThink;
		private ActorActionTargetContext actionContext;

		private ActorMotionActionRunner runnerClaw3;
		private ActorMotionActionRunner runnerUnicornBolt;
		private ActorMotionActionRunner runnerStomp;
		private ActorMotionActionRunner runnerSiegeBolt;


		protected override void DoClose ()
		{
			if ( this.handleThink != null ) { this.handleThink.Invalidate(); }
			this.handleThink = null;

			if ( this.actionContext != null ) { this.actionContext.Dispose(); }
			this.actionContext = null;

			base.DoClose ();
		}

		protected override void OnRun ()
		{
			base.OnRun ();

			actionContext = ActorActionTargetContext.Build( Actor );
			runnerClaw3 = this.actionContext["claw3"];
			runnerUnicornBolt = this.actionContext["unicorn-bolt"];
			runnerStomp = this.actionContext["stomp"];
			runnerSiegeBolt = this.actionContext["siege-bolt"];

			this.handleThink = StartJob( CO_Think() );
		}

		protected override void OnTick (float local_delta) 
		{
			base.OnTick (local_delta);

			var any_target = Actor.TargetSensor.AnyTarget;
			this.Actor.AiBoard.Target = any_target;

			// The target is still published to the AI board, but the boss is always told not to
			// look at it.
			this.Actor.LookAiTarget( false );
		}


		IEnumerator CO_Think()
		{
			Patterns[] patterns = new Patterns[]{ Patterns.CLAW3, Patterns.UNICORN_BOLT,  Patterns.STOMP, Patterns.SIEGE_BOLT };

			int pindex = 0;
			while( true )
			{
				var r = this.GetPatternRunner( patterns[pindex] );
				yield return this.CO_ExecuteAction( r );

				// After SIEGE_BOLT at index 3, the index wraps back to CLAW3 at 0.
				pindex++;
				if ( pindex >= patterns.Length ) { pindex = 0; }

				yield return ScheduleExtension.WaitScaledSec( 1.5f );
			}
		}

		enum Patterns
		{
			CLAW3,
			UNICORN_BOLT,
			STOMP,
			SIEGE_BOLT,
		}
		
		/// <summary>
		/// Returns null for any value without a case, though each of the four enum values has one.
		/// </summary>
		ActorMotionActionRunner GetPatternRunner( Patterns p )
		{
			switch ( p )
			{
				case Patterns.CLAW3:
					return runnerClaw3;
				case Patterns.UNICORN_BOLT:
					return runnerUnicornBolt;
				case Patterns.STOMP:
					return runnerStomp;
				case Patterns.SIEGE_BOLT:
					return runnerSiegeBolt;
			}

			return null;
		}
	}

}
