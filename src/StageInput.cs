/*
 * Turns touches on a background collider into stage background events and forwards each one only
 * to the most recently registered listener. Awake publishes the instance as StageInput.Shared.
 * Start then waits for a main camera, finds the collider, builds the touch source, hooks
 * Stage.WillClose to stop listening, and starts listening once the stage reports IsInitialized.
 * Relink rebuilds the touch source and starts it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Evnonex {
	public class StageInput : ClosableMonoBehaviour
	{
        private static StageInput shared;

        public static StageInput Shared => shared;

        public ColliderTouchEvent BgTouch {get; protected set;}
        /// <summary>
        /// Found in Start under the child BackgroundBound and moved to world z 500.
        /// </summary>
        [HideInInspector] public BoxCollider2D bgCollider;

        /// <summary>
        /// Used as a stack: events go to Last, so a newer listener hides older ones until it is
        /// removed.
        /// </summary>
        private LinkedList<IBackgroundEventListener> bgEventListeners = new LinkedList<IBackgroundEventListener>();


        protected override void DoClose() {
            this.bgEventListeners = null;

            this.BgTouch?.Close();
            this.BgTouch = null;

            if( shared == this ) {
                shared = null;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Overwrites shared without checking, unlike Stage; DoClose clears it only if it still
            // points here.
            shared = this;
        }

        IEnumerator Start()
        {
            yield return this.WaitUntil(() => Camera.main != null);

            this.bgCollider = this.transform.GetChildComponent<BoxCollider2D>("BackgroundBound");
            this.bgCollider.transform.SetWorldZ(500);

            this.InitBgTouch();

            Stage.Shared.WillClose += this.Stage_WillClose;

            // Stage registers itself as a listener in DoInit before IsInitialized is set, so once
            // this wait ends, touches already have a listener to reach.
            yield return this.WaitUntil(() => Stage.Shared.IsInitialized);

            "[BGTOUCH.STARTLISTEN]".DWarning();
            this.BgTouch.StartListen();
        }

        private void InitBgTouch() {
            this.BgTouch = new ColliderTouchEvent(this.bgCollider, null) {
                useLayermask = true,
                layerMask = CommonConsts.kLAYERMASK_UI_CUSTOM,
            };
            this.BgTouch.Tapped += this.BackgroundTouch_Tapped;
            this.BgTouch.TouchBegan += this.BackgroundTouch_TouchBegan;
            this.BgTouch.TouchMoved += this.BackgroundTouch_TouchMoved;
            this.BgTouch.TouchEnded += this.BackgroundTouch_TouchEnded;
        }

        public void Relink()
        {
            this.BgTouch?.Close();
            this.InitBgTouch();
            this.BgTouch.StartListen();

            // Requires a CameraFollow component on this same object.
            this.GetComponent<CameraFollow>().TryTargetGrab();
        }

        private void Stage_WillClose(object obj)
        {
            "[BGTOUCH.STOPLISTEN]".DWarning();
            this.BgTouch?.StopListen();
        }

        public void StartListenBackgroundEvent(IBackgroundEventListener listener)
        {
            this.bgEventListeners.AddLast(listener);
        }
        public void StopListenBackgroundEvent(IBackgroundEventListener listener)
        {
            // LinkedList.Remove drops only the first match, so a listener added twice must be
            // removed twice.
            this.bgEventListeners.Remove(listener);
        }

        void BackgroundTouch_Tapped(ColliderTouchEvent e, TouchFinger finger)
        {
            // With no listeners the event is dropped.
            if( this.bgEventListeners.Count > 0 ) {
                this.bgEventListeners.Last.Value.HandleStageBackgroundTap(finger);
            }
        }
        void BackgroundTouch_TouchEnded(ColliderTouchEvent collider_touch_event, TouchFinger touch_finger)
        {
            if( this.bgEventListeners.Count > 0 ) {
                this.bgEventListeners.Last.Value.HandleStageBackgroundTouchEnded(touch_finger);
            }
        }
        void BackgroundTouch_TouchMoved(ColliderTouchEvent collider_touch_event, TouchFinger touch_finger)
        {
            if( this.bgEventListeners.Count > 0 ) {
                this.bgEventListeners.Last.Value.HandleStageBackgroundTouchMoved(touch_finger);
            }
        }
        void BackgroundTouch_TouchBegan(ColliderTouchEvent collider_touch_event, TouchFinger touch_finger)
        {
            KyExtension.DLog($"[BG.TOUCH TOUCH-BEGAN]: {this.bgEventListeners.Count}");
            if( this.bgEventListeners.Count > 0 ) {
                this.bgEventListeners.Last.Value.HandleStageBackgroundTouchBegan(touch_finger);
            }
        }
    }
}
