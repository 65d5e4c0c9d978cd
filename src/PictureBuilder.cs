/*
 * Applies picture settings to an enrichment's GameObject: material, flip component and
 * transparency. SetMaterialToPlayer is the common last step for both material paths and for the
 * stereoscopic subclass. It hands the material to the enrichment's player when that player is an
 * IPicturePlayer. Transparency is read from the enrichment stored in Experience, not from the
 * CreationObject.
 */
using monoflow;
using UnityEngine;
using UnityEngine.UI;

public class PictureBuilder : Builder
{
    public PictureBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }

    public virtual void SetMaterial()
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        // The material comes from the GameObject itself, so the player ends up driving the same
        // material the object renders with.
        Material material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(_creationObject.EnrichmentGameObject);

        if (material == null)
        {
            return;
        }

        this.SetMaterialToPlayer(material);
    }

    public void SetMaterialToRawImage()
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        RawImage rawImage = _creationObject.EnrichmentGameObject.GetComponent<RawImage>();

        if (rawImage == null)
        {
            return;
        }

        Material sourceMaterial = Resources.Load("Materials/PanoramicPlayerPicture360") as Material;
        // A copy of the loaded resource is made so changes on this image do not alter the shared
        // asset.
        Material material = new Material(sourceMaterial);

        if (material == null)
        {
            return;
        }

        rawImage.material = material;
        this.SetMaterialToPlayer(material);
    }

    /// <summary>
    /// Adds the given flip axis component to the picture.
    /// </summary>
    public virtual void FlipAxis(MPMPScaleFlip.Axis axisMode)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        // Each call adds another MPMPScaleFlip component rather than reusing an existing one.
        MPMPScaleFlip flip = _creationObject.EnrichmentGameObject.AddComponent<MPMPScaleFlip>();
        flip.axisMode = axisMode;
    }

    public void SetTransparency()
    {
        if (_creationObject == null || _creationObject.EnrichmentId == System.Guid.Empty || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        PictureEnrichment enrichment = Singleton<Experience>.Instance.GetEnrichment(_creationObject.EnrichmentId) as PictureEnrichment;
        Material material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(_creationObject.EnrichmentGameObject);

        if (enrichment != null && material != null)
        {
            // Only the alpha of "_Color" changes and RGB is kept. For example, (1,1,1,1) with
            // Transparency 0.4 becomes (1,1,1,0.4). Nothing happens if the enrichment is not a
            // PictureEnrichment.
            Color c = material.GetColor("_Color");
            c.a = enrichment.Transparency;
            material.SetColor("_Color", c);
        }
    }
    
    protected void SetMaterialToPlayer(Material material)
    {
        if (_creationObject == null || _creationObject.EnrichmentPlayer == null)
        {
            return;
        }

        // Players that are not IPicturePlayer are ignored without error.
        IPicturePlayer picturePlayer = _creationObject.EnrichmentPlayer as IPicturePlayer;

        if (picturePlayer != null)
        {
            picturePlayer.Material = material;
        }
    }
}
