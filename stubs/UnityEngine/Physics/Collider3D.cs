// Stand-in for UnityEngine.Collider and BoxCollider (Unity engine, 3D): shapes kept as values; the
// game only reads a box's size and centre, and nothing simulates 3D physics.
namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Size = Vector3.one;
        Vector3 m_Center;

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
    }
}
