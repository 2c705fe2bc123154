using System.Collections;
using System.Collections.Generic;
using Evnonex.QueueWorker;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Base of every actor AI: a component on the actor's object that BattleActor starts with Run.
    /// While running, each Update ticks the AI with the actor's delta time and then steps its jobs.
    /// A job is a coroutine: a yielded IEnumerator runs nested until it ends, a yielded float waits
    /// that many scaled seconds, anything else waits one frame.
    /// </summary>
    public abstract class ActorAI : ClosableMonoBehaviour
    {
        public BattleActor Actor { get; protected set; }

        private bool running;
        private bool paused;

        /// <summary>
        /// False before OnRun, while paused and after Close.
        /// </summary>
        public bool IsRunning => running && !paused;

        private QueueWorker<Job> jobs;
        private int runFrame;

        protected override void Awake()
        {
            base.Awake();
            jobs = new QueueWorker<Job>(QueueWorker<Job>.kSMALL);
        }

        protected override void DoClose()
        {
            running = false;
            if (Actor != null && Actor.Hp != null)
                Actor.Hp.DamagedWithHit -= Handle_DamagedWithHit;
            // The queue is only dropped, not disposed: Close can come from inside a job step.
            jobs = null;
            Actor = null;
        }

        /// <summary>
        /// Ticking starts on the next frame, once whoever started the actor has set it up.
        /// </summary>
        public void Run(BattleActor actor)
        {
            Actor = actor;
            runFrame = Time.frameCount;
            OnRun();
        }

        /// <summary>
        /// Closes this AI and destroys its component; the actor stays.
        /// </summary>
        public void Destroy()
        {
            Close();
            Destroy(this);
        }

        /// <summary>
        /// A disabled AI (or one on an inactive object) pauses, and resumes when enabled again.
        /// </summary>
        private void OnDisable()
        {
            if (running && !paused) OnPause();
        }

        private void OnEnable()
        {
            if (running && paused) OnResume();
        }

        /// <summary>
        /// Subclasses set up before or after this call; ticking starts once it has run.
        /// </summary>
        protected virtual void OnRun()
        {
            // An actor without hp (a servant shown in the menus) is never hit.
            if (Actor.Hp != null)
            {
                Actor.Hp.DamagedWithHit -= Handle_DamagedWithHit;
                Actor.Hp.DamagedWithHit += Handle_DamagedWithHit;
            }
            running = true;
        }

        /// <summary>
        /// Drops a board target that has died or gone away, so no AI keeps acting on it.
        /// </summary>
        protected virtual void OnTick(float local_delta)
        {
            var target = Actor.AiBoard.Target;
            if (target != null && !target.IsValidTarget(false))
                Actor.AiBoard.Target = null;
        }

        protected virtual void OnPause()
        {
            paused = true;
        }

        protected virtual void OnResume()
        {
            paused = false;
        }

        /// <summary>
        /// A hit from an attacker the AI has not targeted yet makes the attacker its target.
        /// </summary>
        public virtual void OnDamagedWithHit(HpUnit hp, HitContext hit)
        {
            if (Actor.AiBoard.Target == null && hit.attacker != null)
                Actor.AiBoard.Target = hit.attacker.Hp;
        }

        private void Handle_DamagedWithHit(HpUnit hp, HitContext hit)
        {
            if (IsRunning) OnDamagedWithHit(hp, hit);
        }

        private void Update()
        {
            if (!IsRunning || Time.frameCount <= runFrame) return;
            OnTick(Actor.ActorDeltaTime);
            // The tick may have closed or paused the AI.
            if (IsRunning) jobs.ExecuteAll(DispatchJob);
        }

        #region job

        public QueueWorkerHandle StartJob(IEnumerator routine)
        {
            return jobs.Enqueue(new Job(routine));
        }

        public void StopJob(QueueWorkerHandle handle)
        {
            handle?.Invalidate();
        }

        private bool DispatchJob(Job job, QueueWorkerHandle handle)
        {
            // Only a live AI keeps its jobs queued.
            if (!job.Step() || jobs == null) return false;
            jobs.Enqueue(job, handle);
            return true;
        }

        private class Job
        {
            private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>(4);
            private float waitEndTime;

            public Job(IEnumerator routine)
            {
                stack.Push(routine);
            }

            /// <summary>
            /// Returns false once the outermost routine has ended. A parent resumes one step after
            /// its nested routine ends.
            /// </summary>
            public bool Step()
            {
                if (waitEndTime > Time.time) return true;
                while (stack.Count > 0)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        return stack.Count > 0;
                    }

                    var current = top.Current;
                    if (current is IEnumerator nest)
                    {
                        stack.Push(nest);
                        continue;
                    }
                    if (current is float sec) waitEndTime = Time.time + sec;
                    return true;
                }
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Waits until the action controller is free, the action's recast is over and its stamina
        /// cost is paid, executes it, then waits until the controller can take a new action again.
        /// </summary>
        public IEnumerator CO_ExecuteAction(ActorMotionActionRunner action)
        {
            var controller = Actor.CachedActionController;
            while (!controller.EnableExecuteAction || action.ExecutableTime > Actor.ActorTime
                || !Actor.Stamina.TryPayCost(action.Model.cost))
            {
                yield return null;
            }

            action.SetupAnyTarget();
            if (!controller.Execute(action)) yield break;

            yield return this.WaitUntil(() => controller.EnableExecuteAction);
        }
    }
}
