// Stand-in for UnityEngine.CharacterInfo (engine glyph metrics): the advance and height of one rendered character.
namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int advance { get; set; }
        public int glyphHeight { get; set; }
    }
}
