using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Editor-side attributes manager for a video content element: applies volume, transparency,
/// autoplay and controls settings to the enrichment and drives the MPMP player and its plane.
/// </summary>
public class VideoEnrichmentAttributesManager : EnrichmentAttributesManager
{
    // The renderer of our plane
    private Renderer _videoPlaneRenderer = null;
    // The controls of our player
    private EnrichmentControlsManager _videoControls = null;
    // Store the original scale information for resetting
    private Vector3 _origScale = Vector3.zero;
    /// <summary>
    /// Stays zero in this class. Update treats a local scale equal to it as the signal to apply the
    /// real scale once the player is ready.
    /// </summary>
    private Vector3 _resetScale = Vector3.zero;

    // ---------------------------------------------------------------
    // Getters & Setters
    // ---------------------------------------------------------------
    public float Volume
    {
        get
        {
            // Without a video enrichment, full volume is reported so UI sliders show a sane
            // default.
            float result = 1.0f;
            if (VideoEnrichment != null)
            {
                result = VideoEnrichment.Volume;
            }
            return result;
        }
        set
        {
            if (VideoEnrichment != null)
            {
                VideoEnrichment.Volume = value;
            }
        }
    }

    /// <summary>
    /// Returns the VideoEnrichment.
    /// </summary>
    public MPMPVideoPlayerEnrichment VideoEnrichment
    {
        get { return Enrichment as MPMPVideoPlayerEnrichment; }
    }

    /// <summary>
    /// Returns the EnrichmentPlayer.
    /// </summary>
    public Player_MPMPVideoPlayer VideoEnrichmentPlayer
    {
        get { return EnrichmentPlayer as Player_MPMPVideoPlayer; }
    }


    /// <summary>
    /// Initializes from the given enrichment and sets up the components.
    /// </summary>
    /// <param name="roomID">The roomID.</param>
    /// <param name="EnrichmentID">The EnrichmentID.</param>
    public override void InitFromEnrichment(Guid roomID, Guid EnrichmentID)
    {
        base.InitFromEnrichment(roomID, EnrichmentID);

        // With neither autoplay nor player controls there would be no way to start the video, so
        // autoplay is switched on.
        if (!Enrichment.IsAutoplay && !Enrichment.ShowPlayerControls)
        {
            // Force Enrichment to autoplay
            Enrichment.IsAutoplay = true;
        }

        InitComponents();
    }

    /// <summary>
    /// Initiates all the important components.
    /// </summary>
    private void InitComponents()
    {
        GameObject contentPlane = Singleton<GUIHelper>.Instance.FindInactiveObject(this.gameObject, "ImagePlane", false);

        if (contentPlane)
        {
            _videoPlaneRenderer = contentPlane.GetComponent<Renderer>();

            // Store the original scale
            _origScale = this.gameObject.transform.localScale;

            // Modify transparency
            Material material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(contentPlane);
            if (VideoEnrichment != null && material != null)
            {
                // Only the alpha channel is replaced; the material's RGB tint is kept.
                Color col = material.GetColor("_Color");
                col.a = VideoEnrichment.Transparency;
                material.SetColor("_Color", col);
            }

            SetCanvas(contentPlane);
        }

        // The ternary skips the enrichment lookup when there is no container view model.
        ContainerEnrichment containerEnrichment = _containerViewModel != null ? Singleton<Experience>.Instance.GetEnrichment(_containerViewModel.ContainerID) as ContainerEnrichment : null;
        if (_containerViewModel != null && containerEnrichment != null)
        {
            // Force container to resize to normal scale
            _containerViewModel.SetScale(_resetScale, true);

            // Set container background color and transparency
            _containerViewModel.ChangeBackgroundColorValue(containerEnrichment.BackgroundColor);
            _containerViewModel.ChangeBackgroundTransparentValue(containerEnrichment.BackgroundTransparency);
        }

        // Set material and trigger media load (if available)
        SetMaterialAndLoadMedia();

        // Init controls of the enrichment
        _videoControls = EnrichmentControlsManager.GetManagerFromGameObject(Singleton<GUIHelper>.Instance.GetChildFromGameObject(this.gameObject, "Ctrls_EnrichmentInteraction"));
        if (_videoControls != null)
        {
            // Pass our player states to the controls manager
            _videoControls.VideoPlayer = EnrichmentPlayer as IVideoPlayer;
            // The controls never start playback on their own; only the enrichment's autoplay
            // setting does.
            _videoControls.IsAutoplay = false;
            _videoControls.Activate();
        }
    }

    #region Clicked Callbacks in the attributes list

    /// <summary>
    /// Triggered if the user clicks on "ChangeMedia".
    /// </summary>
    public override void OnChangeMediaClicked()
    {
        OpenFileDialogue(FileBrowser_OnMediaSubmit, FileManager.FileBrowserFilter.VIDEOONLY);
    }

    /// <summary>
    /// Triggered if the user clicked "Play".
    /// </summary>
    public override void OnPlayClicked()
    {
        PlayVideo();
    }

    /// <summary>
    /// Triggered if the user clicked "Pause".
    /// </summary>
    public override void OnPauseClicked()
    {
        PauseVideo();
    }

    /// <summary>
    /// Triggered if the user clicked "Player controls".
    /// </summary>
    public override void OnShowPlayCtrlsClicked()
    {
        SwitchShowPlayerControls();
    }

    /// <summary>
    /// Triggered if the user clicked "Autoplay".
    /// </summary>
    public override void OnAutoplayClicked()
    {
        SwitchAutoPlay();
    }

    /// <summary>
    /// Triggered if the user adjusted the slider that holds the volume data.
    /// </summary>
    /// <param name="value">The new volume.</param>
    public override void OnVolumeChangedClicked(float value)
    {
        // The slider runs 0-100 while the enrichment stores 0-1, e.g. 75 becomes 0.75.
        Volume = value / 100.0f;
    }

    /// <summary>
    /// Triggered if the user adjusted the slider that holds the transparent data.
    /// </summary>
    /// <param name="value">The new transparency.</param>
    public override void OnTransparentValueChangedClicked(float value)
    {
        // The value goes into alpha unscaled, so this slider must already deliver 0-1, unlike the
        // volume slider.
        GameObject contentPlane = Singleton<GUIHelper>.Instance.FindInactiveObject(this.gameObject, "ImagePlane", false);

        if (contentPlane)
        {   // Modify transparency
            Material material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(contentPlane);
            if (material != null)
            {
                Color col = material.GetColor("_Color");
                col.a = value;
                material.SetColor("_Color", col);
            }
        }

        if (VideoEnrichment != null)
        {
            VideoEnrichment.Transparency = value;
        }
    }

    #endregion

    #region File handling

    /// <summary>
    /// Will be triggered if the user selected a media.
    /// We only have one media so we can use the zero position to get the media.
    /// </summary>
    /// <param name="items"></param>
    private void FileBrowser_OnMediaSubmit(List<VRMediaItem> items)
    {
        // The controller is restored even when the dialog returns nothing usable.
        ShowController();

        // Only the first item counts and only if it is a file. An empty list leaves the current
        // video untouched.
        if (items.Count > 0 && items[0].Type == VRMediaItem.MediaItemType.FILE)
        {
            SetNewVideo(items[0].FileItem);
        }
    }

    /// <summary>
    /// Sets the media path and loads the media.
    /// </summary>
    /// <param name="mediaFile"></param>
    public void SetNewVideo(VRMediaFile mediaFile)
    {
        // Non-video files are ignored, so name and path stay as they were.
        if (mediaFile.MediaType == MediaType.Video)
        {
            if (VideoEnrichment != null)
            {
                // Change enrichment media path
                VideoEnrichment.MediaPath = mediaFile.FullPath;
                // Only background media take the file's canvas mode; all other elements are forced
                // flat.
                if (VideoEnrichment.IsBackgroundMedia)
                {
                    VideoEnrichment.CanvasMode = mediaFile.MediaCanvasMode;
                }
                else
                {
                    VideoEnrichment.CanvasMode = MediaCanvasMode.Flat;
                }
                VideoEnrichment.CameraMode = mediaFile.MediaCameraMode;
            }

            if (Enrichment != null)
            {
                Enrichment.Name = mediaFile.Name;
            }

            // Changed new media, reload the content
            SetMaterialAndLoadMedia();
            // Collapses to the reset scale so Update reapplies the proper scale once the new media
            // has loaded.
            SetScale(_resetScale, false);
        }
    }
    #endregion

    #region Player functions

    /// <summary>
    /// Play.
    /// </summary>
    public void PlayVideo()
    {
        // Play is only sent when not already playing, which avoids restarting the player.
        if (VideoEnrichmentPlayer != null && VideoEnrichmentPlayer.CurrentPlayState != PlayMachine.PlayState.Playing)
        {
            VideoEnrichmentPlayer.Play();
        }
    }

    /// <summary>
    /// Pause.
    /// </summary>
    public void PauseVideo()
    {
        if (VideoEnrichmentPlayer != null && VideoEnrichmentPlayer.CurrentPlayState == PlayMachine.PlayState.Playing)
        {
            VideoEnrichmentPlayer.Pause();
        }
    }

    #endregion

    /// <summary>
    /// Set the material and load the media (if available).
    /// </summary>
    private void SetMaterialAndLoadMedia()
    {
        // An empty media path hides the plane instead of loading; a player and a video enrichment
        // are also required.
        if (VideoEnrichmentPlayer != null && VideoEnrichment != null && !string.IsNullOrEmpty(VideoEnrichment.MediaPath))
        {
            if (_videoPlaneRenderer)
            {
                // Make sure the plane is active
                _videoPlaneRenderer.gameObject.SetActive(true);

                // Tell our player the material component
                VideoEnrichmentPlayer.Material = _videoPlaneRenderer.material;

                // Load the media
                VideoEnrichmentPlayer.Load();
            }
        }
        else
        {
            if (_videoPlaneRenderer)
            {   // No media path available, do not show the plane
                _videoPlaneRenderer.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches the Autoplay state.
    /// </summary>
    public void SwitchAutoPlay()
    {
        Enrichment.IsAutoplay = !Enrichment.IsAutoplay;
    }

    /// <summary>
    /// Switches the player controls state.
    /// </summary>
    public void SwitchShowPlayerControls()
    {
        Enrichment.ShowPlayerControls = !Enrichment.ShowPlayerControls;
    }

    /// <summary>
    /// Runs each frame but only acts while the scale sits at the reset value and the player is
    /// loaded and not switching state.
    /// </summary>
    private void Update()
    {
        if ((VideoEnrichmentPlayer != null) && (VideoEnrichmentPlayer.CurrentPlayState != PlayMachine.PlayState.Unloaded) && (VideoEnrichmentPlayer.CurrentPlayState != PlayMachine.PlayState.ChangingState))
        {
            if (this.gameObject.transform.localScale == _resetScale)
            {
                // A saved scale that is zero or equal to the original means "unchanged", so the
                // original is applied with false. Any other saved scale is applied with true.
                if ((Enrichment.Scale == _resetScale) || (Enrichment.Scale == _origScale))
                {
                    SetScale(_origScale, false);
                }
                else
                {
                    SetScale(Enrichment.Scale, true);
                }
                // Recomputed after every scale change made here.
                UpdateSize();
            }
        }
    }
}
