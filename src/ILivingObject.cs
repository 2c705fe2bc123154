/*
 * Lifecycle object whose LivingStates changes are raised through StateChanged, with separate
 * Running and Died events, a sync flag, and a Die call that can be instant.
 */
using System;

namespace Evnonex
{

public interface ILivingObject : IMortal, IFullClosable, IExecutable
{
	LivingStates CurrentLivingState { get; }
	LivingSyncFlags LivingSyncFlag { get; set; }
	bool IgnoreTimeScale { get; set; }

	void Init();
	void Die(bool instantly = false);

	event ChangedAction<ILivingObject, LivingStates> StateChanged;
	event Action<ILivingObject> Running;
	event Action<ILivingObject> Died;
}

} // namespace Evnonex
