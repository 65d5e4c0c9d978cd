// Stand-in for the MPMP media player plug-in (monoflow.MPMP): holds play state and fires its callbacks when calls make them due; decodes nothing, so the duration stays 0, the video texture null, and playback never completes on its own.
using System;
using System.IO;
using UnityEngine;

namespace monoflow
{
    /// <summary>
    /// Load is answered on a later frame, from Update: an existing file fires OnLoaded (and then
    /// plays, firing OnPlay, when autoPlay is set); a missing file fires OnError. Play, Pause and
    /// Stop act on loaded media only and fire OnPlay, OnPause and OnStop at once. While playing and
    /// not seeking, the seek position advances by Time.deltaTime; SeekTo sets it.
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
        private Material _videoMaterial;

        public void Load(string path)
        {
            _path = path;
            _loadState = LoadState.Pending;
            _playing = false;
            _paused = false;
            _seek = 0f;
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

        /// <summary>Seconds from the start; below 0 counts as 0.</summary>
        public void SeekTo(float seconds)
        {
            _seek = Math.Max(0f, seconds);
        }

        /// <summary>The position in seconds; src passes false, and the flag changes nothing here.</summary>
        public float GetSeek(bool flag)
        {
            return _seek;
        }

        public float GetDuration()
        {
            return 0f;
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
            if (_playing && !_seeking) _seek += Time.deltaTime;

            if (_loadState == LoadState.Pending)
            {
                if (!string.IsNullOrEmpty(_path) && File.Exists(_path))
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

        private void Raise(Action<MPMP> callback)
        {
            if (callback != null) callback(this);
        }
    }
}
