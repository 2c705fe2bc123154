/*
 * Runs a large boss that cycles forever through claw, needle shot, stomp and a second needle shot,
 * pausing 1.5 scaled seconds after each. Runners are resolved by action name when the AI starts
 * and are cleared on close. Each tick the board target follows the target sensor, while the
 * look-at stays off.
 */
using System.Collections;
using System.Collections.Generic;
using Evnonex;
using Evnonex.QueueWorker;
using UnityEngine;

namespace Evnonex.AiBoss
{
	public class NeedleBigBossAI : ActorAI
	{

		QueueWorkerHandle handleThink;
		ActorActionTargetContext actionContext;
		ActorMotionActionRunner runnerNeedleShot;
		ActorMotionActionRunner runnerNeedleShot2;
		ActorMotionActionRunner runnerClaw;
		ActorMotionActionRunner runnerStomp;

		enum Patterns
		{
			NEEDLE_SHOT,
			NEEDLE_SHOT2,
			CLAW,
			STOMP,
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
			// The chained assignments null all four runner fields along with the context.
			this.runnerNeedleShot = (this.runnerNeedleShot2 = null);
			this.runnerStomp = (this.runnerClaw = null);
			base.DoClose();
		}


		protected override void OnRun()
		{
			base.OnRun();

			this.actionContext = ActorActionTargetContext.Build(Actor);

			this.runnerNeedleShot = this.actionContext["needle-shot"];
			this.runnerNeedleShot2 = this.actionContext["needle-shot2"];
			this.runnerClaw = this.actionContext["claw"];
			this.runnerStomp = this.actionContext["stomp"];

			this.handleThink = this.StartJob(this.CO_Think());
		}

		protected override void OnTick(float local_delta)
		{
			base.OnTick(local_delta);

			BattleEntity entity = Actor.TargetSensor.AnyTarget;

			Actor.AiBoard.Target = entity;
			Actor.LookAiTarget(false);
		}

		IEnumerator CO_Think()
		{
			Patterns[] patterns = new[]{
				Patterns.CLAW,
				Patterns.NEEDLE_SHOT,
				Patterns.STOMP,
				Patterns.NEEDLE_SHOT2,
			};
			int pindex = 0;
			while (true)
			{
				// Maps the pattern to its runner. The order runs CLAW, NEEDLE_SHOT, STOMP,
				// NEEDLE_SHOT2, and returns to CLAW when pindex reaches 4.
				var r = this.GetPatternRunner(patterns[pindex]);
				yield return CO_ExecuteAction(r);

				// ローテーション
				pindex ++;
				if(pindex >=patterns.Length)
				{
					pindex = 0;
				}

				yield return ScheduleExtension.WaitScaledSec(1.5f);
			}
		}

		ActorMotionActionRunner GetPatternRunner(Patterns p)
		{
			switch(p)
			{
				case Patterns.NEEDLE_SHOT: return this.runnerNeedleShot;
				case Patterns.NEEDLE_SHOT2: return this.runnerNeedleShot2;
				case Patterns.CLAW: return this.runnerClaw;
				case Patterns.STOMP: return this.runnerStomp;
			}
			// Reached only by an enum value outside the four cases, which yields a null runner.
			return null;
		}

	}

}
