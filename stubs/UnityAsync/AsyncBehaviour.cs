// Stand-in for UnityAsync.AsyncBehaviour and its UnityAwaiter (UnityAsync plug-in): the awaiter
// hands its continuation to the engine loop, which runs it on a later frame once it is ready.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityAsync
{
    public abstract class AsyncBehaviour : MonoBehaviour
    {
        public sealed class UnityAwaiter : INotifyCompletion
        {
            readonly Func<bool> isReady;
            readonly bool waitsAFrame;

            internal UnityAwaiter(Func<bool> isReady, bool waitsAFrame)
            {
                this.isReady = isReady;
                this.waitsAFrame = waitsAFrame;
            }

            public UnityAwaiter GetAwaiter() { return this; }

            /// True when the awaiting code may go on at once, without waiting for a frame.
            public bool IsCompleted { get { return !waitsAFrame && isReady(); } }

            public void OnCompleted(Action continuation)
            {
                Engine.Schedule(isReady, continuation);
            }

            public void GetResult() { }
        }
    }
}
