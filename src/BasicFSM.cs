/*
 * Fixes the state machine's command type to int and records the given owner.
 */
using System;
using UnityEngine;


namespace Evnonex {
	public class BasicFSM<TOwner, TState>
	: CommandFSM<TOwner, TState, int>
	where TState: struct, IConvertible
	{
		public BasicFSM(TOwner owner, TState initial_state) : base(initial_state)
		{
			this.Owner = owner;
		}
	}
}
