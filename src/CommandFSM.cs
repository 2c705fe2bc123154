/*
 * A state machine whose transitions are keyed by the pair of current state and command. RunQuery
 * looks the pair up and, when it is found, assigns Value. That assignment runs the old state's
 * exit handler, then the new state's enter handler, then the single SetOnChanged handler and
 * finally the Changed event. Every change stamps the time from the Timeline when one is set, and
 * from Time.time otherwise; Elapsed and IsStateElapsed measure from that stamp. Close drops the
 * tables and handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Chronos;

namespace Evnonex {
public class CommandFSM<TOwner, TState, TCommand> : IClosable, IClearInit
where TState: struct, IConvertible
where TCommand: struct, IConvertible
{
	#region Event
		private ChangedAction<TOwner, TState> _changed;
		public event ChangedAction<TOwner, TState> Changed {
			add { _changed += value; }
			remove { _changed -= value; }
		}
	#endregion

	public CommandFSM(TState initial_state){
		transitions = new Dictionary<Transition, TState>();
		enterHandlers = new Dictionary<TState, Action>();
		exitHandlers = new Dictionary<TState, Action>();

		// Set by the first machine built with these type arguments and shared by all later ones.
		if(Transition.StateComparer == null) Transition.StateComparer = EqualityComparer<TState>.Default;
		if(Transition.CommandComparer == null) Transition.CommandComparer = EqualityComparer<TCommand>.Default;

		// The handler tables are still empty here, so no enter handler fires for the initial
		// state.
		this.Value = initial_state;
	}

	public void Init() {
	}

	public void Clear() {
		this.Timescaler = null;
		_changed = null;
	}

	public void Close() {
		this.Clear();
		transitions = null;
		enterHandlers = null;
		exitHandlers = null;
		changedHandler = null;
		this.Owner = default(TOwner);
		currentState = default(TState);
		this.PrevState = default(TState);
	}

	public TOwner Owner {get; set;}

	public Timeline Timescaler {get; set;}
	public float Elapsed { 
		get {
			if(Timescaler != null) return Timescaler.time - stateChagedTime;
			return Time.time - stateChagedTime;
		}
	}

	public TState PrevState {get; protected set;}
	protected TState currentState;

	public TState Value {
		get { return this.currentState; }
		set { InternalSetValue(value); }
	}

	void InternalSetValue(TState newvalue, bool forcechange = false) {
		// Re-assigning the current state is ignored unless forced; a forced change runs the exit
		// and enter handlers of that same state and sets PrevState to it.
		if(!forcechange && Transition.StateComparer.Equals(this.currentState, newvalue)) return;

		// Stamped before the handlers run, so handlers measure Elapsed from this change.
		stateChagedTime = Timescaler != null ? Timescaler.time : Time.time;
		this.PrevState = currentState;

		Action preHandler;
		if(exitHandlers.TryGetValue(PrevState, out preHandler)) {
			if(preHandler != null)
				preHandler();
		}

		// Assigned only after the exit handler, so that handler still sees the old Value and the
		// enter handler sees the new one.
		currentState = newvalue;
		Action handler;
		if(enterHandlers.TryGetValue(currentState, out handler)) {
			if(handler != null)
				handler();
		}

		if(changedHandler != null) changedHandler(Owner, PrevState, currentState);
		if(_changed != null) _changed(Owner, PrevState, currentState); 
	}

	private Dictionary<Transition, TState> transitions;
	private Dictionary<TState, Action> enterHandlers;
	private Dictionary<TState, Action> exitHandlers;
	private ChangedAction<TOwner, TState> changedHandler;
	private float stateChagedTime;

	public void SetTransition(TState from, TCommand command, TState to) {
		var t = new Transition() {
			from = from,
			command = command,
		};
		// A later call for the same pair overwrites the target.
		transitions[t] = to; 
	}

	public void SetTransition(TState[] from_list, TCommand command, TState to) {
		foreach(var from in from_list) {
			this.SetTransition(from, command, to);
		}
	}

	public void SetOnEnter(TState state, Action handler) { 
		enterHandlers[state] = handler; 
	}
	public void SetOnExit(TState state, Action handler) { 
		exitHandlers[state] = handler; 
	}
	public void SetOnChanged(ChangedAction<TOwner, TState> handler) { 
		// Replaces any earlier handler, unlike the Changed event, which accumulates subscribers.
		changedHandler = handler; 
	}

	public void SetState(TState new_state, bool force_reset = false) {
		this.InternalSetValue(new_state, force_reset);
	}

	public bool TestQuery(TCommand command, out TState result) {
		// Only looks the pair up; result is default(TState) when no transition exists for the
		// current state.
		if(transitions.TryGetValue(new Transition() {
			from = this.Value,
			command = command,
		}, out result)) {
			return true;
		}
		return false;
	}

	public bool RunQuery(TCommand command){
		TState next;
		if(TestQuery(command, out next)) {
			Value = next;
			return true;
		}
		return false;
	}

	public bool IsStateElapsed(TState state, float elapsed) {
		// True only while in the given state: 0.6 seconds into Attack, IsStateElapsed(Attack,
		// 0.5f) is true, and it turns false on leaving Attack.
		return Transition.StateComparer.Equals(currentState, state) && Elapsed >= elapsed;
	}

	private class Transition : IEquatable<Transition> {
		public static EqualityComparer<TState> StateComparer;
		public static EqualityComparer<TCommand> CommandComparer;

		public TState from;
		public TCommand command;

		public override int GetHashCode() {
			unchecked
			{
				int hash = 17;
				hash = hash * 31 + from.GetHashCode();
				hash = hash * 31 + command.GetHashCode();
				return hash;
			}
		}

		public override bool Equals(object obj) {
            var other = (Transition)obj;
            return Equals(other);
		}

        public bool Equals(Transition other){
			return StateComparer.Equals(from, other.from) && CommandComparer.Equals(command, other.command);
		}
	}

	public static implicit operator TState(CommandFSM<TOwner, TState, TCommand> fsm) { return fsm.Value; }
}
}
