// Stand-in for NodeCanvas.Framework's tasks (NodeCanvas plug-in): Task, ActionTask, ActionTask<T>,
// ConditionTask, ConditionTask<T> and CompactStatus. A task works on its agent: the component of
// the agent's type on the FSMOwner's object.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public enum CompactStatus { Failure = 0, Success = 1 }

    public abstract class Task
    {
        [NonSerialized] Component owner;
        [NonSerialized] Component resolvedAgent;

        /// Gives every BBParameter field left null a blank parameter, so tasks can read them.
        protected Task()
        {
            foreach (FieldInfo f in ParameterFields(GetType()))
            {
                if (f.GetValue(this) == null) { f.SetValue(this, Activator.CreateInstance(f.FieldType)); }
            }
        }

        internal static IEnumerable<FieldInfo> ParameterFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(IBBParameter).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract) { yield return f; }
                }
            }
        }

        internal virtual Type agentType { get { return typeof(Component); } }

        /// Text describing the task; its type name unless a task says otherwise.
        protected virtual string info { get { return GetType().Name; } }

        /// Attaches the task to the owner running its graph and to the graph's variables.
        internal void Bind(Component owner, Dictionary<string, object> variables)
        {
            this.owner = owner;
            resolvedAgent = null;
            foreach (FieldInfo f in ParameterFields(GetType()))
            {
                ((IBBParameter)f.GetValue(this))?.Bind(variables);
            }
        }

        internal Component ResolveAgent()
        {
            if (resolvedAgent != null) { return resolvedAgent; }
            if (owner == null) { return null; }
            resolvedAgent = agentType.IsInstanceOfType(owner) ? owner : owner.GetComponent(agentType);
            return resolvedAgent;
        }

        public override string ToString() { return info; }
    }

    public abstract class ActionTask : Task
    {
        public Component agent { get { return ResolveAgent(); } }

        protected virtual void OnExecute() { }

        protected virtual void OnUpdate() { }

        /// Ends the action with success or failure.
        protected void EndAction(bool success)
        {
            // No state of the game's FSMs holds actions, so none is running here to end.
        }
    }

    public abstract class ActionTask<T> : ActionTask where T : class
    {
        internal override Type agentType { get { return typeof(T); } }

        public new T agent { get { return ResolveAgent() as T; } }
    }

    public abstract class ConditionTask : Task
    {
        protected virtual bool OnCheck() { return true; }

        internal bool CheckCondition() { return OnCheck(); }
    }

    public abstract class ConditionTask<T> : ConditionTask where T : class
    {
        internal override Type agentType { get { return typeof(T); } }

        public T agent { get { return ResolveAgent() as T; } }
    }
}
