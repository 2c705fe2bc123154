using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Walks the actor through the points of a path at its move speed and stops on the last one,
    /// which makes it done.
    /// </summary>
    public class FollowPathMoving : MovableMoving, IPoolable
    {
        /// <summary>
        /// A point counts as reached within this distance.
        /// </summary>
        public const float kARRIVE_DISTANCE = 0.05f;

        private PooledList<Vector2> path;
        private int index;

        /// <summary>
        /// Takes the list over: it goes back to its pool when replaced or when this closes. An
        /// empty path is done at once.
        /// </summary>
        public void SetPath(PooledList<Vector2> points)
        {
            ReleasePath();
            path = points;
            index = 0;
            IsDone = path.list.Count == 0;
        }

        protected override void DoClose()
        {
            ReleasePath();
            base.DoClose();
        }

        #region IPoolable
        public bool IsInPool { get; set; }
        public IPool LinkedPool { get; set; }

        /// <summary>
        /// Back in the pool it holds no path and no actor.
        /// </summary>
        public void Clear()
        {
            ReleasePath();
            Movable = null;
        }

        public void Init()
        {
            IsDone = false;
        }
        #endregion

        public override void UpdateTime(float delta)
        {
            if (IsDone)
                return;

            var pos = Movable.WorldPosition2D;
            var points = path.list;
            while (index < points.Count && (points[index] - pos).magnitude <= kARRIVE_DISTANCE)
                ++index;

            if (index >= points.Count)
            {
                Movable.Velocity = Vector2.zero;
                IsDone = true;
                return;
            }

            var to = points[index] - pos;
            float dist = to.magnitude;
            float speed = Movable.MoveSpeed.Final;
            // The last point is approached no faster than it can be reached this frame, so the
            // actor stops on it instead of passing it.
            if (index == points.Count - 1 && delta > 0f)
                speed = Mathf.Min(speed, dist / delta);
            Movable.Velocity = to / dist * speed;
        }

        private void ReleasePath()
        {
            if (path == null)
                return;
            if (!path.TryPoolableRelease())
                path.Close();
            path = null;
        }
    }
}
