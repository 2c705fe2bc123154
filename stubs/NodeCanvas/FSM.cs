// Stand-in for NodeCanvas.Framework.Graph and NodeCanvas.StateMachines.FSM (NodeCanvas plug-in): a
// state machine asset. Its data is {"nodes": [state, ...], "variables": {name: value}}; the first
// node is the start state. An owner runs its own copy of the asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public abstract class Graph : ScriptableObject
    {
        /// Initial values of the graph variables that BBParameters name.
        Dictionary<string, object> variables = new Dictionary<string, object>();

        [NonSerialized] internal Dictionary<string, object> runtimeVariables;

        internal void ResetVariables()
        {
            runtimeVariables = new Dictionary<string, object>(variables);
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// Copies the graph's own objects (states, tasks, parameters, transitions) so the copy shares
        /// no state with the original; engine objects and other values are shared.
        internal static object DeepCopy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is UnityEngine.Object || v.GetType().IsValueType) { return v; }
            if (map.TryGetValue(v, out object done)) { return done; }
            switch (v)
            {
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    map[v] = arr;
                    for (int i = 0; i < a.Length; i++) { arr.SetValue(DeepCopy(a.GetValue(i), map), i); }
                    return arr;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    map[v] = l;
                    foreach (object e in list) { l.Add(DeepCopy(e, map)); }
                    return l;
            }
            bool own = v is StateMachines.FSMState || v is Task || v is IBBParameter || v is StateMachines.FSMConnection;
            if (!own) { return v; }
            object copy = memberwiseClone.Invoke(v, null);
            map[v] = copy;
            for (Type t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(copy, DeepCopy(f.GetValue(v), map));
                }
            }
            return copy;
        }

        internal void CopyVariablesTo(Graph other)
        {
            other.variables = new Dictionary<string, object>(variables);
        }
    }
}

namespace NodeCanvas.StateMachines
{
    public class FSM : Graph
    {
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        List<FSMState> nodes = new List<FSMState>();

        [NonSerialized] internal FSMState currentState;
        [NonSerialized] Component owner;
        [NonSerialized] bool running;

        public List<FSMState> allNodes { get { return nodes; } }

        /// The state with this name, or null.
        public FSMState GetStateWithName(string name)
        {
            foreach (FSMState s in nodes)
            {
                if (s != null && s.name == name) { return s; }
            }
            return null;
        }

        /// Adds a new state of type T to the graph.
        public T AddNode<T>() where T : FSMState, new()
        {
            var node = new T();
            nodes.Add(node);
            Attach(node);
            return node;
        }

        /// Leaves the current state and enters the given one (again, if it is the current one).
        public bool EnterState(FSMState newState)
        {
            if (!running || newState == null || !nodes.Contains(newState)) { return false; }
            FSMState old = currentState;
            currentState = null;
            old?.Exit();
            currentState = newState;
            newState.Enter();
            return true;
        }

        internal bool TriggerState(string stateName)
        {
            return EnterState(GetStateWithName(stateName));
        }

        /// A copy of this asset for one owner to run.
        internal FSM CloneForOwner()
        {
            var copy = CreateInstance<FSM>();
            copy.name = name;
            copy.nodes = (List<FSMState>)DeepCopy(nodes, new Dictionary<object, object>());
            CopyVariablesTo(copy);
            return copy;
        }

        void Attach(FSMState node)
        {
            node.fsm = this;
            if (running)
            {
                foreach (Task t in node.Tasks()) { t.Bind(owner, runtimeVariables); }
            }
            node.OnValidate(this);
        }

        /// Starts running for an owner: every state is made ready, then the first one is entered.
        internal void StartGraph(Component owner)
        {
            this.owner = owner;
            ResetVariables();
            running = true;
            foreach (FSMState node in nodes.ToArray())
            {
                if (node != null) { Attach(node); }
            }
            if (nodes.Count > 0) { EnterState(nodes[0]); }
        }

        internal void StopGraph()
        {
            FSMState old = currentState;
            currentState = null;
            old?.Exit();
            running = false;
        }

        /// One frame: the current state runs, then its transitions are checked as it asks.
        internal void UpdateGraph()
        {
            FSMState state = currentState;
            if (!running || state == null) { return; }
            state.Tick();
            if (currentState != state) { return; }
            if (state.transitionEvaluation == TransitionEvaluationMode.CheckContinuously
                || (state.transitionEvaluation == TransitionEvaluationMode.CheckAfterStateFinished && state.finished))
            {
                state.CheckTransitions();
            }
        }
    }
}
