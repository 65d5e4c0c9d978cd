// Stand-in for UnityEngine.Texture (engine texture base) and TextureWrapMode: size and sampling settings; uploads nothing.
namespace UnityEngine
{
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;

        internal Texture() { }

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
    }
}
