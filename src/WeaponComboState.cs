/*
 * FSM state for one step of a weapon combo, holding an animation motion name, a chain time and a
 * charge flag. Validation sets its transitions to be checked manually only.
 */
using UnityEngine;
using NodeCanvas.StateMachines;
using ParadoxNotion.Design;

namespace Evnonex
{
    [Name("WeaponComboState")]
    public class WeaponComboState : FSMState
    {
        [SerializeField]
        public string motionName;
        [SerializeField]
        public float afterChainTime;
        public bool isChargeState;

        public int motionNameHash;
        
        public override void OnValidate(NodeCanvas.Framework.Graph assignedGraph)
        {
            /* 인스펙터를 통해 변형되는 값에 이용에 대한 것이지, transition의 fsmstate 변동 시 적용되는 상태라 공식 문서와는 차이가 있다 */
            transitionEvaluation = TransitionEvaluationMode.ManualCheckOnly;
        }

        /// <summary>
        /// Refreshes motionNameHash from motionName. The hash does not follow later changes to
        /// motionName until this runs again.
        /// </summary>
        public void CacheNameHash()
        {
            motionNameHash = motionName.AnimatorHash();
        }

        protected string GuiInfo
        {
            get
            {
                return $"{motionName ?? "[NULL]"}\n(chain {afterChainTime}s)";
            }
        }
    }
}
