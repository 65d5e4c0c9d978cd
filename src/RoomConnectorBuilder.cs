/*
 * Styles a room connector's GameObject. SetColor tints both the text and the raw image, then
 * writes the color back into the enrichment props so the stored data matches the visuals.
 * SetTransparency copies the stored transparency into the material's alpha.
 */
using System;
using UnityEngine;

public class RoomConnectorBuilder : Builder
{
    public RoomConnectorBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }

    /// <summary>
    /// Set the color of the GameObject of the Enrichment.
    /// </summary>
    public void SetColor(Color color)
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null || _creationObject.Enrichment == null)
        {
            return;
        }

        // Both tints are applied before the props check, so the visuals change even if the
        // write-back below is skipped.
        Singleton<GUIHelper>.Instance.SetColorToTextGameObject(_creationObject.EnrichmentGameObject, color);
        Singleton<GUIHelper>.Instance.SetColorToRawImageGameObject(_creationObject.EnrichmentGameObject, color);

        // The write-back happens only when the enrichment implements IRoomConnectorProps.
        IRoomConnectorProps item = _creationObject.Enrichment as IRoomConnectorProps;

        if (item != null)
        {
            item.Color = color;
        }
    }

    /// <summary>
    /// Set the transparency value of the Material of the GameObject of the Enrichment.
    /// </summary>
    public void SetTransparency()
    {
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty || _creationObject.EnrichmentGameObject == null)
        {
            return;
        }

        RoomConnectorEnrichment enrichment = Singleton<Experience>.Instance.GetEnrichment(_creationObject.EnrichmentId) as RoomConnectorEnrichment;
        Material material = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(_creationObject.EnrichmentGameObject);

        if (enrichment != null && material != null)
        {
            // Unlike PictureBuilder, this uses material.color instead of naming "_Color". Only
            // alpha changes: (0.2,0.5,1,1) with Transparency 0.3 becomes (0.2,0.5,1,0.3).
            Color c = material.color;
            c.a = enrichment.Transparency;
            material.color = c;
        }
    }
}
