// Stand-in for UnityEngine.Collider (engine physics shape base): enabled state only; no physics is simulated.
namespace UnityEngine
{
    public class Collider : Component
    {
        internal bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }
}
