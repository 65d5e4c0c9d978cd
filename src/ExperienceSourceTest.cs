/*
 * Compares two experience sources. It finds enrichments whose XML differs, enrichments present
 * only in the first source, and whether the metadata or hierarchy text differs. Each overload that
 * takes sources pulls raw data from both IExperienceSource objects and passes it to the overload
 * that takes dictionaries or strings. That overload compares with string.CompareTo and logs its
 * result through Debug.Log.
 */
using System;
using System.Collections.Generic;

public static class ExperienceSourceTest
{
    /// <summary>
    /// Only keys of RawData1 are checked, so an ID present only in RawData2 is not reported here.
    /// </summary>
    public static List<System.Guid> GetChangedEnrichmentIDs( Dictionary<Guid, string> RawData1, Dictionary<Guid, string> RawData2 )
    {
        List<System.Guid> ret = new List<Guid>();

        foreach ( Guid enrichmentId in RawData1.Keys )
        {
            try
            {
                string rawData1;
                RawData1.TryGetValue( enrichmentId, out rawData1 );
                string rawData2;
                // A key missing from RawData2 leaves rawData2 null; CompareTo with a null argument
                // returns a positive value, so the ID counts as changed.
                RawData2.TryGetValue( enrichmentId, out rawData2 );


                // A null value in RawData1 throws here, and the catch below then reports that ID
                // as changed.
                if ( rawData1.CompareTo( rawData2 ) != 0 )                 
                {
                    ret.Add( enrichmentId );
                }
            }
            catch ( Exception e )
            {
                // If we have errors treat as a change so we'll have the correct results
                ret.Add( enrichmentId );
            }
        }

        UnityEngine.Debug.Log( "+++Changed Enrichments: " + ret.Count );
        return ret;
    }

    public static List<System.Guid> GetChangedEnrichmentIDs( IExperienceSource Source1, IExperienceSource Source2 ) 
    {
        Dictionary<Guid, string> source1Data = Source1.GetEnrichmentRawData();
        Dictionary<Guid, string> source2Data = Source2.GetEnrichmentRawData();

        return ExperienceSourceTest.GetChangedEnrichmentIDs( source1Data, source2Data );
    }

    /// <summary>
    /// The result is the IDs of RawData1 that have no entry in RawData2.
    /// </summary>
    public static List<System.Guid> GetRemovedEnrichmentIDs( Dictionary<Guid, string> RawData1, Dictionary<Guid, string> RawData2 )
    {
        List<System.Guid> ret = new List<Guid>();

        foreach ( Guid enrichmentId in RawData1.Keys )
        {
            // With an empty RawData2, every key of RawData1 is returned.
            if ( RawData2.Count == 0 ||
                 ! RawData2.ContainsKey( enrichmentId ) )
            {
                ret.Add( enrichmentId );
            }
        }

        UnityEngine.Debug.Log( "+++Removed Enrichments: " + ret.Count );
        return ret;
    }

    public static List<System.Guid> GetRemovedEnrichmentIDs( IExperienceSource Source1, IExperienceSource Source2 )
    {
        Dictionary<Guid, string> source1Data = Source1.GetEnrichmentRawData();
        Dictionary<Guid, string> source2Data = Source2.GetEnrichmentRawData();

        return ExperienceSourceTest.GetRemovedEnrichmentIDs( source1Data, source2Data );
    }

    /// <summary>
    /// The result is the keys of RawData1 that are absent from RawData2.
    /// </summary>
    public static List<System.Guid> GetNewEnrichmentIds( Dictionary<Guid, string> RawData1, Dictionary<Guid, string> RawData2 )
    {
        // The list starts with every key of RawData1, and the loop removes the shared ones; for
        // example, keys {a, b} against {b} leave {a}.
        List<System.Guid> ret = new List<Guid>( RawData1.Keys );

        foreach ( Guid enrichmentId in RawData1.Keys )
        {
            if ( RawData2.ContainsKey( enrichmentId ) )
            {
                ret.Remove( enrichmentId );
            }
        }

        UnityEngine.Debug.Log( "+++New Enrichments: " + ret.Count );
        return ret;
    }

    public static List<System.Guid> GetNewEnrichmentIds( IExperienceSource Source1, IExperienceSource Source2 )
    {
        Dictionary<Guid, string> source1Data = Source1.GetEnrichmentRawData();
        Dictionary<Guid, string> source2Data = Source2.GetEnrichmentRawData();

        return ExperienceSourceTest.GetNewEnrichmentIds( source1Data, source2Data );
    }

    public static bool HasMetadataChanged( IExperienceSource Source1, IExperienceSource Source2 )
    {
        return HasMetadataChanged( Source1.GetRawMetadata(), Source2.GetRawMetadata() );
    }

    public static bool HasMetadataChanged( string Metadata1, string Metadata2 )
    {
        // A null Metadata1 throws; two empty strings count as unchanged.
        bool changed = ! ( Metadata1.CompareTo( Metadata2 ) == 0 );
        
        if ( changed )                 
        {
            UnityEngine.Debug.Log( "+++Metadata Changed" );
        }

        return changed;
    }

    public static bool HasHierarchyChanged( IExperienceSource Source1, IExperienceSource Source2 )
    {
        return HasHierarchyChanged( Source1.GetRawHierarchy(), Source2.GetRawHierarchy() );
    }

    public static bool HasHierarchyChanged( string Hierarchy1, string Hierarchy2 )
    {
        // Unlike metadata, an empty hierarchy on either side counts as changed, even when both
        // sides are empty.
        if ( string.IsNullOrEmpty( Hierarchy1 ) ||
             string.IsNullOrEmpty( Hierarchy2 ) )
        {
            return true;
        }

        bool changed = ! ( Hierarchy1.CompareTo( Hierarchy2 ) == 0 );

        if ( changed )                 
        {
            UnityEngine.Debug.Log( "+++Hierarchy Changed" );
        }

        return changed;
    }
}
