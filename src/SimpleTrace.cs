/*
 * Moves an actor toward its blackboard target using the A* Pathfinding Project Seeker on the
 * actor. Init must run before GetTraceRoutine, which is an endless coroutine. The coroutine sends
 * a new path request only after the previous one has completed, waiting at least 0.45 unscaled
 * seconds after each request. The completion callback re-arms requests and passes successful paths
 * to the actor to follow. Enable pauses the loop without ending it, and Dispose cancels any
 * pending request.
 */
using System;
using System.Collections;
using UnityEngine;
using Pathfinding;

namespace Evnonex
{
    public class SimpleTrace : IDisposable
    {
        private ActorAIBlackboard aiBoard;
        private IMovableActor movable;
        private Seeker seeker;

        public CoBool Enable { get; protected set; }
        private bool enableQueryPath = true;

        public void Init(IMovableActor movable, ActorAIBlackboard ai_board)
        {
            this.movable = movable;
            aiBoard = ai_board;
            seeker = movable.Actor.GetComponent<Seeker>();
            Enable = new CoBool(true);
        }

        public IEnumerator GetTraceRoutine()
        {
            enableQueryPath = true;
            // When the blackboard has no target, the last known target position is kept. Before
            // any target exists, that is the actor's own starting position.
            var target_pos = movable.WorldPosition2D;

            while (true)
            {
                // While disabled, wait a frame and skip the rest of the loop body.
                if (!Enable.Value) { yield return null; continue; }

                if (aiBoard.Target != null)
                    target_pos = aiBoard.Target.WorldPosition2D;

                if (!movable.EnableMove)
                    yield return null;
                else
                {
                    // The flag stays false until OnPathComplete runs, so only one path request is
                    // outstanding at a time.
                    if (enableQueryPath)
                    {
                        enableQueryPath = false;
                        seeker.StartPath(movable.WorldPosition2D, target_pos, OnPathComplete);
                        yield return ScheduleExtension.WaitUnscaledSec(0.45f);
                    }

                    yield return null;
                }
            }
        }

        private void OnPathComplete(Pathfinding.Path p)
        {
            enableQueryPath = true;
            // A failed path is dropped, but the flag has already been re-armed, so the loop
            // retries on its next pass.
            if (p.error)
                return;

            movable.FollowPath(p);
        }

        public void Stop()
        {
            seeker?.CancelCurrentPathRequest(true);
        }

        public void Dispose()
        {
            Stop();
            movable = null;
            seeker = null;
        }
    }
}
