using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

using System.Linq;

/// <summary>
/// Every enrichment lives in two maps that share the same pair objects: a static map visible to all
/// instances and a per-instance map of what this instance created. Lookups go through the static
/// map, so a Guid added by any instance can be read here.
/// </summary>
public class EnrichmentManager
{
    /// <summary>
    /// Static dictionary holding references to ALL enrichment created
    /// </summary>
    static Dictionary<Guid, EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> > _allEnrichments = new Dictionary<Guid, EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> >();
    /// <summary>
    /// Dictionary holding all its locally instanciated enrichments
    /// </summary>
    Dictionary<Guid, EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> > _localEnrichments = new Dictionary<Guid, EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer>>();

    //Note(hackathon): This is NEEDED because _allEnrichments is static and we reuse the same Dictionary in the entire demo
    public static void Reset()
    {
        // Only the static map is cleared; each instance's local map keeps its entries until that
        // instance is dropped.
        _allEnrichments.Clear();
    }


    /// <summary>
    /// List all the enrichments currently open(after opening a file). Filter by setting parentGuid and/or MediaType
    /// </summary>
    /// <param name="ParentElement">The identifier of the parent element from where to start the search. Leave to epty to start from root</param>
    /// <param name="EnrichmentMediatype">Only enumerate those specific Media types</param>
    public List<Guid> EnumerateEnrichments(Guid ParentElement, MediaType EnrichmentMediatype = MediaType.All)
    {
        List<Guid> enrichments = new List<Guid>();

        //This means the ParentElement IS the root
        if(ParentElement == Guid.Empty)
        {

            // loop through all the ROOT enrichment (for now we look in the local one only)
            if(_localEnrichments.Count > 0)
            {
                // Root listing reads the local map only, so enrichments added by other instances
                // never appear here even though the static map holds them.
                foreach (Guid _guid in _localEnrichments.Keys)
                {
                    EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> enrichment = null;
                    if (_localEnrichments.TryGetValue(_guid, out enrichment))
                    {
                        if(EnrichmentMediatype == MediaType.All || enrichment.Enrichment.Type == EnrichmentMediatype)
                            enrichments.Add(_guid);
                    }
                }
            }
        }
        else
        {
            EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> impl = null;
            // Returns an empty list when this instance has added nothing, even if the parent
            // exists in the static map.
            if(_allEnrichments.Count > 0 && _localEnrichments.Count > 0 && _allEnrichments.ContainsKey(ParentElement) && _allEnrichments.TryGetValue(ParentElement, out impl))
            {
                // Only rooms and containers can hold children; any other parent type yields an
                // empty list.
                if(impl.Enrichment.Type == MediaType.Room || impl.Enrichment.Type == MediaType.EnrichmentContainer)
                {
                    IContainerProps tmp = impl.Enrichment as IContainerProps;
                    if(tmp != null)
                        enrichments = tmp.EnumerateEnrichments(EnrichmentMediatype);
                }
            }
        }

        return enrichments;
    }

    /// <summary>
    /// List all the enrichments created across all the nodes(P2P)
    /// </summary>
    /// <param name="EnrichmentMediatype">Only enumerate those specific Media types</param>
    public List<Guid> EnumerateAllEnrichments(MediaType EnrichmentMediatype = MediaType.All)
    {
        List<Guid> enrichments = new List<Guid>();

        // loop through all the enrichment
        foreach (var item in _allEnrichments)
        {
            // Reads the static map, so this covers enrichments added by every instance, unlike the
            // root case of EnumerateEnrichments.
            if(EnrichmentMediatype == MediaType.All || item.Value.Enrichment.Type == EnrichmentMediatype)
                enrichments.Add(item.Key);
        }
        return enrichments;
    }

    ///Note(hackathon): This is really useful and time saving but do not use directly. Use the GetEnrichmentPlayer for players and GetEnrichment for Properties
    ///<summary> Get both properties and player at once </summary>
    public EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> GetEnrichmentPair(Guid MediaID)
    {
        EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> enrichment = null ;
        if(_allEnrichments.TryGetValue(MediaID, out enrichment))
            return enrichment;
        else
            return null;
    }

    /// <summary>
    /// Get the enrichment properties corresponding to the specified Guid. Returns NULL if not found
    /// </summary>
    /// <param name="MediaID">The enrichment identifer. returned by AddEnrichment or EnumerateEnrichment</param>
    public IEnrichmentProps GetEnrichment(Guid MediaID)
    {
        
        EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> enrichment = null ;
        if(_allEnrichments.TryGetValue(MediaID, out enrichment) && enrichment != null)
            return enrichment.Enrichment;
        else
            return null;
    }
    
    /// <summary>
    /// Get the enrichment player corresponding to the specified Guid. Returns NULL if not found
    /// </summary>
    /// <param name="MediaID">The enrichment identifer. returned by AddEnrichment or EnumerateEnrichment</param>
    public IEnrichmentPlayer GetEnrichmentPlayer(Guid MediaID)
    {
        EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> enrichment = null ;
        if(_allEnrichments.TryGetValue(MediaID, out enrichment) && enrichment != null)
            return enrichment.Player;
        else
            return null;
    }

    /// <summary>
    /// Add enrichment and control the GUID we can give.
    /// </summary>
    public Guid AddEnrichment( IEnrichmentProps Enrichment, Guid GuidToUse)
    {
        // An empty Guid is the failure result: it is returned when the requested Guid is already
        // taken or either insertion throws.
        Guid newGuid = Guid.Empty;
        // Guid.Empty as input asks for a fresh Guid; any other value is used as given if it is
        // free.
        if(GuidToUse == Guid.Empty)
            newGuid = Guid.NewGuid();
        else if(!_allEnrichments.ContainsKey(GuidToUse))
            newGuid = GuidToUse;
        else
            return newGuid;

        EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> impl = new EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer>();
        impl.Enrichment = Enrichment;
        // The player starts null; GetEnrichmentPlayer returns null for this entry until a player
        // is attached.
        impl.Player = null;

        try 
        {
            // Local insertion comes first so a clash there leaves both maps untouched.
            _localEnrichments.Add(newGuid, impl);
        }
        catch (Exception)
        {
            newGuid = Guid.Empty;
            return newGuid;
        }

        try 
        {
            _allEnrichments.Add(newGuid, impl);
        }
        catch (Exception)
        {
            newGuid = Guid.Empty;
            _localEnrichments.Remove(newGuid);
        }

        return newGuid;
    }


    /// <summary>
    /// Remove a Media(and its children if any) From its ID
    /// </summary>
    public bool RemoveMedia(Guid MediaID)
    {
        // Children are removed from the container itself; whether they also leave the two maps
        // depends on the container's RemoveEnrichment.
        IContainerProps parent = GetEnrichment(MediaID) as IContainerProps;
        if(parent != null){
            List<Guid> children = parent.EnumerateEnrichments(MediaType.All);
            foreach(Guid child in children)
                parent.RemoveEnrichment(child);
        }

        // The && short-circuits: when the Guid is missing from the static map the local map is not
        // touched, and the result is false.
        return _allEnrichments.Remove(MediaID) && _localEnrichments.Remove(MediaID);
    }

    /// <summary>
    /// Serialize the specific Media into XML
    /// </summary>
    public String SerializeToXml(Guid MediaID)
    {
        string result = string.Empty;
        EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> enrichment = null;
        // An unknown Guid yields an empty string rather than null.
        if(_allEnrichments.TryGetValue(MediaID, out enrichment))
        {
            result = enrichment.Enrichment.SerializeToXml();
        }

        return result;
    }

}
