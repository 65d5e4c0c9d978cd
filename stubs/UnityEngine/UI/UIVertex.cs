// Stand-in for UnityEngine.UIVertex (engine UI mesh vertex): position, normal, tangent, colour and first UV of one vertex.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;

        /// <summary>A vertex at the origin, white, facing the viewer, as the engine's default vertex.</summary>
        public static UIVertex simpleVert
        {
            get
            {
                UIVertex v = new UIVertex();
                v.position = Vector3.zero;
                v.normal = new Vector3(0f, 0f, -1f);
                v.tangent = new Vector4(1f, 0f, 0f, -1f);
                v.color = new Color32(255, 255, 255, 255);
                v.uv0 = Vector4.zero;
                return v;
            }
        }
    }
}
