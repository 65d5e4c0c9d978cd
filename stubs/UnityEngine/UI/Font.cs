// Stand-in for UnityEngine.Font (engine font asset): a named font whose glyph texture is never filled, since nothing is rendered.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font() { }

        /// <summary>
        /// Gives the glyph metrics of a character already rendered into the font texture at that size.
        /// No text is rendered here, so no character is in the texture: false, with empty metrics.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo();
            return false;
        }
    }
}
