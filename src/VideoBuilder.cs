using monoflow;
using UnityEngine;

/// <summary>Class responsible for building a video enrichment.</summary>
public class VideoBuilder : Builder
{
    /// <summary>Create a VideoBuilder with the given CreationObject.</summary>
    /// <param name="creationObject">The CreationObject.</param>
    public VideoBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }



    /// <summary>
    /// Set the material on the enrichment's player. <br />
    /// The enrichment player needs to be an instance of IVideoPlayer.
    /// </summary>


    virtual public void SetMaterial()
    {
        // Every step is skipped silently when there is no creation object or game object, so a
        // missing material never raises an error here.
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }
        Material material = null;
        material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(_creationObject.EnrichmentGameObject);
        // A game object without a material leaves the player's material unchanged.
        if (material == null)
        {
            return;
        }
        SetMaterialToPlayer(material);
    }


    /// <summary>
    /// Set render texture to the object containing the Enrichment GUI object and video player. <br />
    /// Assigns a render texture to the material of the element that has the texture to allow the player to 
    /// play the video on it.
    /// </summary>
    public void SetRenderTexture()
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }
        // A fresh 256 by 256 texture with a 24-bit depth buffer is made on each call, so calling
        // this twice gives the player and the object a new texture each time.
        var newRenderTexure = new RenderTexture(256, 256, 24);
        Singleton<GUIHelper>.Instance.SetRenderTextureToGameObject(_creationObject.EnrichmentGameObject, newRenderTexure);
        // The texture is handed to the player only when the player is a Player_UnityVideoPlayer;
        // other players keep whatever texture they had.
        SetRenderTextureToPlayer(newRenderTexure);
    }


    /// <summary>Adds a scale/flip component to the enrichment's game object with the given axis mode.</summary>
    /// <param name="axisMode">The axis to flip.</param>
    virtual public void FlipAxis(MPMPScaleFlip.Axis axisMode)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }
        // AddComponent runs on every call, so repeated calls stack several flip components on one
        // object.
        var mpScaleFlipEnrichment = _creationObject.EnrichmentGameObject.AddComponent<MPMPScaleFlip>();
        mpScaleFlipEnrichment.axisMode = axisMode;
    }

    /// <summary>Calls the Load() method on the enrichment's player.</summary>
    public void Load()
    {
        if (_creationObject == null || _creationObject.EnrichmentPlayer == null)
        {
            return;
        }
        _creationObject.EnrichmentPlayer.Load();
    }



    /// <summary>Sets the Volume of the enrichment player with the data from the enrichment model.</summary>
    public void SetInitialVolume()
    {
        if (_creationObject == null || _creationObject.EnrichmentId == System.Guid.Empty)
        {
            return;
        }
        // The volume is copied only when the player is a Player_Enrichment and the model is an
        // MPMPVideoPlayerEnrichment; any other pairing leaves the volume untouched.
        var enrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId) as Player_Enrichment;
        var enrichment = Singleton<Experience>.Instance.GetEnrichment(_creationObject.EnrichmentId) as MPMPVideoPlayerEnrichment;
        if (enrichmentPlayer != null && enrichment != null)
        {
            enrichmentPlayer.InitialVolume = enrichment.InitialVolume;
        }
    }

    /// <summary>
    /// Writes the model's transparency into the alpha of the shader's "_Color", keeping its red,
    /// green and blue as they are.
    /// </summary>
    public void SetTransparency()
    {
        // An empty id counts as having no enrichment, so nothing is looked up.
        if (_creationObject == null || _creationObject.EnrichmentId == System.Guid.Empty || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }
        var enrichment = Singleton<Experience>.Instance.GetEnrichment(_creationObject.EnrichmentId) as MPMPVideoPlayerEnrichment;
        var material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(_creationObject.EnrichmentGameObject);
        if (enrichment != null && material != null)
        {
            var color = material.GetColor("_Color");
            color.a = enrichment.Transparency;
            material.SetColor("_Color", color);
        }
    }

    /// <summary> Set material to player. </summary>
    /// <param name="material">Material of the video.</param>
    protected void SetMaterialToPlayer(Material material)
    {
        if (_creationObject == null || _creationObject.EnrichmentPlayer == null)
        {
            return;
        }
        // Players that do not implement IVideoPlayer ignore the material.
        var videoPlayer = _creationObject.EnrichmentPlayer as IVideoPlayer;
        if (videoPlayer != null)
        {
            videoPlayer.Material = material;
        }
    }

    /// <summary>Set render texture to player.</summary>
    /// <param name="renderTexture">RenderTexture to the player.</param>
    protected void SetRenderTextureToPlayer(RenderTexture renderTexture)
    {
        if (_creationObject == null || _creationObject.EnrichmentPlayer == null)
        {
            return;
        }
        var videoPlayer = _creationObject.EnrichmentPlayer as Player_UnityVideoPlayer;
        if (videoPlayer != null)
        {
            videoPlayer.RenderTexture = renderTexture;
        }
    }
}
