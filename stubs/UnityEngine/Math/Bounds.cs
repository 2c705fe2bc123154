// Stand-in for UnityEngine.Bounds (Unity engine): only the members the game calls.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;

        // The point inside (or on) the box nearest to the given point.
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(
                Math.Clamp(point.x, lo.x, hi.x),
                Math.Clamp(point.y, lo.y, hi.y),
                Math.Clamp(point.z, lo.z, hi.z));
        }

        public override string ToString() => $"Center: {m_Center}, Extents: {m_Extents}";
    }
}
