// Stand-in for UnityEngine.Mesh (engine geometry asset): holds its bounds; no vertices are kept.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal Bounds m_Bounds;
        /// <summary>The mesh filter that made this mesh as its own instance (MeshFilter.mesh), if any.</summary>
        internal MeshFilter m_Owner;

        public Mesh() { }

        /// <summary>The local-space box around the mesh.</summary>
        public Bounds bounds { get { return m_Bounds; } }
    }
}
