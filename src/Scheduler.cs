using System;
using System.Collections;
using System.Collections.Generic;
using Evnonex.QueueWorker;
using UnityEngine;
using Chronos;

namespace Evnonex
{
    /// <summary>
    /// update와 비슷
    /// </summary>
    public class Scheduler : ClosableMonoBehaviour
    {
        [Flags]
        public enum UpdateTypes
        {
            NONE = 0,
            UPDATE = 1 << 0,
            LATE_UPDATE = 1 << 1,
            FIXED_UPDATE = 1 << 2
        }

        protected static Scheduler shared = null;

        /// <summary>
        /// key를 정해서 비슷한 요청을 한꺼번에 처리할 수 있는 기능이 있음.
        /// </summary>
        protected Dictionary<object, LinkedListNode<ScheduleContext>> activeSchedules = new Dictionary<object, LinkedListNode<ScheduleContext>>();

        protected LinkedList<ScheduleContext> schedules = new LinkedList<ScheduleContext>();
        private readonly List<ScheduleContext> reserveAdd = new List<ScheduleContext>(8);
        private readonly List<LinkedListNode<ScheduleContext>> reserveRemove = new List<LinkedListNode<ScheduleContext>>(8);
        
        private QueueWorker.EnumeratorDispatcher updateDispatcher = new EnumeratorDispatcher(128);
        private QueueWorker.EnumeratorDispatcher lateUpdateDispatcher = new EnumeratorDispatcher(64);
        private QueueWorker.EnumeratorDispatcher fixedUpdateDispatcher = new EnumeratorDispatcher(16);

        public static WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
        public static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
        
        public static Scheduler Shared
        {
            get
            {
                return shared;
            }
        }

        public static void Create()
        {
            var existCenter = FindObjectOfType<Scheduler>();

            if (existCenter != null)
            {
                shared = existCenter;
            }
            else
            {
                var obj = StaticFramework.GetOrCreate();
                shared = obj.AddComponent<Scheduler>();
            }
        }

        public static void Destroy()
        {
            if (shared != null)
            {
                Destroy(shared);
            }
        }

        public static void Pooling()
        {
            CacheManager.Shared.ClaimLightPoolItem<ScheduleContext>();
            CacheManager.Shared.WarmUpLightPool<ScheduleContext>(
                8,
                (count, result) =>
                {
                    for (int i = 0; i < count; ++i)
                    {
                        result.Add(new ScheduleContext());
                    }
                },
                (o) =>
                {
                    (o as ScheduleContext).Close();
                }
            );
        }

        public static bool IsExistSharedInstance
        {
            get { return shared != null; }
        }

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
            
            if (shared != null)
            {
                Destroy(shared);
            }

            shared = this;

            IsInitialized = false;
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        void Start()
        {
            IsInitialized = true;
            DispatchReservedSchedule();
        }

        public override void ClearEvent()
        {
            base.ClearEvent();
            
            FixedUpdating = null;
            WillUpdate = null;
            LateUpdating = null;
        }

        protected override void DoClose()
        {
            activeSchedules.Clear();
            activeSchedules = null;

            schedules.Clear();
            schedules = null;

            if (shared == this)
            {
                shared = null;
            }
        }

        /// <summary>
        /// 스케줄 등록.
        /// </summary>
        /// <param name="owner">관리 오너</param>
        /// <param name="ignore_timescale">time scale에 영향을 무시한다. 불필요하게 영향주지마라</param>
        public static ScheduleContext NextFrame(object owner, Action action, bool ignore_timescale = false)
        {
            return NextFrameOnceWithKey(owner, null, action, ignore_timescale);
        }
        
        public static ScheduleContext NextFrame(Action action, bool ignore_timescale = false)
        {
            return NextFrameOnceWithKey(null, action, ignore_timescale);
        }
        
        public static ScheduleContext NextFrameOnceWithKey(object owner, object key, Action action,
            bool ignore_timescale = false)
        {
            return SetWithKey(owner, key, _ => { action(); }, 0.001f, 1, ignore_timescale);
        }
        
        public static ScheduleContext NextFrameOnceWithKey(object key, Action action,
            bool ignore_timescale = false)
        {
            return SetWithKey(null, key, _ => { action(); }, 0.001f, 1, ignore_timescale);
        }
        
        public static ScheduleContext Set(object owner, Action<int> interval_action, float delay_sec = 1f, int run_count = 1, bool ignore_timescale = false)
        {
            return SetWithKey(owner, null, interval_action, delay_sec, run_count, ignore_timescale);
        }
        
        public static ScheduleContext Set(Action<int> interval_action, float delay_sec = 1f, int run_count = 1, bool ignore_timescale = false)
        {
            return SetWithKey(null, null, interval_action, delay_sec, run_count, ignore_timescale);
        }

        /// <summary>
        /// key를 정해서 동일한 key의 스케줄을 지워서 구독 스팸 방지. Set 형태로 재작성하기 쉽다.
        /// </summary>
        public static ScheduleContext SetWithKey(object owner, object key, Action<int> interval_action, float delay_sec = 1f, int run_count = 1,
            bool ignore_timescale = false)
        {
            if (shared == null || shared.schedules == null)
            {
                return null;
            }

            ScheduleContext context;
            
            // 쌓인 스케줄은 업데이트 될 여지 없기 때문에
            // 재 dispatch되지 않을 수 있기 때문에 pool 대신 new
            if (!shared.IsInitialized)
            {
                context = new ScheduleContext();
            }
            else
            {
                context = CacheManager.Shared.ClaimLightPoolItem<ScheduleContext>();
            }
            
            context.Init(owner, key, delay_sec, run_count, interval_action, ignore_timescale);

            if (!shared.IsInitialized || shared.IsAddLock)
            {
                shared.reserveAdd.Add(context);
                return context;
            }

            Del(context.key);
            shared.InternalAdd(context);

            return context;
        }

        private void InternalAdd(ScheduleContext context)
        {
            activeSchedules[context.key] = shared.schedules.AddLast(context);

            // delay == 0 인경우 바로 실행하고 실행 상황에 따라 지운다.
            if (context.delay <= 0)
            {
                context.RunNow();

                if (context.ShouldFinish)
                {
                    Del(context.key);
                }
            }
        }

        private void InternalRemove(LinkedListNode<ScheduleContext> node)
        {
            var context = node.Value;
            activeSchedules.Remove(context.key);
            if (isAddLock)
            {
                reserveRemove.Add(node);
                return;
            }
            schedules.Remove(node);
            context.ReleaseOrClose();
        }

        private bool IsActive(LinkedListNode<ScheduleContext> node)
        {
            LinkedListNode<ScheduleContext> mapped;
            return activeSchedules.TryGetValue(node.Value.key, out mapped) && mapped == node;
        }


        public static bool Del(object key)
        {
            try
            {
                LinkedListNode<ScheduleContext> node_found;

                if (shared.activeSchedules.TryGetValue(key, out node_found))
                {
                    shared.InternalRemove(node_found);
                    return true;
                }
            }
            catch (Exception e)
            {
#if UNITY_EDITOR
                DLog.LogError("DelSchedule Take action is failed - key:" + key + ", reason:" + e.Message);
#endif
            }

            return false;
        }

        public static void RemoveScheduleWithOwner(object owner)
        {
            if (shared == null || shared.IsClosed)
            {
                return;
            }
            
            var schedules = shared.schedules;

            LinkedListNode<ScheduleContext> node = schedules.First, next_node;
            while (node != null)
            {
                next_node = node.Next;

                var context = node.Value;
                if (context.owner != null && context.owner == owner && shared.IsActive(node))
                {
                    shared.InternalRemove(node);
                }
                
                node = next_node;
            }
        }

        /// <summary>
        /// key를 가진 스케줄을 실행시키고 지운다. 애초 지워질 스케줄인 경우 delay는 무시하고 바로 실행한다.
        /// </summary>
        public static bool ForceRunAndDel(object key)
        {
            LinkedListNode<ScheduleContext> node_found;

            if (shared.activeSchedules.TryGetValue(key, out node_found))
            {
                var schedule = node_found.Value;

                do
                {
                    schedule.RunNow();
                } while (!schedule.ShouldFinish && schedule.runLimit > 0);

                shared.InternalRemove(node_found);
                return true;
            }

            return false;
        }

        bool isAddLock;

        bool IsAddLock
        {
            get { return isAddLock || !IsInitialized; }
        }

        void UpdateAndDispatch()
        {
            if (shared == null || !IsInitialized)
            {
                return;
            }

            isAddLock = true;

            float deltaTimeForScheduler = Time.deltaTime;
            var node = schedules.First;
            LinkedListNode<ScheduleContext> node_next;
            
            while (node != null)
            {
                node_next = node.Next;
                var schedule = node.Value;
                if (IsActive(node))
                {
                    schedule.UpdateTime(deltaTimeForScheduler);

                    if (schedule.ShouldFinish && IsActive(node))
                    {
                        InternalRemove(node);
                    }
                }

                node = node_next;
            }

            isAddLock = false;

            for (int i = 0; i < reserveRemove.Count; ++i)
            {
                schedules.Remove(reserveRemove[i]);
                reserveRemove[i].Value.ReleaseOrClose();
            }

            reserveRemove.Clear();

            DispatchReservedSchedule();
        }

        void DispatchReservedSchedule()
        {
            int count = reserveAdd.Count;

            for (int i = 0; i < count; ++i)
            {
                var schedule = reserveAdd[i];
                Del(schedule.key);
                InternalAdd(schedule);
            }

            reserveAdd.Clear();
        }

        public static event Action FixedUpdating;
        public static event Action WillUpdate;
        public static event Action LateUpdating;

        public struct UpdateHandle : IDisposable
        {
            internal QueueWorkerHandle handle;

            public bool IsValid
            {
                get { return !IsInvalid; }
            }

            public bool IsInvalid
            {
                get
                {
                    return handle == null || !handle.IsValid;
                }
            }
            
            internal void Invalidate()
            {
                if (handle == null)
                {
                    return;
                }
                
                handle.Invalidate();
            }
            
            public void Dispose()
            {
                if (handle == null)
                {
                    return;
                }
                
                handle.Invalidate();
                handle = null;
            }
        }
        
        void Update()
        {
            WillUpdate?.Invoke();
            
            UpdateAndDispatch();
            updateDispatcher.Update();
        }

        void LateUpdate()
        {
            LateUpdating?.Invoke();
            lateUpdateDispatcher.Update();
        }

        void FixedUpdate()
        {
            FixedUpdating?.Invoke();
            fixedUpdateDispatcher.Update();
        }

        public static void KillCoroutine(ref Coroutine routine)
        {
            shared.SafeStopCoroutine(ref routine);
        }

        public static UpdateHandle RegisterUpdate(IEnumerator routine)
        {
            if (shared == null){
                return default(UpdateHandle);
            }

            return new UpdateHandle()
            {
                handle = shared.updateDispatcher.StartRoutine(routine)
            };
        }
        
        public static UpdateHandle RegisterLateUpdate(IEnumerator routine)
        {
            if (shared == null){
                return default(UpdateHandle);
            }
            
            return new UpdateHandle()
            {
                handle = shared.lateUpdateDispatcher.StartRoutine(routine)
            };
        }
        
        public static UpdateHandle RegisterFixedUpdate(IEnumerator routine)
        {
            if (shared == null){
                return default(UpdateHandle);
            }
            
            return new UpdateHandle()
            {
                handle = shared.fixedUpdateDispatcher.StartRoutine(routine)
            };
        }
    }

    [Serializable]
    public class ScheduleContext : IClosable, IPoolable, IClearInit
    {
        public object owner;
        public object key;
        public float delay;
        public int runLimit;
        public Action<int> action;
        public event Action<ScheduleContext> Completed;

        public float elapsedSec;

        public bool ShouldFinish
        {
            get { return runLimit > 0 && runLimit <= runIndex; }
        }

        public int runIndex;
        public bool ignoreTimeScale;

        public bool IsInPool { get; set; }

        public IPool LinkedPool { get; set; }

        public void Clear()
        {
            owner = null;
            key = null;
            action = null;
            Completed = null;
        }

        public void Init(object owner, object key, float delay, int run_limit, Action<int> action,
            bool ignore_timescale)
        {
            Init();
            this.owner = owner;
            this.key = key ?? this;
            this.delay = delay;
            this.runLimit = run_limit;
            this.action = action;
            this.ignoreTimeScale = ignore_timescale;
        }
        
        public void Init()
        {
            elapsedSec = 0;
            runIndex = 0;
        }
        
        public void Close()
        {
            Clear();
        }

        public void UpdateTime(float delta_sec)
        {
            elapsedSec += !ignoreTimeScale ? delta_sec : Time.unscaledDeltaTime;
            
            while (elapsedSec >= delay && !ShouldFinish)
            {
                elapsedSec -= delay;
                action(runIndex);

                ++runIndex;

                if (ShouldFinish)
                {
                    Completed?.Invoke(this);
                }

                if (delay <= 0 && runLimit <= 0)
                {
                    break;
                }
            }
        }

        public ScheduleContext RunNow()
        {
            UpdateTime(delay);
            return this;
        }
    }

    public class AsyncToken : IClosable, IEnumerator
    {
        /// <summary>
        /// Complete 이벤트로 호출되는 콜백 릴리즈를 위한 Clear 함수 호출
        /// </summary>
        public virtual void Close()
        {
            Complete = null;
        }

        public event Action<object> Complete;
        public bool isDone = false;
        public float progress = 0f;
        public bool cancel = false;

        public bool MoveNext()
        {
            return !isDone;
        }

        public virtual void Reset()
        {
            Complete = null;
            isDone = false;
            progress = 0;
            cancel = false;
        }

        public object Current
        {
            get { return null; }
        }

        public void OnComplete(object sender)
        {
            Complete?.Invoke(sender);
            isDone = true;
            progress = 1f;
        }
    }

    public static class ScheduleExtension
    {
        public static ScheduleContext DelayRun(this float delay, Action<int> action, int count = 1,
            bool ignore_timescale = false)
        {
            return Scheduler.Set(action, delay, count, ignore_timescale);
        }

        public static IEnumerator WaitTaskWhenAll<T>(this object dummy, IList<System.Threading.Tasks.Task<T>> tasks)
        {
            int count = tasks.Count;
            bool waiting = true;
            while (waiting)
            {
                waiting = false;
                for (int i = 0; i < count; ++i)
                {
                    if (!tasks[i].IsCompleted)
                    {
                        waiting = true;
                        break;
                    }
                }

                if (waiting)
                {
                    yield return null;
                }
            }
        }
        
        public static IEnumerator WaitUntil(this object m, Predicate check)
        {
            while (!check())
            {
                yield return null;
            }
        }
        
        public static IEnumerator WaitSec(this Timeline timeline, float duration)
        {
            var end = timeline.time + duration;

            while (end > timeline.time)
            {
                yield return null;
            }
        }
        
        public static IEnumerator WaitScaledSec(this float duration)
        {
            var end = Time.time + duration;

            while (end > Time.time)
            {
                yield return null;
            }
        }
        
        public static IEnumerator WaitUnscaledSec(this float duration)
        {
            var end = Time.unscaledTime + duration;

            while (end > Time.unscaledTime)
            {
                yield return null;
            }
        }
        
        public static IEnumerator WaitForEndOfFrame(this object dummy)
        {
            yield return Scheduler.waitForEndOfFrame;
        }

        public static void RunSchedulerCoroutine(this IEnumerator routine)
        {
            Scheduler.Shared.SafeStartCoroutine(routine);
        }
        
        public static void RunSchedulerCoroutine(this IEnumerator routine, ref Coroutine holder)
        {
            Scheduler.Shared.SafeStartCoroutine(ref holder, routine);
        }

        public static Scheduler.UpdateHandle StartSchedulerUpdate(this IEnumerator routine)
        {
            return Scheduler.RegisterUpdate(routine);
        }

        public static void StartSchedulerLateUpdate(this IEnumerator routine, ref Scheduler.UpdateHandle handle)
        {
            handle.StopSchedulerUpdate();
            handle = Scheduler.RegisterLateUpdate(routine);
        }
        
        public static void StartSchedulerFixedUpdate(this IEnumerator routine, ref Scheduler.UpdateHandle handle)
        {
            handle.StopSchedulerUpdate();
            handle = Scheduler.RegisterFixedUpdate(routine);
        }

        public static void StartSchedulerUpdate(this IEnumerator routine, ref Scheduler.UpdateHandle handle)
        {
            handle.StopSchedulerUpdate();
            handle = Scheduler.RegisterUpdate(routine);
        }

        public static bool StartSchedulerUpdateIfNotRunning(this object dummy, Func<IEnumerator> gen, ref Scheduler.UpdateHandle handle)
        {
            if (!handle.IsInvalid)
            {
                return false;
            }

            handle = Scheduler.RegisterUpdate(gen());
            return true;
        }

        public static void StopSchedulerUpdate(this Scheduler.UpdateHandle handle)
        {
            handle.Invalidate();
        }
    }
}
