/*
 * Gathers enrichment GUIDs from three places: the .xml entries of a tar archive, a loaded
 * Experience, and the *.xml files in a folder's "enrichments/" subdirectory, where each file name
 * without its extension is taken as the GUID. CreateDiffList then returns the IDs of one list that
 * are missing from another, for comparing two such sources.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Tar;

public class ExperienceComparator : MonoBehaviour
{
    public enum Changes 
    {
        None,
        Content,
        Attributes
    };

    /// <summary>
    /// Entry names that do not parse as GUIDs are skipped by the empty catch, and Guid.Empty is
    /// excluded. Example: an entry named "enrichments/&lt;guid&gt;.xml" yields that GUID.
    /// </summary>
    static private List<Guid> GetEnrichmentGuidsFromFile(string SourceFile)
    {
        List<Guid> ret = new List<Guid>();

        if (!string.IsNullOrEmpty(SourceFile))
        {
            FileStream fs = new FileStream(SourceFile, FileMode.Open, FileAccess.Read);
            TarInputStream tis = new TarInputStream(fs);
            TarEntry entry = tis.GetNextEntry();
            while (entry != null)
            {
                if (entry.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        Guid res = new Guid(Path.GetFileNameWithoutExtension(entry.Name));
                        if (res != Guid.Empty)
                        {
                            ret.Add(res);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                entry = tis.GetNextEntry();
            }
            tis.Close();
        }
        return ret;
    }

    static private List<Guid> GetEnrichmentGuidsFromExperience(Experience SourceExperience)
    {
        List<Guid> ret = new List<Guid>();
        if (null != SourceExperience)
        {
            ret = SourceExperience.EnumerateAllEnrichments(MediaType.All);
        }
        return ret;
    }

    /// <summary>
    /// Returns an empty list when the folder is missing; file names that are not GUIDs are skipped.
    /// </summary>
    static private List<Guid> GetEnrichmentGuidsFromDirectory(string SourceDirectory)
    {
        List<Guid> ret = new List<Guid>();
        if (!string.IsNullOrEmpty(SourceDirectory))
        {
            string EnrichmentFolder = System.IO.Path.Combine(SourceDirectory, "enrichments/");

            DirectoryInfo di = new DirectoryInfo(EnrichmentFolder);
            if (di.Exists)
            {
                foreach (FileInfo file in di.GetFiles("*.xml"))
                {
                    try
                    {
                        Guid res = new Guid(Path.GetFileNameWithoutExtension(file.Name));
                        ret.Add(res);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Keeps SourceList order and duplicates; each lookup scans ReferenceList, so cost grows with
    /// the product of the two lengths.
    /// </summary>
    private List<Guid> CreateDiffList(List<Guid> SourceList, List<Guid> ReferenceList)
    {
        List<Guid> ret = new List<Guid>();
        foreach (Guid EnrichmentGuid in SourceList)
        {
            if (!ReferenceList.Contains(EnrichmentGuid))
            {
                ret.Add(EnrichmentGuid);
            }
        }
        return ret;
    }
}
