// Stand-in for UnityEngine.LayerMask (engine layer names): knows the engine's built-in layer names; the project's own layers are not part of the scripts.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>The index of a built-in layer; -1 for any other name, as the engine answers for a name it does not know.</summary>
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
    }
}
