/*
 * Runs IEnumerator routines on a QueueWorker, advancing each queued routine by one step per
 * Update. When a routine yields another IEnumerator, the inner one is wrapped and queued under a
 * new handle made from the outer routine's handle. The outer routine is queued again with its
 * original handle only after the inner one ends, so nested routines finish before their caller
 * resumes.
 */
using System.Collections;

namespace Evnonex.QueueWorker
{
    public class EnumeratorDispatcher : System.IDisposable
    {
        public EnumeratorDispatcher(int capacity)
        {
            queueWorker = new QueueWorker<IEnumerator>(capacity);
        }

        public QueueWorkerHandle StartRoutine(IEnumerator routine)
        {
            return queueWorker.Enqueue(routine);
        }

        public void Update()
        {
            queueWorker.ExecuteAll(Dispatch);
        }

        bool Dispatch(IEnumerator routine, QueueWorkerHandle handle)
        {
            // A finished routine returns false and is not queued again.
            if (routine.MoveNext())
            {
                var nest = routine.Current as IEnumerator;
                if (nest != null)
                {
                    var continuation = handle.CreateHandle();
                    // The outer routine leaves the queue here and comes back only from the end of
                    // EnumeratorWrap.
                    queueWorker.Enqueue(EnumeratorWrap(nest, routine, handle), continuation);

                    return true;
                }

                // Any other yield, including null, re-queues the routine with the same handle for
                // the next Update.
                queueWorker.Enqueue(routine, handle);

                return true;
            }

            return false;
        }

        IEnumerator EnumeratorWrap(IEnumerator routine, IEnumerator continuation, QueueWorkerHandle continuation_handle)
        {
            while (routine.MoveNext())
            {
                // Values from the inner routine, including further IEnumerators, pass through to
                // Dispatch, so nesting works at any depth.
                yield return routine.Current;
            }

            queueWorker.Enqueue(continuation, continuation_handle);
        }

        public void Dispose()
        {
            // Further Dispose calls do nothing once the worker has been released.
            if (queueWorker == null)
            {
                return;
            }

            queueWorker.Dispose();
            queueWorker = null;
        }

        QueueWorker<IEnumerator> queueWorker;
    }
}
