using System.Collections;

namespace Evnonex
{
    /// <summary>
    /// Chases the AI board's target along A* paths (SimpleTrace). With a target context, the actor
    /// holds still while one of its actions senses a target, and chases again once none does.
    /// </summary>
    public class AiActionMoveTraceTarget : AiAction
    {
        private SimpleTrace trace;

        public override IEnumerator Run(BattleActor actor)
        {
            movable = actor.CachedMovingUnit;
            trace = new SimpleTrace();
            trace.Init(movable, GetTraceBoard(actor));
            IEnumerator routine = null;
            while (true)
            {
                if (cachedTargetContext != null && cachedTargetContext.GetAnyTarget() != null)
                {
                    // Entering range cancels the path in flight and stops, once.
                    if (routine != null)
                    {
                        routine = null;
                        trace.Stop();
                        movable.StopMoving();
                    }
                    yield return null;
                    continue;
                }

                // A new routine re-opens path queries after a Stop.
                routine ??= trace.GetTraceRoutine();
                routine.MoveNext();
                yield return routine.Current;
            }
        }

        protected virtual ActorAIBlackboard GetTraceBoard(BattleActor actor)
        {
            return actor.AiBoard;
        }

        public override void Dispose()
        {
            trace?.Dispose();
            trace = null;
            base.Dispose();
        }
    }
}
