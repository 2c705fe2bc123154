/*
 * Action that looks up the FSMOwner component on its agent and triggers the state named by
 * stateName in that owner's state machine. It then ends successfully in the same call.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;

namespace Evnonex
{
    [Category("Evnonex")]
    public class TriggerFSMState : ActionTask
    {
        public BBParameter<string> stateName;

        protected override string info
        {
            get
            {
                return $"TriggerFSMState {stateName.value}";
            }
        }

        protected override void OnExecute()
        {
            var owner = agent.GetComponent<FSMOwner>();
            owner.TriggerState(stateName.value);

            EndAction(true);
        }
    }
}
