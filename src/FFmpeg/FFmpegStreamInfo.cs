using System.Collections.Generic;

namespace FFmpeg
{
    /// <summary>
    /// One stream of a media file as the probe reports it: its kind and its metadata tags.
    /// </summary>
    public class FFmpegStreamInfo
    {
        public enum sStreamType
        {
            eUnknown,
            eVideo,
            eAudio
        }

        public sStreamType StreamType { get; set; }

        /// <summary>The stream's tags and side data values, e.g. "rotation" or "projection".</summary>
        public Dictionary<string, string> MetaData { get; set; }

        public FFmpegStreamInfo()
        {
            StreamType = sStreamType.eUnknown;
            MetaData = new Dictionary<string, string>();
        }
    }
}
