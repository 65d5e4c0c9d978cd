// Stand-in for UnityEngine.RaycastHit (engine value type): plain data filled in by a raycast.
namespace UnityEngine
{
    // Declared partial: Collider is not a maths type, so the collider member belongs next to Collider/Physics
    // (e.g. `public partial struct RaycastHit { internal Collider m_Collider; public Collider collider { get { return m_Collider; } } }`).
    public partial struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;

        // World-space point where the ray hit.
        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        // Surface normal at the hit point.
        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        // Distance from the ray origin to the hit point.
        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }
    }
}
