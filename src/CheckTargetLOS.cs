/*
 * Condition that passes only when the blackboard target exists, counts as a valid target and has
 * no terrain between it and the agent's 2D position.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Evnonex
{
    [Category("Evnonex")]
    public class CheckTargetLOS : ConditionTask<BattleActor>
    {
        [BlackboardOnly]
        public BBParameter<HpUnit> target;

        protected override bool OnCheck()
        {
            var t = target.value;
            if (t == null) return false;

            if (t.IsValidTarget() && t.TestNoTerrainBetween(agent.WorldPosition2D))
            {
                return true;
            }

            return false;
        }
    }
}
