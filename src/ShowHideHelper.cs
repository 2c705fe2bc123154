/*
 * Slides a MonoBehaviour's UI element or transform between a shown and a hidden position and
 * records the outcome in a small visibility state machine. Show and Hide start a coroutine on the
 * target through the shared routineVisible handle. When a move is needed, each coroutine eases
 * Position from its current value toward the end point once per frame and reports the elapsed
 * ratio to its event. It then snaps to the end position, sets the final state, clears the handle
 * and invokes the callback. Both directions reuse one interpolator, and Close stops any running
 * coroutine and drops every reference.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Evnonex
{
    public class ShowHideHelper : ClosableBase, IVisible
    {
        public Vector2 ShowedPosition { get; set; }
        public Vector2 HiddenPosition { get; set; }

        public Interpolate.Function ShowFunction { get; set; }
        public Interpolate.Function HideFunction { get; set; }

        /// <summary>
        /// Uses anchoredPosition when the target has a RectTransform and the local x and y of its
        /// transform otherwise, so ShowedPosition and HiddenPosition must be given in that same
        /// space.
        /// </summary>
        public Vector2 Position
        {
            get {
                if (targetRectTransform != null) {
                    return targetRectTransform.anchoredPosition;
                } else {
                    return target.transform.localPosition.XY();
                }
            }
            set {
                if (targetRectTransform != null) {
                    targetRectTransform.anchoredPosition = value;
                } else {
                    target.transform.SetLocalXY(value);
                }
            }
        }

        event Action<float> updateShowing;
        event Action<float> updateHiding;

        private RectTransform targetRectTransform;
        private MonoBehaviour target;
        private InterpolationVector2 ipVisible;
        protected float defaultVisibleDurationSec = 0.2f;

        /// <summary>
        /// The state machine starts at NULL and is then set to SHOWED, so a new helper counts as
        /// visible without any position being applied.
        /// </summary>
        public ShowHideHelper(MonoBehaviour target)
        {
            this.target = target;
            this.targetRectTransform = target.GetComponent<RectTransform>();
            this.VisibleState = new BasicFSM<ShowHideHelper, VisibleStates>(this, VisibleStates.NULL);
            this.ShowFunction = Interpolate.Smoothstep;
            this.HideFunction = Interpolate.Smoothstep;
            this.VisibleState.Value = VisibleStates.SHOWED;
        }

        public override void ClearEvent()
        {
            updateShowing = null;
            updateHiding = null;
            base.ClearEvent();
        }

        protected override void DoClose()
        {
            // The coroutine is stopped before target is cleared, because StopCoroutine is called
            // on the MonoBehaviour that started it. Assigning null to VisibleState then closes the
            // current state machine through its setter.
            if (routineVisible != null && target != null) { target.StopCoroutine(routineVisible); }
            routineVisible = null;
            target = null;
            targetRectTransform = null;
            VisibleState = null;
            if (ipVisible != null) { ipVisible.Close(); }
            ipVisible = null;
            ShowFunction = HideFunction = null;
        }

        public event Action<float> UpdateShowing
        {
            add { updateShowing += value; }
            remove { updateShowing -= value; }
        }

        public event Action<float> UpdateHiding
        {
            add { updateHiding += value; }
            remove { updateHiding -= value; }
        }

        Coroutine routineVisible;
        public void Show(float duration_sec, Action complete_callback = null)
        {
            target.SafeStartCoroutine(ref routineVisible, CO_Show(duration_sec, complete_callback));
        }
        
        private IEnumerator CO_Show(float duration, Action callback)
        {
            // Visible is true for both SHOWING and SHOWED, so a Show issued while already showing
            // or shown skips the animation and goes straight to the final snap below.
            if (!Visible)
            {
                VisibleState.Value = VisibleStates.SHOWING;
                // With a duration of zero or less, the state passes through SHOWING straight to
                // SHOWED and Position jumps to ShowedPosition.
                if (duration > 0)
                {
                    if (ipVisible == null) {
                        ipVisible = new InterpolationVector2();
                    }
                    ipVisible.easingFunc = ShowFunction ?? Interpolate.Smoothstep;
                    // Starting from the current position rather than HiddenPosition means a move
                    // begun from a partly hidden spot eases on from that spot.
                    ipVisible.begin = this.Position;
                    ipVisible.end = ShowedPosition;
                    ipVisible.Reset(duration);

                    // Each pass advances the interpolator by Time.deltaTime and passes
                    // ElapsedRatio to UpdateShowing subscribers, and the yield resumes the loop on
                    // the next frame.
                    while (!ipVisible.IsFinished)
                    {
                        ipVisible.UpdateTime(Time.deltaTime);
                        this.Position = ipVisible.value;
                        updateShowing?.Invoke(ipVisible.ElapsedRatio);
                        yield return null;
                    }
                }
            }
            // Snapping here makes the end position exact however the last frame's step landed, and
            // it also covers the skipped and zero-duration cases.
            this.Position = ShowedPosition;
            VisibleState.Value = VisibleStates.SHOWED;
            // The handle is cleared before the callback runs, so a callback that calls Show or
            // Hide finds routineVisible null.
            routineVisible = null;
            callback?.Invoke();
            yield break;
        }

        public void Hide(float duration_sec, Action complete_callback = null)
        {
            target.SafeStartCoroutine(ref routineVisible, CO_Hide(duration_sec, complete_callback));
        }

        private IEnumerator CO_Hide(float duration, Action callback)
        {
            // Hide mirrors Show: it animates only from SHOWING or SHOWED, and from HIDING or
            // HIDDEN it just snaps to HiddenPosition.
            if (Visible)
            {
                VisibleState.Value = VisibleStates.HIDING;
                if (duration > 0)
                {
                    if (ipVisible == null) {
                        ipVisible = new InterpolationVector2();
                    }
                    ipVisible.easingFunc = HideFunction ?? Interpolate.Smoothstep;
                    ipVisible.begin = this.Position;
                    ipVisible.end = HiddenPosition;
                    ipVisible.Reset(duration);

                    while (!ipVisible.IsFinished)
                    {
                        ipVisible.UpdateTime(Time.deltaTime);
                        this.Position = ipVisible.value;
                        updateHiding?.Invoke(ipVisible.ElapsedRatio);
                        yield return null;
                    }
                }
            }
            this.Position = HiddenPosition;
            VisibleState.Value = VisibleStates.HIDDEN;
            routineVisible = null;
            callback?.Invoke();
            yield break;
        }

        public bool Visible
        {
            get { switch (VisibleState.Value) { case VisibleStates.SHOWING: case VisibleStates.SHOWED: return true; default: return false; } }
            // Setting the property animates over defaultVisibleDurationSec, which is 0.2 seconds
            // unless a subclass changes it.
            set { if (value) { Show(defaultVisibleDurationSec); } else { Hide(defaultVisibleDurationSec); } }
        }

        public BasicFSM<ShowHideHelper, VisibleStates> VisibleState
        {
            get {
                return visibleState;
            }
            // Assigning the same instance does nothing. A different one, including null, first
            // closes the previous machine, so a machine handed in here should not be shared with
            // other owners.
            protected set {
                if (visibleState == value) {
                    return;
                }
                if (visibleState != null) {
                    visibleState.Close();
                }
                visibleState = value;
            }
        }

        private BasicFSM<ShowHideHelper, VisibleStates> visibleState;
    }

}
