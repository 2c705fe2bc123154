namespace Evnonex
{
    /// <summary>
    /// Chases a given actor instead of the AI board's target.
    /// </summary>
    public class AiActionMoveTraceActor : AiActionMoveTraceTarget
    {
        public BattleActor traceTarget;

        protected override ActorAIBlackboard GetTraceBoard(BattleActor actor)
        {
            return new ActorAIBlackboard() { Target = traceTarget.Hp };
        }

        public override void Dispose()
        {
            traceTarget = null;
            base.Dispose();
        }
    }
}
