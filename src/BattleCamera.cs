/*
 * Drives a Cinemachine virtual camera that follows a hidden transform. That transform is eased
 * toward a point ahead of the target actor, and the lens size is eased toward a zoom factor. The
 * constructor finds the brain on the main camera, creates the follow transform and records the
 * live lens size as the zoom reference. Run then hands the transform to the active virtual camera.
 * UpdateTime picks the zoom factor from the ShouldZoomOut vote, sets the focus point and moves the
 * follow transform a fraction of the way there. Zoom changes start a scheduler coroutine that
 * resizes the lens frame by frame, and Clear stops it.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;

namespace Evnonex
{
	public class BattleCamera : ClosableBase
	{

		public BattleActor Target { get; set; }

		/// <summary>
		/// 코옵 모드로 플레이할 때 나를 바라보는 캐릭터
		/// </summary>
		public Transform Target2nd { get; set; }

		/// <summary>
		/// 코옵 모드의 두 플레이어 사이 어디에 카메라가 위치할 것인가
		/// 0은 Target, 1은 Target2nd
		/// </summary>
		public float ratio2ndTarget = 0.5f;

		public Transform cameraTarget { get; protected set; }
		public float baseLensOrthoSize { get; set; }

		protected CinemachineBrain cineBrain;
		readonly float focusFrontDistRange;
		readonly float focusFrontDistMelee;
		float focusSmooth = 6f;
		Vector2 focusTargetPosition;
		float targetZoomFactor = 1f;
		/// <summary>
		/// Handle of the scheduled CO_Zoom, kept so Clear can stop it.
		/// </summary>
		Scheduler.UpdateHandle handleZoom;

		public BattleCamera (BattleActor target)
		{
			Target = target;
			// Zoom-out requests are combined in OR mode, so several callers, such as the aiming
			// controller, can each hold a token on it.
			ShouldZoomOut = new CoBool (false);
			ShouldZoomOut.mode = CoBool.Modes.OR;
			GrabVars ();

			cameraTarget = new GameObject ("#CAM-TARGET").transform;
			var vcam = LiveVCam;
			// Zoom is measured against this size, e.g. a base of 5 with factor 1.2 gives a lens
			// size of 6.
			baseLensOrthoSize = vcam.m_Lens.OrthographicSize;
			KyExtension.DWarning ($"initialLens Zoom:{baseLensOrthoSize}");

			focusFrontDistMelee = Config.settings.cameraFocusDistanceOnMelee;
			focusFrontDistRange = Config.settings.cameraFocusDistanceOnRange;
		}

		public void GrabVars ()
		{
			cineBrain = Camera.main.GetComponent<CinemachineBrain> ();
		}

		/// <summary>
		/// Stops any zoom in progress and drops the target; the follow transform and virtual camera
		/// keep their last state.
		/// </summary>
		public void Clear ()
		{
			handleZoom.StopSchedulerUpdate ();
			Target = null;
		}

		/// <summary>
		/// Destroys the follow transform, so Run and UpdateTime cannot be used after closing.
		/// </summary>
		protected override void DoClose ()
		{
			cameraTarget.SafeDestroy ();
			cameraTarget = null;
			ShouldZoomOut?.Close ();
			ShouldZoomOut = null;
		}

		public void Run ()
		{
			// Syncing the focus point to the transform's present position keeps the first
			// UpdateTime from easing toward a stale point.
			focusTargetPosition = cameraTarget.position;
			ShouldZoomOut.BaseValue = false;
			var vcam = LiveVCam;
			if (vcam != null) {
				vcam.Follow = cameraTarget;
			}
		}

		/// <summary>
		/// Null when the brain's active camera is some other kind; Run checks for that before
		/// assigning Follow.
		/// </summary>
		public CinemachineVirtualCamera LiveVCam {
			get {
				return cineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;
			}
		}

		/// <summary>
		/// 멀리 있는 것을 공격할 수 있도록 카메라를 빼준다.
		/// </summary>
		/// <value>Should change zoom.</value>
		public CoBool ShouldZoomOut { get; protected set; }

		/// <summary>
		/// Smoothing is per call, not per second: each call closes 1/focusSmooth of the gap, so
		/// with the default 6 a gap of 12 units becomes 10 after one call.
		/// </summary>
		public void UpdateTime (float delta)
		{
			// TargetZoomFactor only starts a new zoom when its value changes, so setting it on
			// every call does not restart the zoom.
			if (ShouldZoomOut.Value) {
				TargetZoomFactor = Config.settings.cameraZoomOnRange;
			}
			else {
				TargetZoomFactor = 1f;
			}

			if (Target != null) {
				if (Target2nd != null) {
					// In co-op the focus sits between the first target's front point and the
					// second transform; a ratio of 0.5 with points (0,0) and (4,2) gives (2,1).
					var fpos = Vector2.Lerp (GetFocusFrontPosition (Target), Target2nd.position, ratio2ndTarget);
					SetFocusPositionSmooth (fpos, focusSmooth);
				}
				else {
					var fpos = GetFocusFrontPosition (Target);
					SetFocusPositionSmooth (fpos, focusSmooth);
				}
			}
			Vector2 curPos = cameraTarget.position;
			// Snapping when close keeps the easing from creeping toward the point indefinitely.
			if (focusTargetPosition.IsApproximatelyEqual (curPos)) {
				cameraTarget.SetWorldXY (focusTargetPosition);
			}
			else {
				var pointer = (focusTargetPosition - curPos);
				cameraTarget.SetWorldXY (curPos + pointer / focusSmooth);
			}
		}

		/// <summary>
		/// 타겟의 위치가 바라보는 방향의 정면
		/// </summary>
		/// <returns>The focus front position.</returns>
		/// <param name="target">Target.</param>
		public Vector2 GetFocusFrontPosition (BattleActor target)
		{
			// Ranged mode looks farther ahead than melee, using the two distances read from Config
			// in the constructor.
			float distFront = ShouldZoomOut.Value ? focusFrontDistRange : focusFrontDistMelee;
			return target.BodyCenterPosition + (target.LookDirection * distFront);
		}

		/// <summary>
		/// Moves the follow transform at once, then runs one UpdateTime; if a Target is set, that
		/// call resets the focus to the target's front point and eases from the new spot.
		/// </summary>
		public void SetFocusPositionNow (Vector2 pos)
		{
			focusTargetPosition = pos;
			cameraTarget.SetWorldXY (pos);
			UpdateTime (0f);
		}

		/// <summary>
		/// Only stores the goal and the step divisor; movement happens in later UpdateTime calls,
		/// and a smooth of 1 arrives in a single call.
		/// </summary>
		public void SetFocusPositionSmooth (Vector2 fpos, float smooth = 6f)
		{
			focusTargetPosition = fpos;
			focusSmooth = smooth;
		}

		public float TargetZoomFactor {
			get {
				return targetZoomFactor;
			}
			set {
				// Skipping near-equal values avoids restarting the zoom coroutine every frame.
				if (Mathf.Approximately (targetZoomFactor, value)) return;
				targetZoomFactor = value;
				CO_Zoom (targetZoomFactor).StartSchedulerUpdate (ref handleZoom);
			}
		}

		/// <summary>
		/// target_zoom: last target
		/// </summary>
		/// <returns>The zoom.</returns>
		/// <param name="target_zoom">Target zoom.</param>
		IEnumerator CO_Zoom (float target_zoom)
		{
			while (true) {
				var dist = (target_zoom - CurrentZoom);
				if (Mathf.Abs (dist) <= 0.001f) {
					CurrentZoom = target_zoom;
					break;
				}
				else {
					var old = CurrentZoom;
					CurrentZoom += (dist) / 6f;
					KyExtension.DLog ($"[Zoom] set:{old + dist / 6f}, current:{CurrentZoom}");
					yield return null;
				}
			}
		}

		/// <summary>
		/// Zoom is the lens size as a multiple of baseLensOrthoSize, read and written on whichever
		/// virtual camera is live at that moment.
		/// </summary>
		public float CurrentZoom { 
			get {
				return LiveVCam.m_Lens.OrthographicSize / baseLensOrthoSize;
			}
			set {
				LiveVCam.m_Lens.OrthographicSize = baseLensOrthoSize * value;
			}
		}
	}
}
