/*
 * Abstract base for the single scene stage. It registers itself as Stage.Shared, builds the four
 * layer nodes, and drives time scale and short-lived objects each frame. Start runs setup in a
 * fixed order: wait for a main camera, take its touch helper and a new TimeScaler, await
 * WorksBeforeInit, run Init once, wait a frame, then Run once. Update does nothing until
 * TimeScaler and StageClock both exist, and only after Run begins does UpdateTime reach mortals
 * and subclasses.
 */
using UnityEngine;
using Chronos;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Evnonex {
	public abstract class Stage : ClosableMonoBehaviour,
    IBackgroundEventListener
    {
		private static Stage shared;
        public static Stage Shared => shared;


		/// <summary>
		/// Extra multiplier applied on top of the TimeScaler result in Update; at 1 the TimeScaler
		/// alone sets Time.timeScale.
		/// </summary>
		public float UnityTimeScale {get; set;} = 1.0f;
        private readonly object hitSlowKey = new object();


        /// <summary>몬스터, 오브젝트 노드.</summary>
		public Transform NodeObject {get; protected set;}
		public Transform NodeFxUnder {get; protected set;}
        /// <summary>중간에 표시되는 투사체 노드</summary>
		public Transform NodeProjectile {get; protected set;}
		public Transform NodeFxOver {get; protected set;}
        public CameraTouchHelper Touch {get; protected set;}


        private LinkedList<IMortal> mortalObjects;

		public GlobalClock StageClock {get; protected set;}
        public TimeScaler TimeScaler {get; protected set;}


        public const string kFXUNDER_NODE_NAME = "#FXUNDER";
        public const string kOBJECTS_NODE_NAME = "#OBJECTS";
        public const string kFXOVER_NODE_NAME = "#FXOVER";
        public const string kPROJECTILE_NODE_NAME = "#PROJECTILE";


		protected override void Awake() {
            base.Awake();

			if (Stage.shared != null) {
				// A second Stage waking while one is registered throws, so only one can be shared
				// at a time until DoClose clears it.
				throw "Already exist StageBase!! {0}".Form(shared).Exception();
			}

            Stage.shared = this;

            this.mortalObjects = new LinkedList<IMortal>();


            // FX-under sits at local z 300; the other three nodes sit at 0.
            this.NodeFxUnder = this.transform.GetOrCreateChild1Depth(kFXUNDER_NODE_NAME, t => {
                t.SetLocalZ(300);
            });
            this.NodeObject = this.transform.GetOrCreateChild1Depth(kOBJECTS_NODE_NAME, t => {
                t.SetLocalZ(0);
            });
            this.NodeProjectile = this.transform.GetOrCreateChild1Depth(kPROJECTILE_NODE_NAME, t => {t.SetLocalZ(0);
            });
            this.NodeFxOver = this.transform.GetOrCreateChild1Depth(kFXOVER_NODE_NAME, t => {
                t.SetLocalZ(0);
            });
		}

        protected override void DoClose() {
            if( this.mortalObjects != null ) {
                // Every remaining mortal, dead or not, is released, destroyed or closed here.
                this.mortalObjects.ReleaseOrDestroyOrCloseItems();
            }
            this.mortalObjects = null;

            this.TimeScaler?.Close();
            this.TimeScaler = null;

            this.StageClock = null;
            this.NodeObject = null;
            this.NodeFxOver = null;
            this.NodeProjectile = null;
            this.NodeFxUnder = null;
            this.Touch = null;

            // Clears the static reference only if it still points here, so closing an old stage
            // does not unregister a newer one.
            if( shared == this ) {
                shared = null;
            }


            StagePoolWarmer.Clear();
        }

        protected virtual void Clear()
        {
            StageInput.Shared.StopListenBackgroundEvent(this);
        }


		protected async void Start() {
            "Stage Start() Begin".DLog();

            // Touch is read from the main camera and DoInit uses it, so setup waits until a camera
            // tagged MainCamera exists.
            await UnityAsync.Await.Until(() => UnityEngine.Camera.main != null);
            var mainCam = UnityEngine.Camera.main;
            this.Touch = mainCam.GetComponent<CameraTouchHelper>();
            this.TimeScaler = new TimeScaler();


            "\tawait WorksBeforeInit".DLog();
            await this.WorksBeforeInit();

            "\tawait Init".DLog();
            await this.Init();

            await UnityAsync.Await.NextUpdate();



            "\tawait Run".DLog();
            await this.Run();
            "all Stage Start() Complete".DLog();
        }


        async Task Init()
        {
            // IsInitialized is set only after DoInit finishes, so a repeat call returns at once;
            // StageInput waits on this flag before listening to touches.
            if( this.IsInitialized) return;

            await this.DoInit();
            this.IsInitialized = true;
        }

        protected virtual async Task DoInit()
        {
            this.StageClock = Singleton<Timekeeper>.instance.Clock("Stage");

            this.Touch.AddPhysics2DRaycastDispatcher(CommonConsts.kLAYERMASK_UI_CUSTOM);
            StageInput.Shared?.StartListenBackgroundEvent(this);

            StagePoolWarmer.Warmup();
        }

        public bool IsRunning {get;protected set;}

        private async Task Run()
        {
            if( this.IsRunning ) return;
            // Set before awaiting DoRun, so UpdateTime starts feeding mortals and
            // UpdateRunningTime while DoRun is still pending.
            this.IsRunning = true;
            await this.DoRun();
        }

        protected abstract Task WorksBeforeInit();
        protected abstract Task DoRun();

        protected virtual void Update() {
            if( this.TimeScaler == null || this.StageClock == null ) {
                return;
            }

            // TimeScaler is fed unscaled time, so its own timing is not affected by the scale it
            // produces.
            this.TimeScaler.UpdateTime(Time.unscaledDeltaTime);
            // For example, a TimeScaler scale of 0.4 with UnityTimeScale 0.5 gives Time.timeScale
            // 0.2.
            Time.timeScale = this.TimeScaler.TimeScale * this.UnityTimeScale;

            this.UpdateTime(Time.deltaTime);
        }

        protected virtual void UpdateTime(float delta_sec) {
            if( this.IsRunning ) {
                this.UpdateMortalObjects(delta_sec);
                this.UpdateRunningTime(delta_sec);
            }
        }

        private void UpdateMortalObjects(float delta) {
            // update 가능 Msg 객체들을 Update시켜줌
            for (LinkedListNode<IMortal> node = mortalObjects.First, nn = null;
                node != null; node = nn)
            {
                // Next is cached before Remove, because a removed node no longer links to its
                // neighbours. An object added during the loop is reached this frame only if the
                // current node was not the last.
                nn = node.Next;
                var mortal = node.Value;
                mortal.UpdateTime(delta);
                if( mortal.IsDead ) {
                    mortalObjects.Remove(node);
                    mortal?.ReleaseOrDestroyOrClose();
                }
            }
        }

        public void AddMortalObject(IMortal obj) {
            // Only valid between Awake and DoClose, while mortalObjects exists.
            this.mortalObjects.AddLast(obj);
        }

        public abstract void HandleStageBackgroundTap(TouchFinger f);
        public abstract void HandleStageBackgroundTouchBegan(TouchFinger f);
        public abstract void HandleStageBackgroundTouchMoved(TouchFinger f);
        public abstract void HandleStageBackgroundTouchEnded(TouchFinger f);

        protected abstract void UpdateRunningTime(float delta);


        public void ShakeCamera(float mag = 0.08f, float duration = 0.35f)
        {
        }


        public void SlowTime(float scale = 0.4f, float duration = 0.2f)
        {
            this.TimeScaler.SetScaler(TimeScaleLevel.NORMAL, hitSlowKey, scale, duration);
        }
    }
}
