/*
 * Binds a picture enrichment to its prefab. After the base initialisation it finds the ImagePlane
 * child, applies the stored transparency to its material, sets the container's scale to zero and
 * hands the plane's material to the picture player to load the media path. A file-browser callback
 * feeds the first chosen file into SetNewPicture, which rewrites the enrichment's media path,
 * canvas mode, camera mode and name, then reloads. Update waits until the player has left the
 * Unloaded and ChangingState states while the object is still at zero scale, then restores a scale
 * and calls UpdateSize.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using monoflow;
using System.Collections.Generic;

/// <summary>
/// AttributesManager for Picture Enrichments
/// </summary>
public class PictureEnrichmentAttributesManager : EnrichmentAttributesManager
{
    /// <summary>
    /// Renderer of the ImagePlane child, cached by InitComponents; while it is null,
    /// SetMaterialAndLoadMedia never loads media.
    /// </summary>
    private Renderer _picturePlaneRenderer;
    private MPMPScaleFlip _mpmpScaleFlip;
    /// <summary>
    /// Local scale of this object, captured in InitComponents only when ImagePlane exists; Update
    /// falls back to it.
    /// </summary>
    private Vector3 _origScale = Vector3.zero;
    /// <summary>
    /// Stays Vector3.zero in this class, and serves both as the scale given to the container and as
    /// the marker that Update waits for before restoring a real scale.
    /// </summary>
    private Vector3 _resetScale = Vector3.zero;

    /// <summary>
    /// init EnrichmentAttributesManager with Enrichment and its player
    /// </summary>
    /// <param name="EnrichmentID"></param>
    public override void InitFromEnrichment(Guid roomID, Guid EnrichmentID)
    {
        base.InitFromEnrichment(roomID, EnrichmentID);
        InitComponents();
    }

    /// <summary>
    /// init Game Components from Prefab
    /// </summary>
    private void InitComponents()
    {
        GameObject picturePlane = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "ImagePlane", false);
        if (picturePlane)
        {
            _picturePlaneRenderer = picturePlane.GetComponent<Renderer>();
            _origScale = gameObject.transform.localScale;
            Material picturePlaneMaterial = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(picturePlane);
            // set transparency value of the image plane
            if (PictureEnrichment != null && picturePlaneMaterial != null)
            {
                // Only the alpha of the _Color property changes and the tint is kept; for example,
                // a stored Transparency of 0.4 on white gives (1,1,1,0.4).
                Color temp = picturePlaneMaterial.GetColor("_Color");
                temp.a = PictureEnrichment.Transparency;
                picturePlaneMaterial.SetColor("_Color", temp);
            }
            SetCanvas(picturePlane);
        }

        ContainerEnrichment containerEnrichment = _containerViewModel != null ? Singleton<Experience>.Instance.GetEnrichment(_containerViewModel.ContainerID) as ContainerEnrichment : null;
        if (_containerViewModel != null && containerEnrichment != null)
        {
            // Applied only when the container's ID resolves to a ContainerEnrichment: the
            // container takes _resetScale (zero) plus that enrichment's background colour and
            // transparency.
            _containerViewModel.SetScale(_resetScale, true);
            _containerViewModel.ChangeBackgroundColorValue(containerEnrichment.BackgroundColor);
            _containerViewModel.ChangeBackgroundTransparentValue(containerEnrichment.BackgroundTransparency);
        }
        SetMaterialAndLoadMedia();
    }

    /// <summary>
    /// Open FileBrowser for selecting a new image
    /// </summary>
    public override void OnChangeMediaClicked()
    {
        OpenFileDialogue(FileBrowser_OnMediaSubmit, FileManager.FileBrowserFilter.PICTUREONLY);
    }

    /// <summary>
    /// change transparency of image
    /// </summary>
    /// <param name="value"></param>
    public override void OnTransparentValueChangedClicked(float value)
    {
        // get game objects
        GameObject picturePlane = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "ImagePlane", false);

        // set transparency value of the image plane
        if (picturePlane)
        {
            Material picturePlaneMaterial = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(picturePlane);
            if (picturePlaneMaterial != null)
            {
                Color temp = picturePlaneMaterial.GetColor("_Color");
                temp.a = value;
                picturePlaneMaterial.SetColor("_Color", temp);
            }
        }
        // The model is updated even when the plane is missing, so the value is still there for the
        // next InitComponents.
        if (PictureEnrichment != null)
        {
            PictureEnrichment.Transparency = value;
        }
    }

    // access to current Picture Enrichment
    public PictureEnrichment PictureEnrichment
    {
        get { return Enrichment as PictureEnrichment; }
    }

    // access to current Picture Player
    public Player_Picture PictureEnrichmentPlayer
    {
        get { return EnrichmentPlayer as Player_Picture; }
    }

    // Set picture material to the player and load the media
    private void SetMaterialAndLoadMedia()
    {
        // Loading needs all three: a Player_Picture, a PictureEnrichment and a non-empty
        // MediaPath; otherwise the plane is hidden, so a picture enrichment with no file yet shows
        // nothing.
        if (PictureEnrichmentPlayer && PictureEnrichment != null && !string.IsNullOrEmpty(PictureEnrichment.MediaPath))
        {
            if (_picturePlaneRenderer)
            {
                _picturePlaneRenderer.gameObject.SetActive(true);
                // The player is given the plane renderer's material before Load, so the loaded
                // picture is drawn on this plane.
                PictureEnrichmentPlayer.Material = _picturePlaneRenderer.material;
                PictureEnrichmentPlayer.Load();
            }
        }
        else if (_picturePlaneRenderer)
        {
            _picturePlaneRenderer.gameObject.SetActive(false);
        }
    }

    public void SetNewPicture(VRMediaFile mediaFile)
    {
        // Files of any other media type are ignored.
        if (mediaFile.MediaType == MediaType.Picture)
        {
            if (PictureEnrichment != null)
            {
                PictureEnrichment.MediaPath = mediaFile.FullPath;
                // Only background media keep the file's canvas mode; every other picture is forced
                // to Flat.
                if(PictureEnrichment.IsBackgroundMedia)
                {
                    PictureEnrichment.CanvasMode = mediaFile.MediaCanvasMode;
                }
                else
                {
                    PictureEnrichment.CanvasMode = MediaCanvasMode.Flat;
                }
                PictureEnrichment.CameraMode = mediaFile.MediaCameraMode;
            }
            if (Enrichment != null)
            {
                Enrichment.Name = mediaFile.Name;
            }
            SetMaterialAndLoadMedia();
            // Re-applies the current scale with the false flag after the new media has been handed
            // to the player.
            SetScale(gameObject.transform.localScale, false);
        }
    }

    // callback from FileBrowser Dialogue
    private void FileBrowser_OnMediaSubmit(List<VRMediaItem> items)
    {
        // Runs before the cancel check, so the controller reappears whether or not a file was
        // chosen.
        ShowController();
        // check if the filebrowser dialogue was just canceled or really submitted
        if (items.Count > 0)
        {
            // Only the first item is used, and only if it is a file; choosing a folder changes
            // nothing.
            VRMediaItem selectedItem = items[0];
            if (selectedItem.Type == VRMediaItem.MediaItemType.FILE)
            {
                SetNewPicture(selectedItem.FileItem);
            }
        }
    }

    private void Update()
    {
        if (PictureEnrichmentPlayer != null
            && PictureEnrichmentPlayer.CurrentPlayState != PlayMachine.PlayState.Unloaded
            && PictureEnrichmentPlayer.CurrentPlayState != PlayMachine.PlayState.ChangingState
            && gameObject.transform.localScale == _resetScale)
        {
            // Example: with a prefab scale of (1,1,1), a stored Scale of (0,0,0) or (1,1,1)
            // restores (1,1,1) with false, while a stored (2,2,2) is applied with true.
            if(Enrichment.Scale == _resetScale || Enrichment.Scale == _origScale)
            {
                SetScale(_origScale, false);
            }
            else
            {
                SetScale(Enrichment.Scale, true);
            }
            UpdateSize();
        }
    }
}
