// Stand-in for UnityEngine.Rigidbody2D and ForceMode2D (Unity engine): velocity moves the object
// each physics step; there is no gravity and no solver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        const float kMass = 1f;
        internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
        [NonSerialized] Vector2 pendingForce;

        public Rigidbody2D() { all.Add(this); }

        Vector2 m_Velocity;
        bool m_Simulated = true;

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        /// When false, the body and its colliders leave the physics world: no contacts, no hits.
        public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }

        bool m_IsKinematic;
        float m_Drag;
        float m_AngularDrag = 0.05f;
        float m_GravityScale = 1f;

        /// A kinematic body still moves by its velocity but takes no forces and no drag.
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        /// Linear drag, applied as Unity does: each step the velocity is scaled by 1 / (1 + dt * drag).
        public float drag { get { return m_Drag; } set { m_Drag = value; } }

        /// Kept only: shapes do not rotate here.
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }

        /// Kept only: there is no gravity here.
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (isKinematic) { return; }
            if (mode == ForceMode2D.Impulse) { velocity += force / kMass; }
            else { pendingForce += force; }
        }

        /// The colliders in this object and its children whose attached rigidbody is this one.
        public int GetAttachedColliders(List<Collider2D> results)
        {
            results.Clear();
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>(true))
            {
                if (c.isActiveAndEnabled && c.attachedRigidbody == this) { results.Add(c); }
            }
            return results.Count;
        }

        internal void Integrate(float dt)
        {
            velocity += pendingForce / kMass * dt;
            pendingForce = Vector2.zero;
            if (!isKinematic && drag > 0f) { velocity *= 1f / (1f + dt * drag); }
            Vector2 v = velocity;
            if (v.x != 0f || v.y != 0f)
            {
                Vector3 p = transform.position;
                transform.position = new Vector3(p.x + v.x * dt, p.y + v.y * dt, p.z);
            }
        }
    }
}
