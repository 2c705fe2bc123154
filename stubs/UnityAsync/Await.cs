// Stand-in for UnityAsync.Await (UnityAsync plug-in): awaitables that resume on a later frame of
// the engine loop, never on another thread and never by real waiting.
using System;
using System.Collections;
using UnityEngine;

namespace UnityAsync
{
    public static class Await
    {
        /// Resumes once the condition holds; at once if it already does.
        public static AsyncBehaviour.UnityAwaiter Until(Func<bool> condition)
        {
            if (condition == null) { throw new ArgumentNullException(nameof(condition)); }
            return new AsyncBehaviour.UnityAwaiter(condition, false);
        }

        /// Resumes in the next frame's update.
        public static AsyncBehaviour.UnityAwaiter NextUpdate()
        {
            return new AsyncBehaviour.UnityAwaiter(() => true, true);
        }

        /// Resumes once this many seconds of game time (scaled by Time.timeScale) have passed.
        public static AsyncBehaviour.UnityAwaiter Seconds(float seconds)
        {
            float until = Time.time + seconds;
            return new AsyncBehaviour.UnityAwaiter(() => Time.time >= until - 1e-5f, true);
        }

        /// Resumes once this many seconds of unscaled time have passed.
        public static AsyncBehaviour.UnityAwaiter SecondsUnscaled(float seconds)
        {
            float until = Time.unscaledTime + seconds;
            return new AsyncBehaviour.UnityAwaiter(() => Time.unscaledTime >= until - 1e-5f, true);
        }

        /// Runs the routine as a coroutine owned by no object, and resumes when it has finished.
        public static AsyncBehaviour.UnityAwaiter Coroutine(IEnumerator routine)
        {
            if (routine == null) { throw new ArgumentNullException(nameof(routine)); }
            UnityEngine.Coroutine running = Coroutines.Start(null, routine);
            return new AsyncBehaviour.UnityAwaiter(() => running.done, true);
        }
    }
}
