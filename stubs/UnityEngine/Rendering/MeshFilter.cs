// Stand-in for UnityEngine.MeshFilter (engine component): the mesh a renderer on the same object draws.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        internal Mesh m_Mesh;

        /// <summary>
        /// This filter's own mesh: as in the engine, a shared mesh is duplicated on first access and the
        /// copy kept; with no mesh, a new empty one is made.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh { m_Owner = this };
                else if (m_Mesh.m_Owner != this) m_Mesh = new Mesh { name = m_Mesh.name + " Instance", m_Bounds = m_Mesh.m_Bounds, m_Owner = this };
                return m_Mesh;
            }
        }
    }
}
