// Stand-in for UnityEngine.MeshCollider (engine physics shape): only what Collider holds is used.
namespace UnityEngine
{
    public sealed class MeshCollider : Collider
    {
    }
}
