using System;
using UnityEngine.Timeline;

namespace Evnonex {

/// <summary>
/// A timing event on a motion timeline. When the motion passes its time, the actor's action
/// controller hands info to the running action: HIT events as hits, the rest as generic events.
/// </summary>
public class TimingEventData : Marker {
	/// <summary>
	/// flag is read by type: for HIT the aim mode of IAttackActPointProvider, for HIT_TOGGLE
	/// HitToggleTimingFlags, for TIMELINE TimelineTimingFlags and for ALERT AlertTimingFlags.
	/// </summary>
	[Serializable]
	public struct Info {
		public TimingTypes type;
		public int flag;

		public HitToggleTimingFlags HitToggleFlag { get { return (HitToggleTimingFlags)flag; } }
		public TimelineTimingFlags TimelineFlag { get { return (TimelineTimingFlags)flag; } }
	}

	public Info info;
}

} // namespace Evnonex
