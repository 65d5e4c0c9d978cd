// Stand-in for UnityEngine.BoxCollider (engine physics shape): holds its size.
namespace UnityEngine
{
    public sealed class BoxCollider : Collider
    {
        Vector3 m_Size = Vector3.one;

        /// <summary>The box's size in local space.</summary>
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
    }
}
