// Stand-in for UnityEngine.Texture2D and TextureFormat (engine texture): keeps real pixels, row 0 at the bottom of the image as in the engine; Apply uploads nothing.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public sealed class Texture2D : Texture
    {
        TextureFormat m_Format;
        internal Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Format = textureFormat;
            Allocate(width, height);
        }

        public TextureFormat format { get { return m_Format; } }

        void Allocate(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
            if (!HasAlpha(m_Format)) for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i].a = 255;
        }

        static bool HasAlpha(TextureFormat format) { return format != TextureFormat.RGB24; }

        /// <summary>Replaces size, format and pixels at once (used by LoadImage). Rows run bottom to top.</summary>
        internal void Replace(int width, int height, TextureFormat format, Color32[] pixels)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_Pixels = pixels;
        }

        /// <summary>Resizes the texture; as in the engine, the contents are undefined afterwards (here: cleared).</summary>
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>Out-of-range coordinates are clamped or repeated according to wrapMode.</summary>
        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return m_Pixels[y * m_Width + x];
        }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) return v < 0 ? 0 : (v >= size ? size - 1 : v);
            int r = v % size;
            return r < 0 ? r + size : r;
        }

        /// <summary>The pixels of a block, row by row from its bottom row; only mip level 0 is kept.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
        {
            if (miplevel != 0) throw new ArgumentException("Only mip level 0 is kept.", "miplevel");
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + "," + y + "," + blockWidth + "," + blockHeight + " in " + m_Width + "x" + m_Height + ").");
            Color[] result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                    result[row * blockWidth + col] = m_Pixels[(y + row) * m_Width + x + col];
            return result;
        }

        /// <summary>Sets every pixel, row by row from the bottom row.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height (" + m_Pixels.Length + "), was " + colors.Length + ".");
            bool alpha = HasAlpha(m_Format);
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = colors[i];
                if (!alpha) c.a = 255;
                m_Pixels[i] = c;
            }
        }

        /// <summary>Uploads the pixels to the graphics card in the engine; here the pixels are already current.</summary>
        public void Apply() { }
    }
}
