// Stand-in for UnityEngine.Collider2D, BoxCollider2D and CircleCollider2D (Unity engine): shapes on
// their transforms (position and lossyScale; rotation is ignored), registered with Physics2D while
// enabled on an active object. Fields carry Unity's serialized names, for prefab data.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> live = new List<Collider2D>();

        Vector2 m_Offset;
        bool m_IsTrigger;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        public Bounds bounds
        {
            get
            {
                Physics2D.Shape s = WorldShape();
                Vector2 c = (s.min + s.max) * 0.5f, size = s.max - s.min;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(size.x, size.y, 0f));
            }
        }

        internal abstract Physics2D.Shape WorldShape();

        internal Vector2 WorldCenter(out Vector3 scale)
        {
            Vector3 p = transform.position;
            scale = transform.lossyScale;
            Vector2 o = offset;
            return new Vector2(p.x + o.x * scale.x, p.y + o.y * scale.y);
        }

        /// Whether the physics world holds this collider now: enabled, on an active object, and its
        /// rigidbody (if any) simulated.
        internal bool InWorld
        {
            get
            {
                if (destroyed || !isEnabled || !gameObject.activeInHierarchy) { return false; }
                Rigidbody2D rb = attachedRigidbody;
                return rb == null || rb.simulated;
            }
        }

        void OnEnable() { if (!live.Contains(this)) { live.Add(this); } }

        void OnDisable() { live.Remove(this); }

        void OnDestroy()
        {
            live.Remove(this);
            Physics2D.Forget(this);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override Physics2D.Shape WorldShape()
        {
            Vector2 c = WorldCenter(out Vector3 s);
            var half = new Vector2(Mathf.Abs(size.x * s.x) * 0.5f, Mathf.Abs(size.y * s.y) * 0.5f);
            return Physics2D.Shape.Box(c, half);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Physics2D.Shape WorldShape()
        {
            Vector2 c = WorldCenter(out Vector3 s);
            return Physics2D.Shape.Circle(c, Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
        }
    }
}
