// Stand-in for UnityEngine.MeshRenderer (engine component): a Renderer for the mesh of the MeshFilter beside it.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
