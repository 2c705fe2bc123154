using System;
using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// One running intention of a monster, chosen by type: an attack (ATK_*) or a move (MOVE_*).
    /// Run is started as a job of the actor's AI and loops until the job is stopped.
    /// </summary>
    public class AiAction : IDisposable
    {
        /// <summary>
        /// One unit is 0.64: a step is 3 units, a range 5 units.
        /// </summary>
        protected const float kMOVE_STEP = 0.64f * 3f;
        protected const float kMOVE_RANGE = 0.64f * 5f;
        protected const float kMOVE_TIME_LIMIT = 3f;
        protected const float kMOVE_INTERVAL = 0.5f;

        public ActorActionTargetContext cachedTargetContext;

        protected AiActionTypes type;
        protected IMovableActor movable;
        private FollowPathMoving moving;

        public static AiAction CreateAttack(AiActionTypes type)
        {
            return new AiAction() { type = type };
        }

        public static AiAction CreateMove(AiActionTypes type)
        {
            if (type == AiActionTypes.MOVE_TRACE) return new AiActionMoveTraceTarget();
            return new AiAction() { type = type };
        }

        /// <summary>
        /// The idle types end at once and leave the actor as it is.
        /// </summary>
        public virtual IEnumerator Run(BattleActor actor)
        {
            movable = actor.CachedMovingUnit;
            switch (type)
            {
                case AiActionTypes.NULL:
                case AiActionTypes.ATK_IDLE:
                case AiActionTypes.MOVE_IDLE:
                    break;
                case AiActionTypes.ATK_AP:
                case AiActionTypes.ATK_KEEP:
                case AiActionTypes.ATK_WFUA:
                    yield return CO_Attack(actor);
                    break;
                default:
                    yield return CO_Move(actor);
                    break;
            }
        }

        public virtual void Dispose()
        {
            CloseMoving();
            cachedTargetContext = null;
            movable = null;
        }

        /// <summary>
        /// Executes the first ready action whose sensor holds a target. ATK_KEEP also keeps the
        /// actor facing its target meanwhile.
        /// </summary>
        private IEnumerator CO_Attack(BattleActor actor)
        {
            var ai = actor.AiRunner;
            var think = ai as AiMon.MonsterActive;
            while (true)
            {
                if (type == AiActionTypes.ATK_KEEP) actor.LookAiTarget(true);

                var runner = cachedTargetContext.GetTargetedAction(actor.ActorTime);
                if (runner != null && (think == null || think.ThinkExecutable(runner)))
                    yield return ai.CO_ExecuteAction(runner);

                yield return null;
            }
        }

        private IEnumerator CO_Move(BattleActor actor)
        {
            while (true)
            {
                if (GetMoveDestination(actor, actor.AiBoard.Target, out Vector2 dest))
                    yield return CO_MoveTo(dest);

                yield return kMOVE_INTERVAL;
            }
        }

        /// <summary>
        /// The target-relative moves stay where they are while there is no target.
        /// </summary>
        private bool GetMoveDestination(BattleActor actor, BattleEntity target, out Vector2 dest)
        {
            var pos = actor.WorldPosition2D;
            dest = pos;
            switch (type)
            {
                case AiActionTypes.MOVE_BACK:
                    if (target == null) return false;
                    dest = pos + (pos - target.WorldPosition2D).normalized * kMOVE_STEP;
                    return true;
                case AiActionTypes.MOVE_FLEE:
                    if (target == null) return false;
                    dest = pos + (pos - target.WorldPosition2D).normalized * kMOVE_RANGE;
                    return true;
                case AiActionTypes.MOVE_RANGE_FLEE:
                    // Flees only while the target is inside the range.
                    if (target == null || target.Distance(actor) > kMOVE_RANGE) return false;
                    dest = pos + (pos - target.WorldPosition2D).normalized * kMOVE_RANGE;
                    return true;
                case AiActionTypes.MOVE_RANDOM_DIR:
                    dest = pos + UnityEngine.Random.insideUnitCircle.normalized * kMOVE_STEP;
                    return true;
                case AiActionTypes.MOVE_RANDOM:
                    dest = pos + UnityEngine.Random.insideUnitCircle * kMOVE_RANGE;
                    return true;
                case AiActionTypes.MOVE_RANGE_RANDOM:
                    // A random point around the target, at the range's distance.
                    if (target == null) return false;
                    dest = target.WorldPosition2D + UnityEngine.Random.insideUnitCircle.normalized * kMOVE_RANGE;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gives up after the time limit, so a blocked path does not hold the action.
        /// </summary>
        private IEnumerator CO_MoveTo(Vector2 dest)
        {
            var endtime = Time.time + kMOVE_TIME_LIMIT;
            moving = new FollowPathMoving();
            moving.Init(movable);
            moving.SetPath(dest.ToPooledList());
            movable.RunMoving(moving);
            while (!moving.IsDone && Time.time <= endtime)
                yield return null;
            CloseMoving();
        }

        /// <summary>
        /// The moving unit lets a closed moving go and stops the actor.
        /// </summary>
        private void CloseMoving()
        {
            moving?.Close();
            moving = null;
        }
    }
}
