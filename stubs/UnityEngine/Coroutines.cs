// Stand-in for Unity's coroutines (Unity engine): Coroutine, the yield instructions and
// AsyncOperation. The engine loop steps every running coroutine once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// A handler added after Complete has run is never called in this stub, whereas Unity calls
        /// a handler registered on an already completed operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            done = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        Func<bool> ready;
        Coroutines.Phase phase;
        int stepFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner?.coroutines.Remove(this);
        }

        internal bool IsReady(Coroutines.Phase now)
        {
            return !done && now == phase && (phase == Coroutines.Phase.EndOfFrame || Time.frameCount > stepFrame) && (ready == null || ready());
        }

        /// Runs the coroutine until its next yield.
        internal void Step()
        {
            stepFrame = Time.frameCount;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                phase = Coroutines.Phase.Update;
                ready = null;
                switch (y)
                {
                    case null:
                        break;
                    case WaitForEndOfFrame _:
                        phase = Coroutines.Phase.EndOfFrame;
                        break;
                    case WaitForFixedUpdate _:
                        phase = Coroutines.Phase.Fixed;
                        break;
                    case Coroutine c:
                        ready = () => c.done;
                        break;
                    case AsyncOperation op:
                        ready = () => op.isDone;
                        break;
                    case CustomYieldInstruction cy:
                        ready = () => !cy.keepWaiting;
                        break;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                }
                return;
            }
        }
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, Fixed, EndOfFrame }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner?.coroutines.Add(c);
            running.Add(c);
            c.Step();
            return c;
        }

        internal static void Run(Phase phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) { continue; }
                if (c.owner != null && (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)) { c.Stop(); continue; }
                if (c.IsReady(phase)) { c.Step(); }
            }
            running.RemoveAll(c => c.done);
        }
    }
}
