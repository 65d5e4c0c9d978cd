using UnityEngine;

/// <summary>
/// Edit-time attributes of an audio item. It connects the player to the AudioSource on the
/// "PlayAtPosition" child.
/// </summary>
public class AudioEnrichmentAttributesManager : EnrichmentAttributesManager
{
    #region variables
    private GameObject _playAtPositionObject;
    #endregion

    #region Property
    /// <summary>
    /// Returns the volume
    /// </summary>
    /// <value>The volume.</value>
    public float Volume
    {
        get
        {
            // Full volume (1) is reported when no audio enrichment is assigned.
            float value = 1.0f;
            if (AudioEnrichment != null)
            {
                value = AudioEnrichment.Volume;
            }            
            return value;
        }
        set
        {
            if (AudioEnrichment != null)
            {
                AudioEnrichment.Volume = value;
            }
        }
    }

    /// <summary>
    /// Returns the Audio Enrichment
    /// </summary>
    /// <value>The audio enrichment.</value>
    public AudioEnrichment AudioEnrichment
    {
        get { return Enrichment as AudioEnrichment; }
    }

    /// <summary>
    /// Returns the audio enrichment player
    /// </summary>
    /// <value>The audio enrichment player.</value>
    public Player_Audio AudioEnrichmentPlayer
    {
        get { return EnrichmentPlayer as Player_Audio; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Inits the specified attributes manager with an Audio Enrichment
    /// </summary>
    /// <param name="roomID">Room I.</param>
    /// <param name="EnrichmentID">Enrichment I.</param>
    public override void InitFromEnrichment(System.Guid roomID, System.Guid EnrichmentID)
    {
        base.InitFromEnrichment(roomID, EnrichmentID);
        // Has to run after the base init, because Enrichment and EnrichmentPlayer are set there.
        InitComponents();
    }

    /// <summary>
    /// Inits the components.
    /// </summary>
    private void InitComponents()
    {
        // find PlayAtPosition game object
        _playAtPositionObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(this.gameObject, "PlayAtPosition");

        if (_playAtPositionObject != null && AudioEnrichmentPlayer != null)
        {
            // Playback goes through the child's AudioSource, so the sound comes from that object's
            // position.
            AudioEnrichmentPlayer.AudioSource = _playAtPositionObject.GetComponent<AudioSource>();
        }
        if(_containerViewModel != null)
        {
            _containerViewModel.UpdateBackground();
        }
        SetAudioSource();
    }

    /// <summary>
    /// Method is called when user clicks change media to open a new audio file in the central file browser
    /// </summary>
    public override void OnChangeMediaClicked()
    {
        OpenFileDialogue(FileBrowser_OnMediaSubmit, FileManager.FileBrowserFilter.ALLAUDIOMEDIAS);
    }


    /// <summary>
    /// Raises the play clicked event
    /// </summary>
    public override void OnPlayClicked()
    {
        Play();
    }

    /// <summary>
    /// Raises the pause clicked event
    /// </summary>
    public override void OnPauseClicked()
    {
        Pause();
    }

    /// <summary>
    /// Raises the show play ctrls clicked event
    /// </summary>
    public override void OnShowPlayCtrlsClicked()
    {
        SwitchShowPlayerControls();
    }

    /// <summary>
    /// Raises the autoplay clicked event
    /// </summary>
    public override void OnAutoplayClicked()
    {
        SwitchAutoPlay();
    }

    /// <summary>
    /// Raises the volume changed clicked event
    /// </summary>
    public override void OnVolumeChangedClicked(float value)
    {
        // The UI value is in percent: 75 is stored as 0.75.
        Volume = value / 100;
    }

    /// <summary>
    /// Handles the Item Selected event from the Editors FileBrowser(s)
    /// </summary>
    private void FileBrowser_OnMediaSubmit(System.Collections.Generic.List<VRMediaItem> items)
    {
        ShowController();
        // Only the first selected item counts, and only when it is a file.
        if (items.Count > 0 && items[0].Type == VRMediaItem.MediaItemType.FILE)
        {
            SetNewAudioSource(items[0].FileItem.FullPath);
        }
    }


    /// <summary>
    /// Sets a new MediaPath and the given source
    /// </summary>
    /// <param name="mediaPath">Media path.</param>
    public void SetNewAudioSource(string mediaPath)
    {
        if (AudioEnrichment != null)
        {
            AudioEnrichment.MediaPath = mediaPath;
            // An empty path keeps the old display name.
            if (string.IsNullOrEmpty(AudioEnrichment.MediaPath) == false)
            {
                AudioEnrichment.Name = System.IO.Path.GetFileNameWithoutExtension(AudioEnrichment.MediaPath);
            }
        }
        SetAudioSource();
    }

    /// <summary>
    /// Sets the audio source of this attributes manager.
    /// </summary>
    private void SetAudioSource()
    {
        if (AudioEnrichment != null && AudioEnrichmentPlayer != null && string.IsNullOrEmpty(AudioEnrichment.MediaPath) == false)
        {
            // Assigning Volume to itself only passes the stored value back through the setter.
            Volume = AudioEnrichment.Volume;
            AudioEnrichmentPlayer.Load();
            // Load is followed right away by Pause, so a new clip never starts playing on its own.
            AudioEnrichmentPlayer.Pause();
        }
    }

    /// <summary>
    /// Plays the assigned audio enrichment
    /// </summary>
    public void Play()
    {
        if (AudioEnrichment != null && string.IsNullOrEmpty(AudioEnrichment.MediaPath) == false)
        {
            // AudioEnrichmentPlayer is not checked for null here, unlike in SetAudioSource.
            AudioEnrichmentPlayer.Play();
        }
    }

    /// <summary>
    /// Pauses the assigned audio enrichment
    /// </summary>
    public void Pause()
    {
        if (AudioEnrichment != null && string.IsNullOrEmpty(AudioEnrichment.MediaPath) == false)
        {
            AudioEnrichmentPlayer.Pause();
        }
    }

    /// <summary>
    /// Switches the autoplay propertiy
    /// </summary>
    public void SwitchAutoPlay()
    {
        if(Enrichment != null)
        {
            Enrichment.IsAutoplay = !Enrichment.IsAutoplay;
        }
    }

    /// <summary>
    /// Switches the showPlayerControls propertiy
    /// </summary>
    public void SwitchShowPlayerControls()
    {
        if (Enrichment != null)
        {
            Enrichment.ShowPlayerControls = !Enrichment.ShowPlayerControls;
        }
    }

    /// <summary>
    /// MonoBehaviours Update()
    /// </summary>
    private void Update()
    {
        // update position always to center
        if (AudioEnrichment != null && _playAtPositionObject != null && AudioEnrichment.PlayAtCenter)
        {
            _playAtPositionObject.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
        }
    }
    #endregion
}
