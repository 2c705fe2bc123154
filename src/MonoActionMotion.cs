using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Evnonex {
	/// <summary>
	/// Plays an actor's action motions on actor time: a motion is a timeline whose TimingEventData
	/// markers are handed to the linked action controllers as the motion passes them. The motion
	/// state is READY until the first timing event, ACTION until the frame after the last one,
	/// ENDMOTION for the rest of the motion and NONE when nothing plays.
	/// </summary>
	public class MonoActionMotion : ClosableMonoBehaviour, IActionMotionOwner {
		private BattleActor actor;
		private readonly List<MotionActionController> links = new List<MotionActionController>(1);
		private readonly List<TimingEventData> timings = new List<TimingEventData>(8);
		private readonly MotionVar vars = new MotionVar();

		private PlayableAsset playing;
		private bool hasMotion;
		private int playSerial;
		private double duration;
		private double time;
		private float speed;
		private bool isContinual;
		private bool isDone;
		private int nextTiming;
		private bool isActionRunning;

		public CoBool EnablePlaying { get; protected set; }

		public ActionMotionStates MotionState { get; protected set; }

		public event Action<PlayableAsset> DidDone;

		public bool IsGraphValid { get { return hasMotion; } }
		public bool IsGraphDone { get { return hasMotion && isDone; } }
		public bool IsGraphPlaying { get { return hasMotion && !isDone && EnablePlaying.Value; } }

		/// <summary>
		/// True while no action is running, even if a stance motion (ready, guard) plays.
		/// </summary>
		public bool IsIdleMotionState { get { return !isActionRunning; } }

		protected override void Awake() {
			base.Awake();
			actor = GetComponentInParent<BattleActor>();
			EnablePlaying = new CoBool(true);
		}

		public override void ClearEvent() {
			base.ClearEvent();
			DidDone = null;
		}

		protected override void DoClose() {
			Stop();
			links.Clear();
			EnablePlaying?.Close();
			EnablePlaying = null;
			actor = null;
		}

		public void Link(MotionActionController actcon) {
			if (!links.Contains(actcon)) {
				links.Add(actcon);
			}
		}

		public void Unlink(MotionActionController actcon) {
			links.Remove(actcon);
		}

		/// <summary>
		/// Replaces any playing motion. A continual motion starts over at its end and is never
		/// done; a missing asset is done at once.
		/// </summary>
		public void Play(PlayableAsset asset, float speed, bool play_continualy) {
			Stop();

			this.speed = speed;
			isContinual = play_continualy;
			time = 0d;
			nextTiming = 0;
			isDone = false;
			duration = asset != null ? asset.duration : 0d;

			var timeline = asset as TimelineAsset;
			if (timeline != null) {
				foreach (var marker in timeline.markerTrack.GetMarkers()) {
					var timing = marker as TimingEventData;
					if (timing != null) {
						timings.Add(timing);
					}
				}
				timings.Sort((a, b) => a.time.CompareTo(b.time));
			}

			playing = asset;
			hasMotion = true;
			++playSerial;
			MotionState = ActionMotionStates.READY;
			// Events at time 0 fire right away.
			OnTimelineProcessFrame();
		}

		public void Stop() {
			if (!hasMotion) {
				return;
			}

			hasMotion = false;
			playing = null;
			timings.Clear();
			MotionState = ActionMotionStates.NONE;
		}

		void Update() {
			if (!IsGraphPlaying) {
				return;
			}

			time += (actor != null ? actor.ActorDeltaTime : Time.deltaTime) * speed;
			OnTimelineProcessFrame();
		}

		/// <summary>
		/// Fires the timing events the motion has reached, in time order, then ends or loops the
		/// motion at its duration.
		/// </summary>
		public void OnTimelineProcessFrame() {
			if (!hasMotion || isDone) {
				return;
			}

			// ENDMOTION begins the frame after the last event, so ACTION lasts at least a frame.
			if (MotionState == ActionMotionStates.ACTION && nextTiming == timings.Count) {
				MotionState = ActionMotionStates.ENDMOTION;
			}

			int serial = playSerial;
			while (nextTiming < timings.Count && timings[nextTiming].time <= time) {
				var info = timings[nextTiming].info;
				++nextTiming;
				if (MotionState == ActionMotionStates.READY) {
					MotionState = ActionMotionStates.ACTION;
				}
				for (int i = links.Count - 1; i >= 0; --i) {
					links[i].Handle_TimingEventTriggered(info, vars);
				}
				// A handler may have stopped or replaced the motion.
				if (!hasMotion || playSerial != serial) {
					return;
				}
			}

			if (time < duration) {
				return;
			}

			if (isContinual && duration > 0d) {
				time -= duration;
				nextTiming = 0;
				return;
			}

			isDone = true;
			MotionState = ActionMotionStates.NONE;
			DidDone?.Invoke(playing);
		}

		public void OnMotionActionStart() {
			isActionRunning = true;
		}

		public void OnMotionActionFinished() {
			isActionRunning = false;
		}
	}
}
