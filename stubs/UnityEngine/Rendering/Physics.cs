// Stand-in for UnityEngine.Physics (engine physics queries) and RaycastHit.collider: no physics is simulated, so a raycast hits nothing.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }

        /// <summary>Hits nothing: the stand-in has no physics scene. hitInfo is left empty.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public partial struct RaycastHit
    {
        /// <summary>The collider that was hit: none, as no raycast hits anything here.</summary>
        public Collider collider { get { return null; } }
    }
}
