// Stand-in for UnityEngine.RenderTexture and RenderTextureFormat (engine render target): holds its size, depth, format and settings; nothing is drawn into it.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class RenderTexture : Texture
    {
        internal int m_Depth;
        internal RenderTextureFormat m_Format;
        TextureDimension m_Dimension = TextureDimension.Tex2D;
        bool m_UseDynamicScale;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format;
        }

        public new int width { get { return m_Width; } set { m_Width = value; } }
        public new int height { get { return m_Height; } set { m_Height = value; } }
        public TextureDimension dimension { get { return m_Dimension; } set { m_Dimension = value; } }
        public bool useDynamicScale { get { return m_UseDynamicScale; } set { m_UseDynamicScale = value; } }

        // Nothing is drawn into the stand-in, so there is no render target to free.
        public void Release() { }
    }
}
