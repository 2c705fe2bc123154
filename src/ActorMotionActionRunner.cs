using UnityEngine;
using Evnonex.AiBoss;

namespace Evnonex
{
    /// <summary>
    /// Base for running one monster action, the twin of WeaponMotionRunner: Init binds actor and
    /// model, SetupAnyTarget aims it, OnExecute starts the timing cursor and the recast, and each
    /// timing event advances the cursor by one.
    /// </summary>
    public abstract class ActorMotionActionRunner : ClosableBase, IMotionActionRunner
    {
        public BattleActor Actor { get; protected set; }

        public BattleActorActionModel Model { get; protected set; }

        /// <summary>
        /// The actor's sensor for this action; null when the model names none.
        /// </summary>
        public ActorActionSensor Sensor { get; protected set; }

        public bool IsRunning { get; protected set; }

        /// <summary>
        /// Actor time from which the action may run again.
        /// </summary>
        public float ExecutableTime { get; protected set; }

        protected int timingIndex;

        protected ActionPointInfo actPointInfo;

        private BattleEntity target;
        private bool isOnetimeInitialized;

        /// <summary>
        /// The ActorActionSensor on the actor's child named by the model's sensor, or null.
        /// </summary>
        public static ActorActionSensor GetSensor(BattleActor actor, BattleActorActionModel model)
        {
            Transform node;
            if (string.IsNullOrEmpty(model.sensorName) || !actor.PositionMap.TryGetValue(model.sensorName, out node))
                return null;
            return node.GetComponent<ActorActionSensor>();
        }

        protected override void DoClose()
        {
            // A runner closed mid-action stops its controller's motion too, so no timing event of
            // that motion reaches it closed.
            if (IsRunning)
                Actor.CachedActionController.Stop();

            target = null;
            Sensor = null;
            Model = null;
            Actor = null;
        }

        /// <summary>
        /// DoOnetimeInit runs on the first Init only; the shared run model it reads is the same for
        /// every execution.
        /// </summary>
        public void Init(BattleActor actor, BattleActorActionModel model)
        {
            IsRunning = false;
            Actor = actor;
            Model = model;
            Sensor = GetSensor(actor, model);
            ExecutableTime = actor.ActorTime;

            if (!isOnetimeInitialized)
            {
                isOnetimeInitialized = true;
                DoOnetimeInit();
            }
        }

        protected abstract void DoOnetimeInit();

        /// <summary>
        /// Aims at what the action's sensor sees, else at the AI's target, else straight ahead, and
        /// turns the actor that way.
        /// </summary>
        public void SetupAnyTarget()
        {
            target = Sensor != null ? Sensor.AnyTarget : null;
            if (target == null)
                target = Actor.AiBoard.Target;

            GetActionDirectionAndPoint(0, ref actPointInfo);
            Actor.Look(actPointInfo.direction, true);
        }

        public void OnExecute()
        {
            timingIndex = 0;
            IsRunning = true;
            ExecutableTime = Actor.ActorTime + Model.recastTime;
            InternalOnExecute();
        }

        protected abstract void InternalOnExecute();

        public abstract void ExecutionUpdateTime(float delta);

        public void OnStopExecution(bool motion_finished)
        {
            InternalStopExecution(motion_finished);
            IsRunning = false;
        }

        protected abstract void InternalStopExecution(bool motion_finished);

        /// <summary>
        /// Timings are listed in the order the events fire; hit and generic events both use one.
        /// </summary>
        public MotionTimingModel CurrentTiming { get { return Model.timings[timingIndex]; } }

        public UnityEngine.Playables.PlayableAsset MotionAsset
        {
            get { return Model.pathMotionAsset.LoadAssetNow<UnityEngine.Playables.PlayableAsset>(); }
        }

        public float MovingScale { get { return Model.movingScale; } }

        public virtual void Handle_TimingHitEventTriggered(TimingEventData.Info info, MotionVar vars)
        {
            MotionTimingModel timing_data = CurrentTiming;

            GetActionDirectionAndPoint(info, vars, ref actPointInfo);

            MotionFxRunner.Spawn(timing_data, Actor, ref actPointInfo);

            InternalHandle_HitEvent(info, vars);
            timingIndex++;
        }

        protected abstract void InternalHandle_HitEvent(TimingEventData.Info info, MotionVar vars);

        public virtual void Handle_TimingGenericEventTriggered(TimingEventData.Info info, MotionVar vars)
        {
            timingIndex++;
        }

        public abstract void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue);

        /// <summary>
        /// Monster actions take their timings from the motion's timing events, not from clip
        /// events.
        /// </summary>
        public virtual void Handle_AniClipEvent(AnimationEvent e)
        {
        }

        public void GetActionDirectionAndPoint(TimingEventData.Info info, MotionVar vars, ref ActionPointInfo result)
        {
            GetActionDirectionAndPoint(info.flag, ref result);
        }

        /// <summary>
        /// Flag 2 (front) takes the look direction; the others aim at the target chosen by
        /// SetupAnyTarget while it is valid, and look ahead without one.
        /// </summary>
        private void GetActionDirectionAndPoint(int flag, ref ActionPointInfo result)
        {
            result.beginPoint = Actor.BodyCenterPosition;
            if (flag != 2 && target != null && target.IsValidTarget(false))
            {
                result.targetPoint = target.GetTargetingPosition();
                result.direction = (result.targetPoint - result.beginPoint).normalized;
                return;
            }
            result.direction = Actor.LookDirection;
            result.targetPoint = result.beginPoint + result.direction;
        }

        /// <summary>
        /// The current timing's damage from the actor's attack power, aimed along the action's
        /// direction.
        /// </summary>
        public Damage BuildTimingDamage()
        {
            var dmg = BattleHelper.BuildDamage(CurrentTiming.damage, Actor);
            dmg.direction = actPointInfo.direction;
            return dmg;
        }
    }
}
