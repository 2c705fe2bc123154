/*
 * Runs the large sakura boss as a fixed six-step cycle of hammer, tail and leaf-throw actions,
 * with a 3.5 scaled-second pause after each one. OnRun resolves the motion runners by name from an
 * action context and then starts the think job. DoClose stops the job and disposes the context.
 * The tail step picks one of three variants from the hero's vertical offset.
 */
using System.Collections;
using System.Collections.Generic;
using Evnonex.QueueWorker;
using UnityEngine;

namespace Evnonex.AiBoss
{
	public class SakuraBigBossAI : ActorAI
	{
		private enum Patterns
		{
			HAMMER,
			TAIL,
			LEAF_THROW,
		}

		QueueWorkerHandle handleThink;

		ActorActionTargetContext actionContext;
		ActorMotionActionRunner runnerHammer;
		ActorMotionActionRunner runnerTailTop;
		ActorMotionActionRunner runnerTailMid;
		ActorMotionActionRunner runnerTailDown;
		ActorMotionActionRunner runnerLeafThrow;

		MonsterUnit Monster => this.Actor.GetComponent<MonsterUnit>();

		AiActorLiveModel AiLiveModel => this.Actor.LiveModel as AiActorLiveModel;


		protected override void DoClose()
		{
			handleThink?.Invalidate();
			handleThink = null;
			actionContext?.Dispose();
			actionContext = null;
			this.runnerHammer = this.runnerTailTop = this.runnerTailMid = this.runnerTailDown = null;
			this.runnerLeafThrow = null;

			base.DoClose();
		}

		protected override void OnRun()
		{
			base.OnRun();
			actionContext = ActorActionTargetContext.Build(this.Actor);
			this.runnerHammer = this.actionContext["hammer"];
			this.runnerTailTop = this.actionContext["tail-top"];
			this.runnerTailMid = this.actionContext["tail-mid"];
			this.runnerTailDown = this.actionContext["tail-down"];
			this.runnerLeafThrow = this.actionContext["leaf-throw"];

			this.handleThink = StartJob(CO_Think());
		}

		protected override void OnTick(float local_delta)
		{
			base.OnTick(local_delta);
			var target = this.Actor.TargetSensor.AnyTarget;
			this.Actor.AiBoard.Target = target;
			// Passes false whatever the target is.
			this.Actor.LookAiTarget(false);
		}

		IEnumerator CO_Think()
		{
			Patterns[] patterns = new Patterns[]{
				Patterns.HAMMER,
				Patterns.TAIL,
				Patterns.HAMMER,
				Patterns.TAIL,
				Patterns.HAMMER,
				Patterns.LEAF_THROW,
			};
			int pindex = 0;

			while (true)
			{
				// The runner is chosen fresh at each step, so the tail variant reflects where the
				// hero is at that moment.
				var r = GetPatternRunner(patterns[pindex]);
				yield return CO_ExecuteAction(r);
				pindex++;
				if (pindex >= patterns.Length) pindex = 0;
				yield return ScheduleExtension.WaitScaledSec(3.5f);
			}
		}

		ActorMotionActionRunner GetPatternRunner(Patterns p)
		{
			switch (p)
			{
				case Patterns.HAMMER:
				{
					return runnerHammer;
				}
				case Patterns.TAIL:
				{
					var epos = BattleStage.Shared.Hero.WorldPosition2D;
					var pos = this.Actor.WorldPosition2D;
					float diffY = epos.y - pos.y;

					// 1.28 or more units above the boss picks the top swing, 1.28 or more below
					// picks the bottom one, and anything in between picks the middle. For example,
					// a hero at y 3 and a boss at y 1 give a diffY of 2, so top.
					if (diffY > 0 && Mathf.Abs(diffY) >= 1.28f)
						return runnerTailTop;
					else if (diffY < 0 && Mathf.Abs(diffY) >= 1.28f)
						return runnerTailDown;
					else
						return runnerTailMid;
				}
				case Patterns.LEAF_THROW:
				{
					return runnerLeafThrow;
				}
			}

			// Reached only for a value outside the enum's three cases.
			return null;
		}
	}
}
