/*
 * Eases this object's 2D world position toward a target Transform plus an offset once per frame.
 * Clear and DoClose drop the target, which leaves Update idle.
 */
using Evnonex;
using UnityEngine;

namespace Evnonex
{
    /**
     * ep) 카메라 팔로잉
     */
    public class ObjectFollower : ClosableMonoBehaviour, IPoolable, IClearInit
    {
        public Transform target;
        public Vector2 offset;
        public float smooth = 3;

        public Vector2 TargetPosition
        {
            get { return target.position.XY () + offset; }
        }

        void Update()
        {
            if (target == null)
                return;
            // Each frame closes 1/smooth of the remaining gap. With smooth 3 and a 9 unit gap it
            // moves 3, then 2, so the speed depends on frame rate.
            this.WorldPosition2D = this.WorldPosition2D +
                (TargetPosition - this.WorldPosition2D) / smooth;
        }

        public bool IsInPool {get; set;}

        public IPool LinkedPool {get; set;}

        public void Clear()
        {
            target = null;
        }

        public void Init()
        {
        }

        protected override void DoClose()
        {
            target = null;
        }
    }
}
