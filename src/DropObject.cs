/*
 * Moves a dropped pickup. It is tossed in a random direction with a simulated bounce, then either
 * flies to the hero and is collected or fades out. Both drop coroutines share one JumpMover2D: the
 * mover's x and y become the world position, and its z becomes the vertical offset of the view
 * node while the shadow node stays on the ground. The running coroutine is held in handleDrop,
 * which OnDestroy invalidates. OnEnable resets height, sorting layer and shadow, so a reused
 * object is ready for its next drop.
 */
using Chronos;
using UnityEngine;
using UnityEngine.Rendering;

namespace Evnonex
{
    public class DropObject : MonoBehaviour, IMortal, IGameObjectDestroyable, IClosable, IUpdateTime {
        public Transform nodeView;
        public Transform nodeShadow;
        private SortingGroup viewSorting;
        /// <summary>
        /// The view node's resting local position; JumpHeight is measured from it.
        /// </summary>
        private Vector2 viewOffset;
        public Rigidbody2D rbody2d {get; protected set;}
        private JumpMover2D mover;
        public event System.Action DidObtain;
        public float rotateSpeed = 360f;
        public float autoDropFinTime = 2.5f;
        /// <summary>
        /// The view spins at rotateSpeed degrees per second during the toss only when this is set.
        /// </summary>
        public bool useRoatate = false;
        private Scheduler.UpdateHandle handleDrop;

        private void Awake() {
            viewSorting = nodeView.GetComponent<SortingGroup>();
            viewOffset = nodeView.localPosition;
            rbody2d = GetComponent<Rigidbody2D>();
            mover = new JumpMover2D();
        }

        private void OnDestroy() {
            IsDead = true;
            DidObtain = null;
            handleDrop.Invalidate();
            viewSorting = null;
            rbody2d = null;
            mover = null;
        }

        private void OnEnable() {
            IsDead = false;
            JumpHeight = 0f;
            if (viewSorting != null) {
                viewSorting.sortingLayerID = CommonConsts.kSORTING_LAYER_ID_DEFAULT;
            }
            nodeShadow.gameObject.SetActive(true);
            // AddRotation adds to the current angle, so a reused object keeps its old angle plus a
            // new random one.
            nodeView.AddRotation(0f, 0f, Random.Range(0f, 360f));
        }

        /// <summary>
        /// Height is shown by raising the view node in local y. The object seems to rise above its
        /// shadow while its world position stays put.
        /// </summary>
        public float JumpHeight {
            get {
                return nodeView.localPosition.y - viewOffset.y;
            }
            set {
                nodeView.SetLocalY(value + viewOffset.y);
            }
        }

        private void UpdateRotate()
        {
            if (useRoatate)
            {
                float delta = this.rotateSpeed * Time.deltaTime;
                nodeView.AddRotation(0f, 0f, delta);
            }
        }

        /// <summary>
        /// Places the object at pos and starts the toss that ends with the hero collecting it.
        /// </summary>
        public void DropAndHeroCatch(Vector2 pos, float begin_height = 1f, float dist_min = 5f, float dist_max = 5f, float height_min = 3f, float height_max = 3.5f) {
            this.SetWorldPosition2D(pos);
            CO_DropAndHeroCatch(begin_height, dist_min, dist_max, height_min, height_max).StartSchedulerUpdate(ref handleDrop);
        }

        public void DropAndFadeout(Vector2 pos, float begin_height = 1f, float dist_min = 5f, float dist_max = 5f, float height_min = 3f, float height_max = 3.5f) {
            this.transform.position = pos;
            CO_DropFade(begin_height, dist_min, dist_max, height_min, height_max).StartSchedulerUpdate(ref handleDrop);
        }

        private System.Collections.IEnumerator CO_DropFade(float begin_height = 1f, float dist_min = 5f, float dist_max = 5f, float height_min = 3f, float height_max = 3.5f) {
            if (rbody2d != null) {
                rbody2d.simulated = true;
            }
            // The toss lasts autoDropFinTime plus up to 0.5 s of random spread, so drops spawned
            // together don't all end on the same frame. With 2.5 it ends between 2.5 and 3 s.
            float autofadeout_time = Time.time + this.autoDropFinTime + Random.Range(0f, 0.5f);
            
            JumpHeight = begin_height;
            mover.Init();
            // Random ground direction, with both ranges scaled by 0.64. With the defaults the
            // ground speed is 3.2 and the upward speed is 1.92 to 2.24.
            mover.AddImpactForce(
                Vector2.up.Rotate(Random.Range(0f, 360f)), 
                0.64f * Random.Range(dist_min, dist_max), 
                0.64f * Random.Range(height_min, height_max)
            );
            // The mover starts from the current world position and starting height, so its output
            // can be written straight back each frame.
            mover.Position = transform.position;
            mover.JumpHeight = JumpHeight;
            int ground_count = 0;
            while (true) {   
                if (Time.time >= autofadeout_time) {
                    break;
                }

                // Physics runs at 1.5 times game time, so the bounce plays faster than plain
                // gravity.
                this.SetWorldPosition2D(mover.UpdateTime(Time.deltaTime * 1.5f));
                if (mover.UpdateGroundBounce(0f, 0.8f)) {
                    ground_count++;
                }
                JumpHeight = mover.JumpHeight;
                // Spinning stops after the second ground touch, so the object settles before it
                // fades.
                if (ground_count < 2) {
                    UpdateRotate();
                }
                yield return null;
            }
            if (rbody2d != null) {
                rbody2d.simulated = false;
            }
            // Without an FxObject the object is destroyed instead of faded.
            var fx = GetComponent<FxObject>();
            if (fx != null) {
                fx.Fadeout();
            } else {
                Destroy(gameObject);
            }
            // The coroutine invalidates its own handle when it finishes.
            handleDrop.Invalidate();
        }

        private System.Collections.IEnumerator CO_DropAndHeroCatch(float begin_height = 1f, float dist_min = 5f, float dist_max = 5f, float height_min = 3f, float height_max = 3.5f) {
            if (rbody2d != null) {
                rbody2d.simulated = true;
            }
            float autograb_time = Time.time + this.autoDropFinTime + Random.Range(0f, 0.5f);
            
            JumpHeight = begin_height;
            mover.Init();
            mover.AddImpactForce(
                Vector2.up.Rotate(Random.Range(0f, 360f)), 
                0.64f * Random.Range(dist_min, dist_max), 
                0.64f * Random.Range(height_min, height_max)
            );
            mover.Position = transform.position;
            mover.JumpHeight = JumpHeight;
            while (true) {   
                if (Time.time >= autograb_time) {
                    break;
                }
                // Unlike the fade toss, this one spins for the whole toss and counts no bounces.
                this.SetWorldPosition2D(mover.UpdateTime(Time.deltaTime * 1.5f));
                mover.UpdateGroundBounce(0f, 0.8f);
                JumpHeight = mover.JumpHeight;
                UpdateRotate();
                yield return null;
            }
            if (rbody2d != null) {
                rbody2d.simulated = false;
            }
            
            // Moves the leftover height into world y and zeroes it, so the flight starts where the
            // object is seen, not at its shadow.
            var pos = transform.position;
            transform.position = new Vector3(pos.x, pos.y + JumpHeight, pos.z);
            JumpHeight = 0f;
            if (viewSorting != null) {
                // Moving to the FX sorting layer and hiding the shadow lets the pickup draw over
                // the scene while it flies.
                viewSorting.sortingLayerID = CommonConsts.kSORTING_LAYER_ID_FX;
            }
            nodeShadow.gameObject.SetActive(false);

            // The arrival radius is 0.1, compared as a squared distance to skip a square root.
            float sqr_eps = 0.1f * 0.1f;
            while (true) {
                // The hero is read again every frame, so the pickup follows a moving hero.
                var hero = BattleStage.Shared.Hero;
                var goal = hero.BodyCenterPosition;
                var dist = goal - (Vector2)transform.position;
                float dist_sqmag = dist.sqrMagnitude;
                if (dist_sqmag <= sqr_eps) {
                    this.SetWorldPosition2D(goal);
                    break;
                }
                // Each frame closes a sixth of the gap, but never less than 0.2: a gap of 3 gives
                // a step of 0.5, a gap of 0.9 gives 0.2. Near the goal a 0.2 step may pass it but
                // leaves at most 0.1, which the next frame snaps to.
                var delta = dist / 6f;
                this.SetWorldPosition2D(this.GetWorldPosition2D() + (delta.magnitude >= 0.2f ? delta : (delta.normalized * 0.2f)));
                yield return null;
            }

            // Listeners are told first, then the run context, then the fade starts. IsDead is set
            // last.
            DidObtain?.Invoke();

            if (RaidRunContext.Shared != null) {
                RaidRunContext.Shared.OnCatchDropObject(this);
            }
            
            var fade = GetComponent<FxObject>();
            if (fade != null) {
                fade.Fadeout();
            }

            IsDead = true;
        }

        /// <summary>
        /// A terrain trigger flips the mover's velocity with InvertXY, so the toss turns back off
        /// terrain.
        /// </summary>
        void OnTriggerEnter2D(Collider2D c) {
            if (c.gameObject.layer == CommonConsts.kLAYER_TERRAIN) {
                mover.velocity = mover.velocity.InvertXY();
            }
        }

        #region IClosable Members

        public void Close() {
            
        }

        #endregion

        #region IUpdateTime Members
        
        public void UpdateTime(float delta) {
            
        }

        #endregion

        #region IMortal Members

        /// <summary>
        /// Set true on collection and on destroy, and false again in OnEnable.
        /// </summary>
        public bool IsDead {get; protected set;}

        #endregion

        #region IGameObjectDestroyable Members

        GameObject IGameObjectDestroyable.gameObject { get {return this.gameObject;} }
        
        #endregion
    }

}
