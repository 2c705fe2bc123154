using System.Collections;
using Evnonex.Effects;

namespace Evnonex
{
    /// <summary>
    /// A monster action that warns before it strikes: an ALERT timing event shows an ActorAlert
    /// with the event's AlertTimingFlags, and OnAlertComplete runs when the alert is over. hitIndex
    /// counts the hit events of the current execution, from 0.
    /// </summary>
    public abstract class AlertMotionAction : ActorMotionActionRunner
    {
        protected int hitIndex;

        private Scheduler.UpdateHandle handleAlert;

        protected override void DoClose()
        {
            handleAlert.Invalidate();
            base.DoClose();
        }

        public override void Handle_TimingHitEventTriggered(TimingEventData.Info info, MotionVar vars)
        {
            base.Handle_TimingHitEventTriggered(info, vars);
            ++hitIndex;
        }

        public override void Handle_TimingGenericEventTriggered(TimingEventData.Info info, MotionVar vars)
        {
            if (info.type == TimingTypes.ALERT)
                StartAlert((AlertTimingFlags)info.flag);
            base.Handle_TimingGenericEventTriggered(info, vars);
        }

        /// <summary>
        /// A stopped action no longer waits for its alert; the sign itself fades on its own.
        /// </summary>
        protected override void InternalStopExecution(bool motion_finished)
        {
            handleAlert.Invalidate();
            hitIndex = 0;
        }

        protected abstract void OnAlertComplete();

        private void StartAlert(AlertTimingFlags flags)
        {
            var alert = new ActorAlert()
            {
                dir = Actor.LookDirection,
                pos = Actor.BodyCenterPosition,
            };
            alert.Run(Actor, flags);
            Stage.Shared.AddMortalObject(alert);
            CO_WaitAlert(alert).StartSchedulerUpdate(ref handleAlert);
        }

        private IEnumerator CO_WaitAlert(ActorAlert alert)
        {
            while (!alert.IsDead)
                yield return null;
            handleAlert.Invalidate();
            OnAlertComplete();
        }
    }
}
