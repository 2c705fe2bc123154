using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// What an actor's AI knows, shared by its states: the current target and when it was set.
    /// </summary>
    public class ActorAIBlackboard
    {
        private BattleEntity target;

        /// <summary>
        /// Time.time of the last assignment to Target.
        /// </summary>
        public float targetedTime;

        public BattleEntity Target
        {
            get { return target; }
            set
            {
                target = value;
                targetedTime = Time.time;
            }
        }
    }
}
