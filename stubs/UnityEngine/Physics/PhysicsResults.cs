// Stand-in for UnityEngine.RaycastHit2D, Collision2D and ContactPoint2D (Unity engine): what ray
// casts and collision messages report.

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider2D collider { get; }
        public Vector2 point { get; }
        public Vector2 normal { get; }
        public float distance { get; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point, Vector2 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector2 point { get; }

        /// Points away from the collider that was hit, towards the one receiving the message.
        public Vector2 normal { get; }
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Vector2 relativeVelocity, bool touching, Vector2 point, Vector2 normal)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            contacts = touching ? new[] { new ContactPoint2D(point, normal) } : new ContactPoint2D[0];
        }

        /// The collider that was hit.
        public Collider2D collider { get; }

        public Vector2 relativeVelocity { get; }
        public ContactPoint2D[] contacts { get; }
    }
}
