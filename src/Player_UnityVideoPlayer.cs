/*
 * Plays media through Unity's VideoPlayer for a Player_Enrichment. The VideoPlayer and an
 * AudioSource are found or added on this GameObject on first use. The VideoPlayer's prepare,
 * start, seek, end and error events are routed to the base callbacks OnLoaded, OnPlaying, OnSeeked
 * and OnError. LoadIntern sets the URL and calls Prepare, while PauseIntern and StopIntern report
 * their result right away. Update keeps the volume and the clip's source duration in step and
 * drives looping through the _IsLooping flag, which is set at the end of the media and cleared
 * when playback starts again.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Player that implements Unity's intern VideoPlayer
/// </summary>
public class Player_UnityVideoPlayer : Player_Enrichment, IVideoPlayer {
    
    private UnityEngine.Video.VideoPlayer _internalPlayerInstance;
    private Material _internalMaterial;
    private RenderTexture _internalRenderTexture;
    private Renderer _internalMaterialRenderer;

    private AudioSource _audioSource;

    public MPMPVideoPlayerEnrichment VideoPlayerEnrichmentProps => Enrichment as MPMPVideoPlayerEnrichment;

    /// <summary>
    /// The target renderer's material is returned whenever the VideoPlayer has one; otherwise the
    /// stored material is returned.
    /// </summary>
    public Material Material
    {
        get
        {
            if (_internalPlayerInstance != null && _internalPlayerInstance.targetMaterialRenderer != null)
                return _internalPlayerInstance.targetMaterialRenderer.material;
            return _internalMaterial;
        }
        set
        {
            _internalMaterial = value;
        }
    }

    /// <summary>
    /// Assigning switches the VideoPlayer to render-texture output; a later MaterialRenderer
    /// assignment switches it to material override.
    /// </summary>
    public RenderTexture RenderTexture
    {
        set
        {
            _internalRenderTexture = value;
            if(GetVideoPlayerInstance() != null)
            {
                _internalPlayerInstance.renderMode = global::UnityEngine.Video.VideoRenderMode.RenderTexture;
                _internalPlayerInstance.targetTexture = _internalRenderTexture;
            }
        }
    }

   /// <summary>
   /// Output goes to the renderer's "_MainTex" property.
   /// </summary>
   public Renderer MaterialRenderer
    {
        set
        {
            _internalMaterialRenderer = value;
            if (GetVideoPlayerInstance() != null)
            {
                _internalPlayerInstance.renderMode = global::UnityEngine.Video.VideoRenderMode.MaterialOverride;
                _internalPlayerInstance.targetMaterialRenderer = _internalMaterialRenderer;
                _internalPlayerInstance.targetMaterialProperty = "_MainTex";
                
            }
        }
    }

    public override double ActualPosition
    {
        get
        {
            double result = 0;
            if (GetVideoPlayerInstance() != null)
            {
                result = _internalPlayerInstance.time;
            }
            return result;
        }
    }

    /// <summary>
    /// Length in seconds from frame count and frame rate; for example, 300 frames at 30 fps give
    /// 10.
    /// </summary>
    private double InternalDuration
    {
        get
        {
            double result = 0;
            if (GetVideoPlayerInstance() != null)
            {
                result = _internalPlayerInstance.frameCount / _internalPlayerInstance.frameRate;
            }
            return result;
        }
    }

    /// <summary>
    /// Set when the end is reached with looping on. While it is set, Update rewinds to 0 every
    /// frame and seek completion restarts playback, until the started event clears it.
    /// </summary>
    private bool _IsLooping = false;

    private void Update() {
        base.Update();
        
        if (GetVideoPlayerInstance() != null) {
            UpdateVolumeIntern();

            double duration = this.InternalDuration;
            // The clip changes only when a positive duration differs from it; an empty clip is
            // replaced, otherwise only its source duration is updated.
            if (duration > 0 && Enrichment != null && Enrichment.Clip.SourceDuration != duration) {
                if (Enrichment.Clip.IsEmpty())
                    Enrichment.Clip = new Clip(duration, 0);
                else
                    Enrichment.Clip.SourceDuration = duration;
            }
            
            // Setting time to 0 starts a seek; OnSeekCompleted then calls Play because the flag is
            // still set.
            if (_IsLooping)
            {
                Debug.Log("UnityPlayer::Update(Seek())");  
                _internalPlayerInstance.time = 0;
            }
        }
    }

    public void InitVideoPlayer() {
        // `this == null` uses Unity's check for a destroyed component.
        if (this == null || gameObject == null)
            return;

        // Existing components are reused before new ones are added.
        if (_audioSource == null)
            _audioSource = gameObject.GetComponent<AudioSource>();
        if (_audioSource == null)
            _audioSource = gameObject.AddComponent<AudioSource>();

        if (_internalPlayerInstance == null)
            _internalPlayerInstance = gameObject.GetComponent<UnityEngine.Video.VideoPlayer>();
        if (_internalPlayerInstance == null)
            _internalPlayerInstance = gameObject.AddComponent<UnityEngine.Video.VideoPlayer>();

        // Playback waits for PlayIntern instead of starting when the component wakes.
        _internalPlayerInstance.playOnAwake = false;
        // Handlers are added on each call of this method; GetVideoPlayerInstance calls it only
        // while no instance is stored.
        _internalPlayerInstance.prepareCompleted += OnPrepared;
        _internalPlayerInstance.started += OnPlaying;
        _internalPlayerInstance.seekCompleted += OnSeekCompleted;
        _internalPlayerInstance.loopPointReached += OnFinished;
        _internalPlayerInstance.errorReceived += OnError;
    }

    public UnityEngine.Video.VideoPlayer GetVideoPlayerInstance() {
        if (_internalPlayerInstance == null)
            InitVideoPlayer();
        return _internalPlayerInstance;
    }

    /// <summary>
    /// Both texture getters return null until a VideoPlayer exists and do not create one;
    /// GetTexture2D also returns null when the texture is not a Texture2D.
    /// </summary>
    public Texture GetTexture() {
        if (_internalPlayerInstance)
        {
            return _internalPlayerInstance.texture;
        }
        return null;
    }

    public Texture2D GetTexture2D()
    {
        if (_internalPlayerInstance)
        {
            return _internalPlayerInstance.texture as Texture2D;
        }
        return null;
    }

    /// <summary>
    /// The load completes asynchronously: Prepare raises prepareCompleted, handled by OnPrepared,
    /// which calls OnLoaded. Sorting is registered even when no instance or enrichment exists.
    /// </summary>
    public override void LoadIntern() {
        if (GetVideoPlayerInstance() != null && Enrichment != null) {
            var mediaPath = VideoPlayerEnrichmentProps.MediaPath;
            
            PrepareUnityPlayer(mediaPath);
        }
        SetRendererSortingOrder();
    }

    public override void SetRendererSortingOrder()
    {
        var enrichmentHolder = GameObject.Find(EnrichmentGuid.ToString());
        if (enrichmentHolder != null)
        {
            SetContainerRendererSortingOrder(enrichmentHolder);
            var playerElement = new SortingManagerElement
            {
                ElementId = EnrichmentGuid,
                ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID,
                ElementGameObject = enrichmentHolder
            };
            playerElement.AddSubElement(new SortingManagerSubElement((Singleton<GUIHelper>.Instance.GetChildFromGameObject(enrichmentHolder, "ImagePlane")), 1));

            var controllerElement = PrepareControllerSortingManagerElement(enrichmentHolder);
            controllerElement.ElementId = playerElement.ElementId;
            controllerElement.ParentId = playerElement.ParentId;

            Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(playerElement, controllerElement);
        }
    }

    public override void PlayIntern() {
        if (GetVideoPlayerInstance() != null) {
            // When it is already playing, no new start is requested, so playing is reported
            // directly.
            if (!_internalPlayerInstance.isPlaying)
            {
                _internalPlayerInstance.Play();
            }
            else
            {
                OnPlaying();
            }
        }
    }

    public override void PauseIntern() {
        if (GetVideoPlayerInstance() != null) {
            if (_internalPlayerInstance.isPlaying)
            {
                _internalPlayerInstance.Pause();
            }
            // Paused is reported at once, even when the player was not playing.
            OnPaused();
        }
    }

    public override void StopIntern() {
        if (GetVideoPlayerInstance() != null) {
            _internalPlayerInstance.Stop();
        }
        // Stopped is reported even without a VideoPlayer.
        OnStopped();
    }

    public override void SeekIntern(double position) {
        if (GetVideoPlayerInstance() != null) {
            // Setting time starts an asynchronous seek that ends in the seekCompleted event
            // handled by OnSeekCompleted.
            _internalPlayerInstance.time = position;
        }
    }

    public override void UpdateVolumeIntern() {
        if (GetVideoPlayerInstance() != null) {
            // Audio is muted while a load or seek is pending. Otherwise the volume is
            // InitialVolume times the enrichment volume (for example 0.8 × 0.5 = 0.4), applied to
            // audio track 0 and to the AudioSource.
            if (CurrentPlayState == PlayMachine.PlayState.ChangingState && 
                (CurrentChangingState == PlayMachine.ChangingState.Load || CurrentChangingState == PlayMachine.ChangingState.Seek))
            {
                _internalPlayerInstance.SetDirectAudioVolume(0, 0.0f);
                _audioSource.volume = 0.0f;
            } 
            else 
            {
                if (VideoPlayerEnrichmentProps != null) {
                    _internalPlayerInstance.SetDirectAudioVolume(0, InitialVolume * VideoPlayerEnrichmentProps.Volume);
                    _audioSource.volume = InitialVolume * VideoPlayerEnrichmentProps.Volume;
                }
            }
        }
    }

    /// <summary>
    /// Prepare runs asynchronously, and its completion raises prepareCompleted.
    /// </summary>
    private void PrepareUnityPlayer(string url) {
        _internalPlayerInstance.url = url;
        _internalPlayerInstance.Prepare();
    }

    IEnumerator LoadVideoFromURL(string url) {
        UnityWebRequest loader = UnityWebRequest.Get(url);
        yield return loader.SendWebRequest();

        // Save video to temp file
        string tempPath = Path.Combine(Application.persistentDataPath, "tempVideo.mp4");
        byte[] byteArray = loader.downloadHandler.data;
        File.WriteAllBytes(tempPath, byteArray);

        // Load video from local resources
        PrepareUnityPlayer(tempPath);

        yield return null;
    }

    // Called when the video file is ready for playback to occur.
    private void OnPrepared(UnityEngine.Video.VideoPlayer videoPlayer) {
        Debug.Log("UnityPlayer::OnPrepared(URL: " + _internalPlayerInstance.url + ")");

        // When a render texture is set, it is resized to the decoded texture's size and the image
        // is stretched to fill it.
        if (GetVideoPlayerInstance() != null
            && _internalRenderTexture != null
            && _internalPlayerInstance.texture != null) {
            _internalPlayerInstance.aspectRatio = UnityEngine.Video.VideoAspectRatio.Stretch;
            _internalRenderTexture.width = _internalPlayerInstance.texture.width;
            _internalRenderTexture.height = _internalPlayerInstance.texture.height;
        }
        
        OnLoaded();
    }

    // Called by the VideoPlayer when playback has started.
    private void OnPlaying(UnityEngine.Video.VideoPlayer videoPlayer) {
        Debug.Log("UnityPlayer::OnPlaying(URL: " + _internalPlayerInstance.url + ")");

        if(_IsLooping)
        {
            Debug.Log("UnityPlayer::OnPlaying(isLooping = false)");
            _IsLooping = false;
        }
        // Starts during a pending load, or with no pending change such as a loop restart, are not
        // reported.
        if (CurrentPlayState == PlayMachine.PlayState.ChangingState 
            && CurrentChangingState != PlayMachine.ChangingState.Load) {
            OnPlaying();
        }
    }

    // Called by the VideoPlayer when seeking has finished. 
    private void OnSeekCompleted(UnityEngine.Video.VideoPlayer videoPlayer) {
        Debug.Log("UnityPlayer::OnSeekCompleted(URL: " + _internalPlayerInstance.url + ")");

        // A seek that belongs to a loop restart resumes playback instead of reporting OnSeeked.
        if (!_IsLooping)
            OnSeeked();
        else
        {
            Debug.Log("UnityPlayer::OnSeekCompleted(Play())");
            _internalPlayerInstance.Play();
        }
    }

    // Called by the VideoPlayer when playback is completed.
    private void OnFinished(UnityEngine.Video.VideoPlayer videoPlayer) {
        Debug.Log("UnityPlayer::OnFinished(URL: " + _internalPlayerInstance.url + ")");

        // Without looping, nothing is reported here.
        if (IsLoop())
        {
            Debug.Log("UnityPlayer::OnFinished(isLooping = true)");
            _IsLooping = true;
        }   
    }

    private void OnError(UnityEngine.Video.VideoPlayer videoPlayer, string message) {
        Debug.Log("UnityPlayer::OnError: " + message + " (URL: " + _internalPlayerInstance.url + ")");
        // Passes the failure to the base OnError overload that takes no arguments.
        OnError();
    }
}
