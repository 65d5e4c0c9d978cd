/*
 * Instantiates a template by ID with no enrichment attached and returns it in a CreationObject.
 * The GameObject is active and named after the template ID. When the ID is empty or no template is
 * found, the returned object has a null GameObject, and callers must check for that.
 */
using UnityEngine;

public class PrefabFactory : Singleton<PrefabFactory>
{
    public PrefabFactory()
    {

    }

    /// <summary>
    /// Creates a GameObject from a prefab/blueprint without any enrichment.
    /// </summary>
    public CreationObject Create(string templateID)
    {
        CreationObject result = new CreationObject();

        if (string.IsNullOrEmpty(templateID))
        {
            return result;
        }

        GameObject template = Singleton<Experience>.Instance.GetTemplate(templateID);

        if (template == null)
        {
            return result;
        }

        GameObject enrichmentGameObject = GameObject.Instantiate(template);

        if (enrichmentGameObject == null)
        {
            return result;
        }

        result.EnrichmentGameObject = enrichmentGameObject;
        result.EnrichmentGameObject.SetActive(true);
        // Every instance from the same template gets the same name, so lookups by name cannot tell
        // them apart.
        result.EnrichmentGameObject.name = templateID;

        return result;
    }
}
