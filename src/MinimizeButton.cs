/*
 * Shows or hides a container enrichment's GameObject on each click. Before hiding, it pauses any
 * video controls inside the container. Setting AffectedObject fills in the enrichment from
 * Experience when it is missing, scans the contained enrichments for video players and caches the
 * container's control managers. ButtonClickEvent then works only with these cached results, so
 * AffectedObject must be set before clicks have any effect.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MinimizeButton : MainButton
{
    #region Variables

    private CreationObject _affectedObject;
    private GameObject _minimizeButtonGameObject;
    private bool _containsVideoEnrichment;
    private List<EnrichmentControlsManager> _videoControls = new List<EnrichmentControlsManager>();

    #endregion Variables

    #region Properties

    public CreationObject AffectedObject
    {
        get { return _affectedObject; }
        set
        {
            _affectedObject = value;

            // The lookup happens only when the enrichment is missing, and the "as" cast stores
            // null if the stored enrichment is not a ContainerEnrichment.
            if (_affectedObject != null && _affectedObject.EnrichmentId != System.Guid.Empty && _affectedObject.Enrichment == null)
            {
                _affectedObject.Enrichment = Singleton<Experience>.Instance.GetEnrichment(_affectedObject.EnrichmentId) as ContainerEnrichment;
            }

            if (_affectedObject != null && _affectedObject.Enrichment != null)
            {
                // The scan stops at the first contained enrichment whose player is either video
                // player type.
                foreach(System.Guid enrichmentID in (_affectedObject.Enrichment as ContainerEnrichment).ContainedEnrichments)
                {
                    IEnrichmentPlayer player = Singleton<Experience>.Instance.GetEnrichmentPlayer(enrichmentID);

                    if (player is Player_MPMPVideoPlayer)
                    {
                        _containsVideoEnrichment = true;
                    }
                    else if (player is Player_UnityVideoPlayer)
                    {
                        _containsVideoEnrichment = true;
                    }

                    // This flag is only ever set to true, so once a video has been found it stays
                    // true for this component.
                    if (_containsVideoEnrichment == true)
                    {
                        // Managers are collected from the whole container GameObject, not just
                        // from the video that was found.
                        _videoControls = EnrichmentControlsManager.GetChildManagersFromContainer(_affectedObject.EnrichmentGameObject);
                        break;
                    }
                }
            }
        }
    }

    public GameObject MinimizeButtonGameObject
    {
        get { return _minimizeButtonGameObject; }
        set { _minimizeButtonGameObject = value; }
    }

    #endregion Properties

    #region Methods

    public static MinimizeButton GetMinimizeButtonFromGameObject(GameObject gameObject)
    {
        MinimizeButton minimizeButton = null;

        if (gameObject != null)
        {
            minimizeButton = gameObject.GetComponentInChildren<MinimizeButton>();
        }

        return minimizeButton;
    }

    public override void ButtonClickEvent()
    {
        if (this.AffectedObject == null || this.AffectedObject.Enrichment == null)
        {
            return;
        }

        // The flag is read before base.ButtonClickEvent toggles it. Starting from true, the first
        // click shows the object and sets the flag to false. The second click pauses videos, hides
        // the object and sets the flag back to true.
        if (this.IsActivated)
        {
            Singleton<GUIHelper>.Instance.ShowGameObject(this.AffectedObject.EnrichmentGameObject);
        }
        else
        {
            if (_containsVideoEnrichment)
            {
                foreach(EnrichmentControlsManager manager in _videoControls)
                {
                    manager.SetPauseExternalAndColors();
                }
            }

            Singleton<GUIHelper>.Instance.HideGameObject(this.AffectedObject.EnrichmentGameObject);
        }
        
        base.ButtonClickEvent();
    }

    public void SetIcon(Texture2D Icon, Color32 Color)
    {
        // Nothing changes if the "EnrichmentMinimizeBtnFg" child or its RawImage is missing.
        GameObject icon = Singleton<GUIHelper>.Instance.GetChildFromGameObject(MinimizeButtonGameObject, "EnrichmentMinimizeBtnFg");

        if (icon != null)
        {
            RawImage iconRawImage = icon.GetComponent<RawImage>();
            if (iconRawImage)
            {
                iconRawImage.texture = Icon;
                iconRawImage.color = Color;
            }
        }
    }

    #endregion Methods
}
