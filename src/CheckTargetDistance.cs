/*
 * Condition that compares the flat 2D distance between the agent and a blackboard HpUnit against
 * checkValue, using the chosen comparison. An unset target always fails.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Evnonex
{
    [Category("Evnonex")]
    public class CheckTargetDistance : ConditionTask<BattleActor>
    {
        [BlackboardOnly]
        public BBParameter<HpUnit> target;
        public BBParameter<float> checkValue;
        public CompareMethod checkType = CompareMethod.LessOrEqualTo;

        [SliderField(0f, 0.1f)]
        public float diffThreshold = 0.001f;

        protected override string info
        {
            get
            {
                return $"distance {target} {OperationTools.GetCompareString(checkType)} {checkValue}";
            }
        }
        protected override bool OnCheck()
        {
            if (target.value == null) return false;
            // An agent at (0,0) and a target at (3,4) give a distance of 5, which is then compared
            // with checkValue.value.
            var distance = (target.value.WorldPosition2D - agent.WorldPosition2D).magnitude;
            return OperationTools.Compare(distance, checkValue.value, checkType, diffThreshold);
        }
    }
}
