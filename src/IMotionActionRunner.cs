/*
 * Runs an action tied to a PlayableAsset motion: OnExecute begins it, ExecutionUpdateTime advances
 * it by delta, and OnStopExecution ends it, told whether the motion finished. Handle_ methods take
 * animation clip events, motion state changes and timing events.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Evnonex
{

public interface IMotionActionRunner {
	PlayableAsset MotionAsset { get; }
	MotionTimingModel CurrentTiming { get; }
	float MovingScale { get; }
	bool IsRunning { get; }

	void OnExecute();
	void ExecutionUpdateTime(float delta);
	void OnStopExecution(bool motion_finished);

	void Handle_AniClipEvent(AnimationEvent e);
	void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue);
	void Handle_TimingHitEventTriggered(TimingEventData.Info info, MotionVar vars);
	void Handle_TimingGenericEventTriggered(TimingEventData.Info info, MotionVar vars);
	/// <summary>
	/// The result comes in by ref, so the implementer fills or replaces the caller's value.
	/// </summary>
	void GetActionDirectionAndPoint(TimingEventData.Info info, MotionVar vars, ref ActionPointInfo result);
}

} // namespace Evnonex
