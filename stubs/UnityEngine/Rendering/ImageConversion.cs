// Stand-in for UnityEngine.ImageConversion (engine image codec): LoadImage, EncodeToPNG and EncodeToJPG on Texture2D, done by Magick.NET.
using System;
using ImageMagick;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }

        /// <summary>
        /// Decodes a PNG or JPG into the texture, which takes the image's size; as in the engine, a JPG
        /// gives RGB24 and a PNG ARGB32. Other data is refused (false) and leaves the texture as it was.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException("tex");
            if (data == null || data.Length == 0) return false;
            bool png = data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpg = data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpg) return false;
            try
            {
                using (MagickImage image = new MagickImage(data))
                {
                    int width = (int)image.Width;
                    int height = (int)image.Height;
                    byte[] rgba;
                    using (IPixelCollection<byte> pixels = image.GetPixelsUnsafe()) rgba = pixels.ToByteArray(PixelMapping.RGBA);
                    Color32[] result = new Color32[width * height];
                    for (int row = 0; row < height; row++)
                    {
                        // The image's top row becomes the texture's last row: row 0 is the bottom.
                        int src = row * width * 4;
                        int dst = (height - 1 - row) * width;
                        for (int col = 0; col < width; col++, src += 4)
                            result[dst + col] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], jpg ? (byte)255 : rgba[src + 3]);
                    }
                    tex.Replace(width, height, jpg ? TextureFormat.RGB24 : TextureFormat.ARGB32, result);
                }
                return true;
            }
            catch (MagickException)
            {
                return false;
            }
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            return Encode(tex, MagickFormat.Png, alpha, 0);
        }

        public static byte[] EncodeToJPG(this Texture2D tex) { return EncodeToJPG(tex, 75); }

        /// <summary>Quality runs from 1 to 100, as in the engine; the alpha channel is dropped.</summary>
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            return Encode(tex, MagickFormat.Jpeg, false, Mathf.Clamp(quality, 1, 100));
        }

        static byte[] Encode(Texture2D tex, MagickFormat format, bool alpha, int quality)
        {
            if (tex == null) throw new ArgumentNullException("tex");
            int width = tex.width, height = tex.height;
            if (width == 0 || height == 0) return null;
            int channels = alpha ? 4 : 3;
            byte[] raw = new byte[width * height * channels];
            for (int row = 0; row < height; row++)
            {
                // The texture's bottom row (row 0) is written last: images are stored top row first.
                int src = (height - 1 - row) * width;
                int dst = row * width * channels;
                for (int col = 0; col < width; col++, dst += channels)
                {
                    Color32 c = tex.m_Pixels[src + col];
                    raw[dst] = c.r;
                    raw[dst + 1] = c.g;
                    raw[dst + 2] = c.b;
                    if (alpha) raw[dst + 3] = c.a;
                }
            }
            PixelReadSettings settings = new PixelReadSettings((uint)width, (uint)height, StorageType.Char, alpha ? PixelMapping.RGBA : PixelMapping.RGB);
            using (MagickImage image = new MagickImage())
            {
                image.ReadPixels(raw, settings);
                image.Format = format;
                if (quality > 0) image.Quality = (uint)quality;
                // No creation or modification dates in the file, so that the same pixels give the same bytes.
                image.Settings.SetDefine(MagickFormat.Png, "exclude-chunks", "date,time");
                return image.ToByteArray();
            }
        }
    }
}
