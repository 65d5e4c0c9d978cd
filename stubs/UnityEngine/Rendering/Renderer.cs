// Stand-in for UnityEngine.Renderer (engine component base of MeshRenderer and SpriteRenderer): enabled state, materials, sorting and world bounds; draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        internal bool m_Enabled = true;
        internal Material[] m_Materials = new Material[0];
        string m_SortingLayerName = "Default";
        int m_SortingOrder;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        /// <summary>A copy of the renderer's material list, without making instances.</summary>
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } }

        /// <summary>
        /// The first material as this renderer's own instance: as in the engine, a material it does not
        /// own yet is copied on first access and the copy kept. An assigned material becomes its own.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                Material m = m_Materials[0];
                if (m.m_Owner != this)
                {
                    Material copy = new Material(m);
                    copy.name = m.name + " (Instance)";
                    copy.m_Owner = this;
                    m_Materials[0] = copy;
                }
                return m_Materials[0];
            }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                if (value != null) value.m_Owner = this;
            }
        }

        /// <summary>The world-space box around the mesh of the MeshFilter beside it; an empty box at the position without one.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.m_Mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.m_Mesh.m_Bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                    Vector3 p = m.MultiplyPoint3x4(corner);
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                Bounds world = new Bounds();
                world.SetMinMax(min, max);
                return world;
            }
        }
    }
}
