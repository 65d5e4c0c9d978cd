namespace FFmpeg
{
    public static class FFmpegUtils
    {
        /// <summary>
        /// The size of one extracted frame; its bytes are BGRA, 4 per pixel, row by row.
        /// </summary>
        public struct sPictureProperties
        {
            public int Width;
            public int Height;
        }
    }
}
