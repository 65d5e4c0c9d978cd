// Stand-in for the MPMP media player plug-in (monoflow.MPMP): holds play state, reads the file's length with ffprobe and plays it on the frame clock, firing its callbacks when due; decodes nothing, so the video texture stays null.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace monoflow
{
    /// <summary>
    /// Load is answered on a later frame, from Update: a file whose length ffprobe reads fires
    /// OnLoaded (and then plays, firing OnPlay, when autoPlay is set); a missing or unreadable file
    /// fires OnError. Play, Pause and Stop act on loaded media only and fire OnPlay, OnPause and
    /// OnStop at once. While playing and not seeking, the seek position advances by Time.deltaTime;
    /// at the length it stops there, neither playing nor paused, and fires OnPlaybackCompleted.
    /// SeekTo sets the position within the length.
    /// </summary>
    public class MPMP : MonoBehaviour
    {
        private enum LoadState { None, Pending, Loaded, Failed }

        public bool autoPlay;
        public float volume = 1f;

        public Action<MPMP> OnLoaded;
        public Action<MPMP> OnPlay;
        public Action<MPMP> OnPause;
        public Action<MPMP> OnStop;
        public Action<MPMP> OnError;
        public Action<MPMP> OnPlaybackCompleted;

        private string _path;
        private LoadState _loadState;
        private bool _playing;
        private bool _paused;
        private bool _seeking;
        private float _seek;
        private float _duration;
        private Material _videoMaterial;

        public void Load(string path)
        {
            _path = path;
            _loadState = LoadState.Pending;
            _playing = false;
            _paused = false;
            _seek = 0f;
            _duration = 0f;
        }

        public void Play()
        {
            if (_loadState != LoadState.Loaded) return;
            _playing = true;
            _paused = false;
            Raise(OnPlay);
        }

        public void Pause()
        {
            if (_loadState != LoadState.Loaded) return;
            _playing = false;
            _paused = true;
            Raise(OnPause);
        }

        public void Stop()
        {
            if (_loadState != LoadState.Loaded) return;
            _playing = false;
            _paused = false;
            _seek = 0f;
            Raise(OnStop);
        }

        /// <summary>Seconds from the start; below 0 counts as 0, past the length (once loaded) as the length.</summary>
        public void SeekTo(float seconds)
        {
            _seek = Math.Max(0f, _duration > 0f ? Math.Min(seconds, _duration) : seconds);
        }

        /// <summary>The position in seconds; src passes false, and the flag changes nothing here.</summary>
        public float GetSeek(bool flag)
        {
            return _seek;
        }

        /// <summary>The loaded file's length in seconds; 0 until it has loaded.</summary>
        public float GetDuration()
        {
            return _duration;
        }

        public void SetSeeking(bool seeking)
        {
            _seeking = seeking;
        }

        public bool IsPlaying()
        {
            return _playing;
        }

        public bool IsPaused()
        {
            return _paused;
        }

        public Material GetVideoMaterial()
        {
            return _videoMaterial;
        }

        /// <summary>Keeps the material; src passes false, and the flag changes nothing here.</summary>
        public void SetVideoMaterial(Material material, bool flag)
        {
            _videoMaterial = material;
        }

        public Texture2D GetVideoTexture()
        {
            return null;
        }

        private void Update()
        {
            if (_playing && !_seeking)
            {
                _seek = Math.Min(_seek + Time.deltaTime, _duration);
                if (_seek >= _duration)
                {
                    _playing = false;
                    Raise(OnPlaybackCompleted);
                }
            }

            if (_loadState == LoadState.Pending)
            {
                _duration = ReadDuration(_path);
                if (_duration > 0f)
                {
                    _loadState = LoadState.Loaded;
                    Raise(OnLoaded);
                    if (autoPlay && _loadState == LoadState.Loaded) Play();
                }
                else
                {
                    _loadState = LoadState.Failed;
                    Raise(OnError);
                }
            }
        }

        /// <summary>The file's length as ffprobe reads it, or 0 for a missing file or one it can't read.</summary>
        private static float ReadDuration(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return 0f;
            ProcessStartInfo startInfo = new ProcessStartInfo("ffprobe");
            foreach (string arg in new[] { "-v", "error", "-show_entries", "format=duration", "-of", "default=noprint_wrappers=1:nokey=1", path })
            {
                startInfo.ArgumentList.Add(arg);
            }
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            using (Process process = Process.Start(startInfo))
            {
                // The error text is read and dropped as it comes, so a full pipe never stalls ffprobe.
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                float seconds;
                if (process.ExitCode != 0 || !float.TryParse(output.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) return 0f;
                return Math.Max(0f, seconds);
            }
        }

        private void Raise(Action<MPMP> callback)
        {
            if (callback != null) callback(this);
        }
    }
}
