using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// A point that moves with a velocity, turns that velocity by angularSpeed degrees per second
    /// and slows down by drag. Each UpdateTime returns the new pos.
    /// </summary>
    public class BasicMover
    {
        public Vector2 pos;
        public Vector2 velocity;
        public float angularSpeed;
        public float drag;

        public BasicMover()
        {
            Reset();
        }

        public void Reset()
        {
            pos = Vector2.zero;
            velocity = Vector2.zero;
            angularSpeed = 0f;
            drag = 0f;
        }

        /// <summary>
        /// Exact drag: the velocity decays by e^(-drag * delta), then the velocity turns.
        /// </summary>
        public Vector2 UpdateTime(float delta)
        {
            velocity *= Mathf.Exp(-drag * delta);
            velocity = velocity.Rotate(angularSpeed * delta);
            pos += velocity * delta;
            return pos;
        }

        /// <summary>
        /// Linear drag, cheaper than the exponential one and close to it for small delta.
        /// </summary>
        public Vector2 UpdateTimeFast(float delta)
        {
            velocity -= velocity * Mathf.Min(1f, drag * delta);
            velocity = velocity.Rotate(angularSpeed * delta);
            pos += velocity * delta;
            return pos;
        }

        /// <summary>
        /// Like UpdateTimeFast but the velocity keeps its direction.
        /// </summary>
        public Vector2 UpdateTimeNoAngular(float delta)
        {
            velocity -= velocity * Mathf.Min(1f, drag * delta);
            pos += velocity * delta;
            return pos;
        }
    }
}
