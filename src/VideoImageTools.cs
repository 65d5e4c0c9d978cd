using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using FFmpeg;
using Newtonsoft.Json.Linq;
using Size = System.Drawing.Size;

/// <summary>
/// Reads a video's (or an audio file's) facts and frames by handing the work to the ffprobe and
/// ffmpeg programs. One shared instance serves one thread at a time: GetBlockedVideoImageTools
/// takes it and FreeBlockedVideoImageTools, on the same thread, gives it back.
/// </summary>
public class VideoImageTools
{
    public struct sVideoInfo
    {
        public TimeSpan Duration;
        public List<FFmpegStreamInfo> Streams;
        /// <summary>The stored size of the first video stream, before any rotation.</summary>
        public Size VideoResolution;
        /// <summary>The container's tags.</summary>
        public Dictionary<string, string> Metadata;
    }

    private static readonly VideoImageTools _shared = new VideoImageTools();
    private static readonly object _block = new object();

    private string _path;
    private sVideoInfo _videoInfo;

    public static VideoImageTools GetBlockedVideoImageTools()
    {
        Monitor.Enter(_block);
        return _shared;
    }

    public static void FreeBlockedVideoImageTools()
    {
        Monitor.Exit(_block);
    }

    /// <summary>Probes the file; throws when ffprobe cannot read it.</summary>
    public void OpenFile(string path)
    {
        _path = path;
        _videoInfo = Probe(path);
    }

    public sVideoInfo GetVideoInfo()
    {
        return _videoInfo;
    }

    /// <summary>
    /// Hands the frame at pos, scaled to width x height, to the callback as BGRA bytes.
    /// </summary>
    public void ExtractPictureFromVideoSync(TimeSpan pos, int width, int height, bool keyFramesOnly,
        Func<int, TimeSpan, byte[], FFmpegUtils.sPictureProperties, bool> callback)
    {
        ExtractPicturesFromVideoSync(new List<TimeSpan> { pos }, width, height, keyFramesOnly, callback);
    }

    /// <summary>
    /// Hands the frame at each position, with its index, to the callback; a callback that returns
    /// true stops the extraction. keyFramesOnly takes the key frame before each position instead
    /// of decoding up to it.
    /// </summary>
    public void ExtractPicturesFromVideoSync(List<TimeSpan> positions, int width, int height, bool keyFramesOnly,
        Func<int, TimeSpan, byte[], FFmpegUtils.sPictureProperties, bool> callback)
    {
        FFmpegUtils.sPictureProperties properties = new FFmpegUtils.sPictureProperties();
        properties.Width = width;
        properties.Height = height;

        for (int i = 0; i < positions.Count; i++)
        {
            byte[] frame = ReadFrame(positions[i], width, height, keyFramesOnly);
            if (frame != null && callback(i, positions[i], frame, properties))
            {
                break;
            }
        }
    }

    private byte[] ReadFrame(TimeSpan pos, int width, int height, bool keyFramesOnly)
    {
        string scale = "scale=" + width + ":" + height;
        List<string> args = new List<string> { "-nostdin", "-v", "error", "-ss", pos.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture) };
        if (keyFramesOnly)
        {
            args.Add("-noaccurate_seek");
        }
        args.AddRange(new[] { "-i", _path, "-frames:v", "1", "-vf", scale, "-f", "rawvideo", "-pix_fmt", "bgra", "pipe:1" });

        byte[] frame = RunFFmpeg(args, width * height * 4);
        if (frame == null)
        {
            // A position at or past the last frame, e.g. the full duration of a short clip, gives
            // no frame; the last frame of the file is taken instead.
            frame = RunFFmpeg(new List<string> { "-nostdin", "-v", "error", "-sseof", "-1", "-i", _path, "-vf", scale,
                "-f", "rawvideo", "-pix_fmt", "bgra", "pipe:1" }, width * height * 4);
        }
        return frame;
    }

    /// <summary>Runs ffmpeg and returns the last whole frame of frameSize bytes it writes, or null.</summary>
    private static byte[] RunFFmpeg(List<string> args, int frameSize)
    {
        using (Process process = Start("ffmpeg", args, null))
        {
            Stream output = process.StandardOutput.BaseStream;
            byte[] last = null;
            byte[] buffer = new byte[frameSize];
            while (ReadFull(output, buffer))
            {
                byte[] free = last ?? new byte[frameSize];
                last = buffer;
                buffer = free;
            }
            process.WaitForExit();
            return last;
        }
    }

    private static bool ReadFull(Stream stream, byte[] buffer)
    {
        int filled = 0;
        while (filled < buffer.Length)
        {
            int read = stream.Read(buffer, filled, buffer.Length - filled);
            if (read <= 0)
            {
                return false;
            }
            filled += read;
        }
        return true;
    }

    private static sVideoInfo Probe(string path)
    {
        StringBuilder errors = new StringBuilder();
        string json;
        int exitCode;
        using (Process process = Start("ffprobe", new List<string> { "-v", "error", "-print_format", "json", "-show_format", "-show_streams", path }, errors))
        {
            json = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            exitCode = process.ExitCode;
        }
        if (exitCode != 0)
        {
            throw new IOException("ffprobe could not read " + path + ": " + errors.ToString().Trim());
        }

        JObject root = JObject.Parse(json);
        sVideoInfo info = new sVideoInfo();
        info.Streams = new List<FFmpegStreamInfo>();
        info.Metadata = new Dictionary<string, string>();

        JObject format = root["format"] as JObject;
        if (format != null)
        {
            double seconds;
            if (double.TryParse((string)format["duration"], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                info.Duration = TimeSpan.FromSeconds(seconds);
            }
            AddValues(format["tags"] as JObject, info.Metadata);
        }

        JArray streams = root["streams"] as JArray;
        if (streams != null)
        {
            foreach (JObject stream in streams)
            {
                FFmpegStreamInfo streamInfo = new FFmpegStreamInfo();
                string codecType = (string)stream["codec_type"];
                if (codecType == "video")
                {
                    streamInfo.StreamType = FFmpegStreamInfo.sStreamType.eVideo;
                    if (info.VideoResolution.IsEmpty)
                    {
                        info.VideoResolution = new Size((int)stream["width"], (int)stream["height"]);
                    }
                }
                else if (codecType == "audio")
                {
                    streamInfo.StreamType = FFmpegStreamInfo.sStreamType.eAudio;
                }

                AddValues(stream["tags"] as JObject, streamInfo.MetaData);
                // Rotation, spherical projection and stereo layout come as side data.
                JArray sideData = stream["side_data_list"] as JArray;
                if (sideData != null)
                {
                    foreach (JObject entry in sideData)
                    {
                        AddValues(entry, streamInfo.MetaData);
                    }
                }
                info.Streams.Add(streamInfo);
            }
        }
        return info;
    }

    private static void AddValues(JObject source, Dictionary<string, string> target)
    {
        if (source == null)
        {
            return;
        }
        foreach (JProperty property in source.Properties())
        {
            JValue value = property.Value as JValue;
            if (value != null)
            {
                target[property.Name] = value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>Starts a program with its output read by the caller; its error text goes to errors, if given.</summary>
    private static Process Start(string program, List<string> args, StringBuilder errors)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo(program);
        foreach (string arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }
        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = true;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;

        Process process = Process.Start(startInfo);
        // The error text is read as it comes, so a full pipe never stalls the program.
        process.ErrorDataReceived += (sender, e) =>
        {
            if (errors != null && e.Data != null)
            {
                lock (errors)
                {
                    errors.AppendLine(e.Data);
                }
            }
        };
        process.BeginErrorReadLine();
        return process;
    }
}
