using UnityEngine;

/// <summary>Class responsible for building a Vrs enrichment.</summary>
public class VRSBuilder : Builder
{
    /// <summary>Create a VRSBuilder with the given CreationObject.</summary>
    /// <param name="creationObject">The CreationObject.</param>
    public VRSBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }
    public void Load()
    {
        // An empty id is skipped before any lookup.
        if (_creationObject == null || _creationObject.EnrichmentId == System.Guid.Empty)
        {
            return;
        }
        // A player that is missing or is not an IVrsPlayer yields null, and the null-conditional
        // call then does nothing.
        var enrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId) as IVrsPlayer;
        enrichmentPlayer?.Load();
    }
}
