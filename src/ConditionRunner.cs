/*
 * Base for condition runners. DoRun starts the subclass's CO_Run coroutine on the scheduler.
 * OnFinished stops it and reports to the owning DefenseUnit, which then closes the runner; every
 * CO_Run must end by calling OnFinished.
 */
using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// 상태이상 런너 클래스.
    /// </summary>
    public abstract class ConditionRunner : SimpleRunner<DefenseModel>
    {
        public BattleActor actor;
        public DefenseUnit defenseUnit;
        public ConditionTypes type;
        public float life = 100f;
        private Scheduler.UpdateHandle handleRun;

        public override void Close()
        {
            handleRun.Invalidate();
            actor = null;
            defenseUnit = null;
            base.Close();
        }

        protected abstract IEnumerator CO_Run();

        protected void OnFinished() {
            handleRun.Invalidate();
            IsRunning = false;
            // This call comes last because the DefenseUnit handler calls Close, which clears
            // defenseUnit and actor.
            defenseUnit.HandleConditionRunnerDestroyed(type);
        }

        protected override void DoRun() {
            CO_Run().StartSchedulerUpdate(ref handleRun);
        }
    }
}
