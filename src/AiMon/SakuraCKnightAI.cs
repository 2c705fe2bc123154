/*
 * Controls a weapon-carrying servant knight that picks its attacks from the actor's action map.
 * OnRun wraps each action in a WartsActionContext holding its model, sensor and cooldown time,
 * sorts them by descending priority, and indexes them by state name. The think loop keeps a
 * move-tracing job running. Whenever the arts controller is ready, it runs the first context whose
 * sensor has a target, whose cooldown has passed and whose stamina cost can be paid. As an
 * ISakuraBossServant, it can be told to follow the boss or to fire a named combination attack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evnonex.QueueWorker;
using UnityEngine;

namespace Evnonex.AiMon
{
	/// <summary>
	/// Runtime state for one action. executableTime is the Time.time from which the action may run
	/// again.
	/// </summary>
	public class WartsActionContext : IClosable
	{
		public string stateName;
		public BattleActorActionModel model;
		public float executableTime;
		public int runCount;
		public Evnonex.AiBoss.ActorActionSensor sensor;

		public void Close()
		{
			this.model = null;
			this.sensor = null;
		}
	}

	public class SakuraCKnightAI : ActorAI, Evnonex.AiMon.ISakuraBossServant, IWeaponActorAI
	{
		Dictionary<string, WartsActionContext> wartsContextMap;
		List<WartsActionContext> wartsContexts;

		QueueWorkerHandle handleThink;

		AiActionMoveTraceActor tracer;
		QueueWorkerHandle handleMoving;

		WeaponActor WActor => this.Actor as WeaponActor;

		AiActorLiveModel AiLiveModel => this.Actor.LiveModel as AiActorLiveModel;

		protected override void DoClose()
		{
			handleThink?.Invalidate();
			handleThink = null;
			handleMoving?.Invalidate();
			handleMoving = null;

			tracer?.Dispose();
			tracer = null;

			wartsContextMap = null;
			wartsContexts = null;

			base.DoClose();
		}

		protected override void OnRun()
		{
			base.OnRun();

			var amodel = this.AiLiveModel;
			wartsContextMap = new Dictionary<string, WartsActionContext>(StringComparer.Ordinal);
			wartsContexts = new List<WartsActionContext>(amodel.Actions.actionMap.Count);
			foreach (var elem in amodel.Actions.actionMap)
			{
				var sensor = ActorMotionActionRunner.GetSensor(this.Actor, elem.Value);
				// Actions without a sensor get no mask, and GetExecutableArtsContext skips them.
				if (sensor) sensor.detectMask = this.Actor.EntityInfo.GetAttackTargetEntity();

				// Starting executableTime at the current time makes every action ready on the
				// first check.
				var context = new WartsActionContext(){
					stateName = elem.Key,
					model = elem.Value,
					executableTime = Time.time,
					runCount = 0,
					sensor = sensor,
				};

				wartsContexts.Add(context);
			}
			// Sorted before the map is filled, so GetExecutableArtsContext scans from highest
			// priority down. List.Sort is unstable, so actions with equal priority have no fixed
			// order.
			wartsContexts.Sort(SortByPriority);
			for (int i=0, imax=wartsContexts.Count; i<imax; ++i)
			{
				var context = wartsContexts[i];
				wartsContextMap.Add(context.stateName, context);
			}

			this.handleThink = StartJob(CO_Think());
		}

		int SortByPriority(WartsActionContext a, WartsActionContext b)
		{
			int ap = a.model.priority;
			int bp = b.model.priority;
			if (ap > bp) return -1;	//降順
			if (ap < bp) return 1;
			return 0;
		}

		protected override void OnTick(float local_delta)
		{
			base.OnTick(local_delta);
			var target = this.Actor.TargetSensor.AnyTarget;
			this.Actor.AiBoard.Target = target;
			this.Actor.LookAiTarget(false);
		}

		IEnumerator CO_Think()
		{
			
			AiActionMoveTraceTarget t = new AiActionMoveTraceTarget();
			this.handleMoving = StartJob(t.Run(this.Actor));

			while(true)
			{
				yield return this.WaitUntil(()=>{
					return this.WActor.ArtsController.EnableExecuteAction;
				});

				var context = GetExecutableArtsContext();
				if (context != null)
				{
					this.WActor.ArtsController.ManualRunArts(false, context.stateName);
					Alert(AlertTimingFlags.LEVEL3);

					yield return this.WaitUntil(()=>{
						return !this.WActor.ArtsController.IsRunning;
					});
					// The cooldown counts from the end of the arts. For example, a recastTime of 4
					// with the arts finishing at time 10 makes the action ready again from 14.
					context.executableTime = Time.time + context.model.recastTime;
					yield return ScheduleExtension.WaitScaledSec(2f);
				}

				// Yields one frame when nothing could run, so the check repeats every frame.
				yield return null;
			}
		}

		void Alert(AlertTimingFlags level)
		{
			var alert = new Evnonex.Effects.ActorAlert()
			{
				dir = WActor.LookDirection,
				pos = WActor.BodyCenterPosition,
			};
			alert.Run(this.WActor, level);
			Stage.Shared.AddMortalObject(alert);
		}

		WartsActionContext GetExecutableArtsContext()
		{
			float time = Time.time;
			for (int i=0, imax=wartsContexts.Count; i<imax; ++i)
			{
				var context = wartsContexts[i];
				// TryPayCost is evaluated last, so stamina is spent only for a context that
				// already passed the sensor and cooldown checks. The first context that can pay is
				// returned.
				if (context.sensor != null && context.sensor.HasTarget && context.executableTime <= time
					&& this.Actor.Stamina.TryPayCost(context.model.cost)
				)
				{
					return context;
				}
			}

			return null;
		}

		#region ISakuraBossServant

		public void HandleFollowMe(BattleActor boss)
		{
			// Drops whichever movement job is running, including the target trace started in
			// CO_Think, and replaces it with tracing the boss.
			handleMoving?.Invalidate();
			handleMoving = null;
			tracer = new AiActionMoveTraceActor()
			{
				traceTarget = boss,
			};
			handleMoving = StartJob(tracer.Run(this.Actor));
		}

		public void HandleRunCombination(Evnonex.AiMon.SakuraBossCombinationTypes type)
		{
			// Combination attacks bypass the cooldown, stamina and sensor checks, and do nothing
			// if the controller is not ready. The dictionary indexer throws KeyNotFoundException
			// if the action map has no such name.
			switch(type)
			{
			case Evnonex.AiMon.SakuraBossCombinationTypes.THRUST:
				{
					if (this.WActor.ArtsController.EnableExecuteAction)
					{
						var c = wartsContextMap["stab-strike"];
						this.WActor.ArtsController.ManualRunArts(false, c.stateName);
					}
				}
				break;
			case Evnonex.AiMon.SakuraBossCombinationTypes.THROW_SPEAR:
				{
					if (this.WActor.ArtsController.EnableExecuteAction)
					{
						var c = wartsContextMap["rapid-assault"];
						this.WActor.ArtsController.ManualRunArts(false, c.stateName);
					}
				}
				break;
			}
		}

		public bool TestEvasion(Damage damage, Collider2D part)
		{
			// Never evades.
			return false;
		}

        public void OnArtsWillBegin()
        {
        }

        #endregion
    }
}
