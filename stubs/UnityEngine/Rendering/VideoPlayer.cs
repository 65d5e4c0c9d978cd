// Stand-in for UnityEngine.Video.VideoPlayer, VideoClip, VideoRenderMode and VideoAspectRatio (engine video component): holds its state and fires prepareCompleted, started, seekCompleted, loopPointReached and errorReceived on the frame step after the calls make them due; decodes nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }

    /// <summary>A video clip imported with the scene: the stand-in keeps no frames, so its length is set, not read from them.</summary>
    public sealed class VideoClip : Object
    {
        public double length { get; set; }
    }

    /// <summary>
    /// The engine's VideoPlayer is a Behaviour; the stand-in's is a MonoBehaviour so that the frame step
    /// runs its Update, which completes preparations and seeks, starts playback and advances the time.
    /// </summary>
    public sealed class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        enum PlayState { Stopped, Playing, Paused }

        string m_Url = "";
        VideoClip m_Clip;
        bool m_PlayOnAwake = true;
        bool m_IsLooping;
        VideoRenderMode m_RenderMode = VideoRenderMode.CameraFarPlane;
        VideoAspectRatio m_AspectRatio = VideoAspectRatio.FitHorizontally;
        RenderTexture m_TargetTexture;
        Renderer m_TargetMaterialRenderer;
        string m_TargetMaterialProperty = "_MainTex";
        readonly Dictionary<ushort, float> m_DirectAudioVolumes = new Dictionary<ushort, float>();

        PlayState m_State = PlayState.Stopped;
        bool m_Prepared;
        bool m_Preparing;
        bool m_SeekPending;
        bool m_StartPending;
        double m_Time;
        // The url's frame count and rate come from decoding it, which the stand-in does not do: they stay
        // 0, so its length is unknown and playback never reaches an end; a clip plays to its length.
#pragma warning disable CS0649
        internal ulong m_FrameCount;
        internal float m_FrameRate;
#pragma warning restore CS0649

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        /// <summary>The file or address to play; a new one drops the current preparation, as a new source does in the engine.</summary>
        public string url
        {
            get { return m_Url; }
            set
            {
                string url = value ?? "";
                if (url == m_Url) return;
                m_Url = url;
                Release();
            }
        }
        /// <summary>The clip to play when no url is set.</summary>
        public VideoClip clip { get { return m_Clip; } set { m_Clip = value; Release(); } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool isLooping { get { return m_IsLooping; } set { m_IsLooping = value; } }
        public VideoRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public VideoAspectRatio aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public Renderer targetMaterialRenderer { get { return m_TargetMaterialRenderer; } set { m_TargetMaterialRenderer = value; } }
        public string targetMaterialProperty { get { return m_TargetMaterialProperty; } set { m_TargetMaterialProperty = value; } }

        public bool isPlaying { get { return m_State == PlayState.Playing; } }
        /// <summary>True: a file source can be sought.</summary>
        public bool canSetTime { get { return true; } }
        public ulong frameCount { get { return m_FrameCount; } }
        public float frameRate { get { return m_FrameRate; } }

        /// <summary>The texture the video goes into once prepared: the target texture in RenderTexture mode; none otherwise, as nothing is decoded.</summary>
        public Texture texture { get { return m_Prepared && m_RenderMode == VideoRenderMode.RenderTexture ? m_TargetTexture : null; } }

        /// <summary>The playback position in seconds. Setting it starts a seek that seekCompleted ends, once the video is prepared.</summary>
        public double time
        {
            get { return m_Time; }
            set
            {
                double length = Length;
                m_Time = Math.Max(0.0, length > 0.0 ? Math.Min(value, length) : value);
                m_SeekPending = true;
            }
        }

        double Length { get { return m_Url.Length == 0 && m_Clip != null ? m_Clip.length : m_FrameRate > 0f ? m_FrameCount / m_FrameRate : 0.0; } }

        /// <summary>Starts preparing the source; prepareCompleted (or errorReceived) follows on the next frame step.</summary>
        public void Prepare() { m_Preparing = true; }

        /// <summary>Starts playback, preparing first if needed; started follows on a frame step. Nothing happens while already playing.</summary>
        public void Play()
        {
            if (m_State == PlayState.Playing) return;
            double length = Length;
            if (length > 0.0 && m_Time >= length) m_Time = 0.0;
            m_State = PlayState.Playing;
            m_StartPending = true;
            if (!m_Prepared) m_Preparing = true;
        }

        /// <summary>Holds playback at the current time, preparing first if needed.</summary>
        public void Pause()
        {
            m_State = PlayState.Paused;
            m_StartPending = false;
            if (!m_Prepared) m_Preparing = true;
        }

        /// <summary>Stops playback, sets the time back to 0 and drops the preparation.</summary>
        public void Stop() { Release(); }

        public void SetDirectAudioVolume(ushort trackIndex, float volume) { m_DirectAudioVolumes[trackIndex] = Mathf.Clamp01(volume); }

        void Release()
        {
            m_State = PlayState.Stopped;
            m_Prepared = false;
            m_Preparing = false;
            m_StartPending = false;
            m_SeekPending = false;
            m_Time = 0.0;
        }

        void OnEnable()
        {
            if (m_PlayOnAwake && (m_Url.Length > 0 || m_Clip != null)) Play();
        }

        void OnDisable() { Release(); }

        void Update()
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                string error = SourceError();
                if (error != null)
                {
                    Release();
                    Debug.LogError("VideoPlayer: " + error);
                    if (errorReceived != null)
                    {
                        try { errorReceived(this, error); } catch (Exception e) { Engine.Report(e); }
                    }
                    return;
                }
                m_Prepared = true;
                Raise(prepareCompleted);
            }
            if (!m_Prepared) return;
            if (m_SeekPending)
            {
                m_SeekPending = false;
                Raise(seekCompleted);
            }
            if (m_State != PlayState.Playing) return;
            if (m_StartPending)
            {
                m_StartPending = false;
                Raise(started);
                return;
            }
            m_Time += Time.deltaTime;
            double length = Length;
            if (length <= 0.0 || m_Time < length) return;
            if (m_IsLooping) m_Time = 0.0;
            else
            {
                m_Time = length;
                m_State = PlayState.Paused;
            }
            Raise(loopPointReached);
        }

        void Raise(EventHandler handler)
        {
            if (handler == null) return;
            try { handler(this); } catch (Exception e) { Engine.Report(e); }
        }

        /// <summary>Why the source cannot be opened, or null: a clip, or a url naming an existing local file (a path or a file:// address).</summary>
        string SourceError()
        {
            if (m_Url.Length == 0) return m_Clip != null ? null : "No url is set.";
            string path;
            Uri uri;
            if (!Path.IsPathRooted(m_Url) && Uri.TryCreate(m_Url, UriKind.Absolute, out uri))
            {
                if (!uri.IsFile) return "Cannot open " + m_Url + ": only local files are read.";
                path = uri.LocalPath;
            }
            else path = Path.GetFullPath(m_Url);
            if (!File.Exists(path)) return "Cannot read file " + path + ".";
            return null;
        }
    }
}
