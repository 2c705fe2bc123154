using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Moves its actor through the Rigidbody2D on the same object (the actor's root). A
    /// MovableMoving handed over by RunMoving steers it each physics step while EnableMove holds;
    /// Velocity can always be set directly.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class BasicMovingUnit : ClosableMonoBehaviour, IMovableActor
    {
        /// <summary>
        /// The unit's own effect paths, so each kind of actor can raise its own dust.
        /// </summary>
        public class MovingFx
        {
            public string pathBounce = "Fx/bounce+fx";
            public string pathDash = "Fx/dash+fx";

            public void SpawnBounce(Vector2 pos)
            {
                global::Evnonex.Fx.SpawnResource(pathBounce, pos);
            }

            /// <summary>
            /// The dust trails behind, so it turns against the dash direction.
            /// </summary>
            public void SpawnDash(Vector2 pos, Vector2 dir)
            {
                global::Evnonex.Fx.SpawnResource(pathDash, pos, (-dir).ToDegree());
            }
        }

        private Rigidbody2D rbody;
        private MovableMoving moving;
        private FollowPathMoving pathMoving;

        public BattleActor Actor { get; protected set; }

        public MovingFx Fx { get; protected set; }

        public CoBool EnableMove { get; protected set; }

        public CoValueFloat MoveSpeed { get; protected set; }

        /// <summary>
        /// The actor model's brake scale.
        /// </summary>
        public float BrakePower { get { return Actor.LiveModel.BrakeScale; } }

        public float ActorDeltaTime { get { return Actor.ActorDeltaTime; } }

        /// <summary>
        /// The direction of the last movement; the actor's look direction before it ever moved.
        /// </summary>
        public Vector2 LastVelocityDirection { get; protected set; }

        public bool IsKinematic {
            get { return rbody.isKinematic; }
            set { rbody.isKinematic = value; }
        }

        public Vector2 Velocity {
            get { return rbody.velocity; }
            set {
                rbody.velocity = value;
                TrackDirection(value);
            }
        }

        public float Drag {
            get { return rbody.drag; }
            set { rbody.drag = value; }
        }

        public float AngularDrag {
            get { return rbody.angularDrag; }
            set { rbody.angularDrag = value; }
        }

        public float GravityScale {
            get { return rbody.gravityScale; }
            set { rbody.gravityScale = value; }
        }

        protected override void Awake() {
            base.Awake();
            rbody = GetComponent<Rigidbody2D>();
            Actor = GetComponentInParent<BattleActor>();
            Fx = new MovingFx();
            EnableMove = new CoBool(true);
            MoveSpeed = new CoValueFloat(0f);
            LastVelocityDirection = Actor != null ? Actor.LookDirection : Vector2.left;
        }

        void Start() {
            Init();
        }

        protected override void DoClose() {
            Scheduler.RemoveScheduleWithOwner(this);
            StopMoving();
            EnableMove?.Close();
            EnableMove = null;
            MoveSpeed?.Close();
            MoveSpeed = null;
            Fx = null;
            rbody = null;
            Actor = null;
        }

        public virtual void Init() {
            if (IsInitialized) {
                return;
            }
            IsInitialized = true;
        }

        public virtual void Clear() {
            StopMoving();
            IsInitialized = false;
        }

        public void AddForce(Vector2 amount, ForceMode2D mode) {
            rbody.AddForce(amount, mode);
        }

        /// <summary>
        /// Replaces the moving in progress.
        /// </summary>
        public void RunMoving(MovableMoving moving) {
            if (this.moving != null && this.moving != moving) {
                StopMoving();
            }
            this.moving = moving;
        }

        /// <summary>
        /// Lets the moving go and stops the actor.
        /// </summary>
        public void StopMoving() {
            if (moving == null) {
                return;
            }
            if (moving == pathMoving) {
                ReleasePathMoving();
            }
            moving = null;
            Velocity = Vector2.zero;
        }

        /// <summary>
        /// Walks the path's points with a FollowPathMoving of the unit's own, from the light pool
        /// when there is one.
        /// </summary>
        public void FollowPath(Pathfinding.Path path) {
            var points = CacheManager.Shared?.ClaimLightPoolItem<PooledList<Vector2>>() ?? new PooledList<Vector2>(path.vectorPath.Count);
            foreach (var p in path.vectorPath) {
                points.list.Add(p);
            }

            var follow = CacheManager.Shared?.ClaimLightPoolItem<FollowPathMoving>() ?? new FollowPathMoving();
            follow.Init(this);
            follow.SetPath(points);
            RunMoving(follow);
            pathMoving = follow;
        }

        private void ReleasePathMoving() {
            var follow = pathMoving;
            pathMoving = null;
            if (!follow.TryPoolableRelease()) {
                follow.Close();
            }
        }

        protected virtual void FixedUpdate() {
            if (moving != null) {
                if (moving.IsClosed || moving.IsDone) {
                    StopMoving();
                } else if (EnableMove.Value) {
                    moving.UpdateTime(ActorDeltaTime);
                }
            }
            TrackDirection(rbody.velocity);
        }

        private void TrackDirection(Vector2 v) {
            if (v.sqrMagnitude > 0f) {
                LastVelocityDirection = v.normalized;
            }
        }
    }
}
