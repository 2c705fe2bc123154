/*
 * Extension awaiters that let async code wait on Unity time: awaiting an IEnumerator steps it once
 * per update, awaiting a float waits that many scaled seconds, and the other helpers wait in
 * unscaled seconds or in a Chronos Timeline's own time.
 */
using Chronos;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityAsync;
using UnityEngine;

namespace Evnonex
{
    public static class AwaitExtention
    {
        // yield return null; 사용하여 코루틴 루프를 구성한 경우, update 에서
        // 대기를 수행하도록 강제해주는 메서드
        // 만약 yield return null; 에서 대기가 필요한 경우 대기하도록 해줌
        static async Task CoroutineUpdateWrapper(IEnumerator routine)
        {
            // Each MoveNext is followed by one update wait; the yielded value is never read, so
            // yielding a WaitForSeconds still costs just one update.
            while (routine.MoveNext())
                await Await.NextUpdate();
        }

        public static TaskAwaiter GetAwaiter(this IEnumerator routine)
        {
            return CoroutineUpdateWrapper(routine).GetAwaiter();
        }
        public static UnityAsync.AsyncBehaviour.UnityAwaiter GetAwaiter(this float sec)
        {
            return Await.Seconds(sec);
        }

        public static UnityAsync.AsyncBehaviour.UnityAwaiter UnscaleSecAwaiter(this float sec)
        {
            return Await.SecondsUnscaled(sec);
        }

        static async Task TimelineWaitSeconds(Timeline timescaler, float sec)
        {
            float end = timescaler.time + sec;
            while (end > timescaler.time)
            {
                await Await.NextUpdate();
            }
        }

        public static TaskAwaiter TimelineSecAwaiter(this Timeline timescaler, float sec)
        {
            return TimelineWaitSeconds(timescaler, sec).GetAwaiter();
        }
    }
}
