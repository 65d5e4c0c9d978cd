// Stand-in for UnityEngine.SpriteRenderer (engine component): a Renderer for a sprite; only what Renderer holds is used.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
    }
}
