/*
 * Supplies an experience's raw enrichment data keyed by Guid, plus its metadata and hierarchy in
 * both parsed and raw string form.
 */
using System;
using System.Collections.Generic;

public interface IExperienceSource
{
    Dictionary<Guid, string> GetEnrichmentRawData();

    IMetaData GetMetadata();

    string GetRawMetadata();

    ExperienceHierarchyManager GetHierarchy();

    string GetRawHierarchy();
}
