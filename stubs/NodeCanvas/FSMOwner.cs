// Stand-in for NodeCanvas.StateMachines.FSMOwner (NodeCanvas plug-in): the component that runs an
// FSM on its object, one step each frame.
using System;
using UnityEngine;

namespace NodeCanvas.StateMachines
{
    public class FSMOwner : MonoBehaviour
    {
        [NonSerialized] FSM running;

        /// The FSM this owner runs: its own copy of the asset it was given.
        public FSM behaviour { get { return running; } }

        /// Stops the current FSM and starts a copy of the given one.
        public void SwitchBehaviour(FSM newBehaviour)
        {
            running?.StopGraph();
            running = newBehaviour == null ? null : newBehaviour.CloneForOwner();
            running?.StartGraph(this);
        }

        public FSMState GetCurrentState(bool includeSubFSMs = true)
        {
            return running?.currentState;
        }

        /// Enters the state with this name, if the FSM has one.
        public FSMState TriggerState(string stateName)
        {
            if (running == null || !running.TriggerState(stateName)) { return null; }
            return running.currentState;
        }

        void Update()
        {
            running?.UpdateGraph();
        }

        void OnDestroy()
        {
            running?.StopGraph();
        }
    }
}
