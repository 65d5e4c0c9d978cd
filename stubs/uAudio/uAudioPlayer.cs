// Stand-in for the uAudio MP3 player plug-in (uAudio.uAudioPlayer): holds file, play state, volumes and position, advancing the position by Time.deltaTime while playing; decodes nothing and plays no sound, and takes the length from the MP3 frame headers (0 when it finds none, and then playback never ends on its own).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace uAudio
{
    /// <summary>
    /// LoadFile of an existing file sets AudioTitle (the file name) and SourceDuration at once; a
    /// missing file throws FileNotFoundException and leaves nothing loaded. Play, Pause and Stop act
    /// at once; playback stops at SourceDuration, leaving the position there. Nothing here makes a
    /// reload due, so onReloadNeeded is never raised.
    /// </summary>
    public class uAudioPlayer : MonoBehaviour, IDisposable
    {
        public AudioSource myAudioSource;
        public UnityEvent onReloadNeeded = new UnityEvent();
        public float Volume = 1f;
        public float Volume_BackEnd = 1f;
        public float Volume_Offset;

        private string _file;
        private bool _loaded;
        private bool _playing;
        // Kept as TimeSpans so that the position stopped at the end reads exactly SourceDuration.
        private TimeSpan _position;
        private TimeSpan _duration;
        private string _title = string.Empty;

        public string AudioTitle { get { return _title; } }
        /// <summary>Length in seconds.</summary>
        public double SourceDuration { get { return _duration.TotalSeconds; } }
        public TimeSpan CurrentTime { get { return _position; } }
        public bool IsPlaying { get { return _playing; } }

        public void SetFile(string path)
        {
            _file = path;
        }

        public void LoadFile(string path)
        {
            _file = path;
            _loaded = false;
            _playing = false;
            _position = TimeSpan.Zero;
            _duration = TimeSpan.Zero;
            _title = string.Empty;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) throw new FileNotFoundException("Audio file not found.", path);
            _title = Path.GetFileNameWithoutExtension(path);
            _duration = TimeSpan.FromSeconds(ReadMp3Seconds(path));
            _loaded = true;
        }

        /// <summary>Plays from the given time, or from the current position when it is null.</summary>
        public void Play(TimeSpan? startTime)
        {
            if (!_loaded) return;
            if (startTime.HasValue) ChangeCurrentTime(startTime.Value);
            _playing = true;
        }

        public void Pause()
        {
            _playing = false;
        }

        public void Stop()
        {
            _playing = false;
            _position = TimeSpan.Zero;
        }

        public void ChangeCurrentTime(TimeSpan time)
        {
            _position = time < TimeSpan.Zero ? TimeSpan.Zero : time;
            if (_duration > TimeSpan.Zero && _position > _duration) _position = _duration;
        }

        public void Dispose()
        {
            Stop();
            _loaded = false;
            _file = null;
            _title = string.Empty;
            _duration = TimeSpan.Zero;
        }

        private void Update()
        {
            if (!_playing) return;
            _position += TimeSpan.FromSeconds(Time.deltaTime);
            if (_duration > TimeSpan.Zero && _position >= _duration)
            {
                _position = _duration;
                _playing = false;
            }
        }

        private static readonly int[][] s_Kbps =
        {
            new[] { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 }, // MPEG-1 layer I
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },    // MPEG-1 layer II
            new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },     // MPEG-1 layer III
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },    // MPEG-2/2.5 layer I
            new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },         // MPEG-2/2.5 layers II and III
        };

        /// <summary>
        /// Seconds from the first MPEG audio frame after any ID3v2 tag: the frame count of a
        /// Xing/Info header when there is one, otherwise the bytes at that frame's bit rate.
        /// </summary>
        private static double ReadMp3Seconds(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                long start = 0;
                byte[] head = new byte[10];
                if (stream.Read(head, 0, 10) == 10 && head[0] == 'I' && head[1] == 'D' && head[2] == '3')
                {
                    start = 10 + ((head[6] & 0x7f) << 21 | (head[7] & 0x7f) << 14 | (head[8] & 0x7f) << 7 | (head[9] & 0x7f));
                    if ((head[5] & 0x10) != 0) start += 10;
                }
                stream.Position = Math.Min(start, stream.Length);
                byte[] d = new byte[64 * 1024];
                int n = 0, r;
                while (n < d.Length && (r = stream.Read(d, n, d.Length - n)) > 0) n += r;

                for (int i = 0; i + 4 <= n; i++)
                {
                    if (d[i] != 0xFF || (d[i + 1] & 0xE0) != 0xE0) continue;
                    int version = (d[i + 1] >> 3) & 3;   // 3: MPEG-1, 2: MPEG-2, 0: MPEG-2.5
                    int layer = 4 - ((d[i + 1] >> 1) & 3); // 1, 2 or 3; 4 is reserved
                    int rateIndex = d[i + 2] >> 4;
                    int sampleIndex = (d[i + 2] >> 2) & 3;
                    if (version == 1 || layer == 4 || rateIndex == 0 || rateIndex == 15 || sampleIndex == 3) continue;

                    bool mpeg1 = version == 3;
                    int sampleRate = new[] { 44100, 48000, 32000 }[sampleIndex] >> (mpeg1 ? 0 : version == 2 ? 1 : 2);
                    int kbps = s_Kbps[mpeg1 ? layer - 1 : (layer == 1 ? 3 : 4)][rateIndex];
                    int samplesPerFrame = layer == 1 ? 384 : (layer == 3 && !mpeg1 ? 576 : 1152);

                    bool mono = (d[i + 3] >> 6) == 3;
                    int x = i + 4 + (mpeg1 ? (mono ? 17 : 32) : (mono ? 9 : 17));
                    if (layer == 3 && x + 12 <= n && (Tag(d, x, "Xing") || Tag(d, x, "Info")) && (d[x + 7] & 1) != 0)
                    {
                        long frames = (long)d[x + 8] << 24 | (long)d[x + 9] << 16 | (long)d[x + 10] << 8 | d[x + 11];
                        return (double)frames * samplesPerFrame / sampleRate;
                    }
                    return (stream.Length - start - i) * 8.0 / (kbps * 1000.0);
                }
                return 0;
            }
        }

        private static bool Tag(byte[] d, int at, string tag)
        {
            for (int k = 0; k < tag.Length; k++) if (d[at + k] != tag[k]) return false;
            return true;
        }
    }
}
