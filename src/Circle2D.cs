using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// A circle on the 2D plane: a centre and a radius.
    /// </summary>
    public struct Circle2D
    {
        public Vector2 center;
        public float radius;

        public Circle2D(Vector2 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }
    }
}
