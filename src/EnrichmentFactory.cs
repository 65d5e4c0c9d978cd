using System;
using UnityEngine;

/// <summary>
/// Creates enrichment GameObjects from templates and attaches their players.
/// </summary>
public class EnrichmentFactory : Singleton<EnrichmentFactory>
{
    public EnrichmentFactory()
    {

    }

    /// <summary>
    /// Creates an enrichment from a prefab/blueprint and add a player for this enrichment.
    /// </summary>
    /// <returns>A CreationObject with the GameObject of the enrichment and its player (if there is one).</returns>
    public CreationObject Create(Guid enrichmentID, string templateID)
    {
        CreationObject result = new CreationObject();

        // An empty ID or template ID gives back an empty CreationObject rather than null, so
        // callers check EnrichmentGameObject.
        if (enrichmentID == Guid.Empty || string.IsNullOrEmpty(templateID))
        {
            return result;
        }

        GameObject template = Singleton<Experience>.Instance.GetTemplate(templateID);
        GameObject enrichmentGameObject = null;
        if (template != null)
        {
            enrichmentGameObject = GameObject.Instantiate(template);
        }
        else if (templateID.Equals("EnrichmentVRS"))
        {
            enrichmentGameObject = new GameObject();
        }

        if (enrichmentGameObject == null)
        {
            return result;
        }


        // The player is created before the object is named and activated.
        IEnrichmentPlayer enrichmentPlayer = EnrichmentPlayerFactory.CreateEnrichmentPlayer(enrichmentID, enrichmentGameObject);
        // The GameObject is named after the enrichment ID, so it can later be found by
        // GameObject.Find on that ID.
        enrichmentGameObject.name = enrichmentID.ToString();
        enrichmentGameObject.SetActive(true);

        IEnrichmentProps enrichment = Singleton<Experience>.Instance.GetEnrichment(enrichmentID);

        result.EnrichmentGameObject = enrichmentGameObject;
        result.EnrichmentPlayer = enrichmentPlayer;

        result.Enrichment = enrichment;
        result.EnrichmentId = enrichmentID;

        return result;
    }

    /// <summary>
    /// Creates an enrichment from a prefab/blueprint and add a player for this enrichment as a children player and as a 'normal' enrichment (its controls).
    /// </summary>
    /// <returns>A CreationObject with the GameObject of the enrichment and its player (if there is one).</returns>
    public CreationObject CreateWithPermanentPlayer(Guid roomID, Guid enrichmentID, string standardTemplateID, string permanentPlayerTemplateID)
    {
        // The permanent player template is built first; if that fails, the standard template is
        // never instantiated.
        CreationObject result = this.Create(enrichmentID, permanentPlayerTemplateID);

        if (result.EnrichmentGameObject == null)
        {
            return result;
        }

        GameObject template = Singleton<Experience>.Instance.GetTemplate(standardTemplateID);
        GameObject enrichmentGameObject = null;

        if (template != null)
        {
            enrichmentGameObject = GameObject.Instantiate(template);
        }

        if (enrichmentGameObject != null)
        {
            var roomGameObject = GameObject.Find(roomID.ToString());

            if (roomGameObject != null)
            {
                // The builder wraps the player object held in result at this point, so the player,
                // not the standard object, is parented under the room.
                Builder standardBuilder = new StandardBuilder(result);
                standardBuilder.SetParent(roomGameObject);
            }

            // The standard object takes the ID name and the player object is renamed with
            // "_Player", so a lookup by ID finds the standard object.
            enrichmentGameObject.name = result.EnrichmentGameObject.name;
            enrichmentGameObject.SetActive(true);

            result.EnrichmentGameObject.name += "_Player";
            // From here on the result points at the standard object; the player object is still
            // reachable through EnrichmentPlayer.
            result.EnrichmentGameObject = enrichmentGameObject;
        }

        return result;
    }
}
