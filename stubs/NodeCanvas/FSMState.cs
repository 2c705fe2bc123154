// Stand-in for NodeCanvas.StateMachines.FSMState, the FSM's transitions and
// TransitionEvaluationMode (NodeCanvas plug-in). In an FSM's data a state is
// {"$type": "<type>, <assembly>", "name": ..., "transitions": [{"to": "<state name>",
// "condition": {"$type": ..., fields...}}]}.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.StateMachines
{
    public enum TransitionEvaluationMode { CheckContinuously, CheckAfterStateFinished, ManualCheckOnly }

    /// A transition to the state named `to`, taken when its condition holds; with no condition,
    /// once the state it leaves has finished.
    internal sealed class FSMConnection
    {
        public string to = "";

        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public ConditionTask condition;
    }

    public class FSMState
    {
        public string name;

        public TransitionEvaluationMode transitionEvaluation = TransitionEvaluationMode.CheckContinuously;

        List<FSMConnection> transitions = new List<FSMConnection>();

        [NonSerialized] internal FSM fsm;
        [NonSerialized] internal bool finished;

        public FSMState()
        {
            name = GetType().GetCustomAttribute<NameAttribute>()?.name ?? GetType().Name;
        }

        /// Called when the state joins a graph and whenever the graph is made ready to run.
        public virtual void OnValidate(Graph assignedGraph) { }

        /// Takes the first transition whose condition holds, entering its target state; false when
        /// none does.
        public bool CheckTransitions()
        {
            if (fsm == null) { return false; }
            foreach (FSMConnection t in transitions.ToArray())
            {
                FSMState target = fsm.GetStateWithName(t.to);
                if (target == null) { continue; }
                bool take = t.condition == null ? finished : t.condition.CheckCondition();
                if (take)
                {
                    fsm.EnterState(target);
                    return true;
                }
            }
            return false;
        }

        internal IEnumerable<Task> Tasks()
        {
            foreach (FSMConnection t in transitions)
            {
                if (t.condition != null) { yield return t.condition; }
            }
        }

        internal virtual void Enter() { finished = true; }

        internal virtual void Tick() { }

        internal virtual void Exit() { }

        public override string ToString() { return name; }
    }
}
