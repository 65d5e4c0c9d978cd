/*
 * Reads an experience packed in a tar archive at a file path set by Init. Each getter opens the
 * archive afresh and scans its entries in order with SharpZipLib's TarInputStream, reading the
 * bodies of matching entries through ReadEntryData and decoding them as UTF-8. Enrichments come
 * from .xml entries named by a GUID, and metadata and hierarchy come from entries whose names end
 * in metadata.xml or hierarchy.xml. GetHierarchy and GetMetadata parse those raw strings into
 * objects, returning null when the entry is absent or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Tar;


public class ExperienceSourceTar : IExperienceSource
{
    /// <summary>
    /// Path to the archive file; null or empty makes every getter return an empty result.
    /// </summary>
    string _sourcePath;

    public ExperienceSourceTar()
    {
    }

    public Dictionary<Guid,string> GetEnrichmentRawData()
    {
        Dictionary<Guid, string> rawData = new Dictionary<Guid, string>();

        if ( ! string.IsNullOrEmpty( _sourcePath ) )
        {
            using ( TarInputStream tarIn = new TarInputStream( new FileStream( _sourcePath, FileMode.Open, FileAccess.Read ) ) )
            {           
                List<TarEntry> additionalEnrichmentEntries = new List<TarEntry>();
                Dictionary<Guid,IEnrichmentProps> pictureEnrichments = new Dictionary<Guid, IEnrichmentProps>();
                XmlReader xmlReader = null;
                List<Guid> enrichmentIDs = new List<Guid>();
                TarEntry entry = null;
                while ( ( entry = tarIn.GetNextEntry() ) != null )
                {
                    // This match is case-sensitive, so "A.XML" is skipped. metadata.xml and
                    // hierarchy.xml pass here too, but their names are not GUIDs, so they fail
                    // below and are dropped.
                    if ( entry.Name.EndsWith( ".xml" ) )
                    {
                        byte[] buffer = ReadEntryData( tarIn );
                        string rawXml = System.Text.Encoding.UTF8.GetString( buffer );

                        MediaType mediaType = MediaType.None;

                        try
                        {
                            string guidFilename = Path.GetFileNameWithoutExtension(entry.Name);
                            // Only the file name counts: for "enrichments/<guid>.xml" the folder
                            // part is removed before parsing.
                            Guid enrichmentId = new Guid( guidFilename );

                            using ( TextReader reader = new StringReader( rawXml ) )
                            {
                                xmlReader = XmlReader.Create( reader );
                                MediaTypeDeserializer deserializer = new MediaTypeDeserializer();
                                deserializer.ReadXml( xmlReader );
                                mediaType = deserializer.Type;
                            }

                            // A second entry with the same GUID makes Add throw; the exception is
                            // caught, so the first entry in the archive is the one kept.
                            rawData.Add( enrichmentId, rawXml );
                        }
                        catch ( Exception e )
                        {
                            // Entries that are not valid enrichments are skipped
                        }
                    }
                }
            }
        }

        return rawData;
    }

    /// <summary>
    /// TarInputStream.Read returns 0 at the end of the current entry, so this copies exactly one
    /// entry's body, in chunks of 4096 bytes, into a buffer that grows as needed.
    /// </summary>
    private static byte[] ReadEntryData( TarInputStream tarIn )
    {
        using ( MemoryStream data = new MemoryStream() )
        {
            byte[] chunk = new byte[4096];
            int count;
            while ( ( count = tarIn.Read( chunk, 0, chunk.Length ) ) > 0 )
            {
                data.Write( chunk, 0, count );
            }
            return data.ToArray();
        }
    }

    public bool Init( string SourcePath )
    {
        _sourcePath = SourcePath;

        // Init does not open the file; a missing archive only shows up as a FileStream exception
        // in the getters.
        return ! string.IsNullOrEmpty( _sourcePath );
    }

    public string GetRawMetadata()
    {
        string ret = string.Empty;

        if ( ! string.IsNullOrEmpty( _sourcePath ) )
        {
            using ( TarInputStream tarIn = new TarInputStream( new FileStream( _sourcePath, FileMode.Open, FileAccess.Read ) ) )
            {           
                TarEntry entry = tarIn.GetNextEntry();

                while ( entry != null )
                {
                    // This match ignores case and the scan goes on after a hit, so when several
                    // entries end in metadata.xml the last one wins; a name such as
                    // "oldmetadata.xml" also matches.
                    if ( entry.Name.EndsWith( "metadata.xml", StringComparison.CurrentCultureIgnoreCase ) )
                    {
                        byte[] buffer = ReadEntryData( tarIn );
                        ret = System.Text.Encoding.UTF8.GetString( buffer );
                    }

                    entry = tarIn.GetNextEntry();
                }
            }
        }

        return ret;
    }

    public string GetRawHierarchy()
    {
        string ret = string.Empty;

        if ( ! string.IsNullOrEmpty( _sourcePath ) )
        {
            using ( TarInputStream tarIn = new TarInputStream( new FileStream( _sourcePath, FileMode.Open, FileAccess.Read ) ) )
            {           
                TarEntry entry = tarIn.GetNextEntry();

                while ( entry != null )
                {
                    // The same rules apply as for metadata: the match ignores case, and the last
                    // matching entry wins.
                    if ( entry.Name.EndsWith( "hierarchy.xml", StringComparison.CurrentCultureIgnoreCase ) )
                    {
                        byte[] buffer = ReadEntryData( tarIn );
                        ret = System.Text.Encoding.UTF8.GetString( buffer );
                    }

                    entry = tarIn.GetNextEntry();
                }
            }
        }

        return ret;
    }

    public ExperienceHierarchyManager GetHierarchy()
    {
        ExperienceHierarchyManager hierarchy = null;

        // Each call scans the whole archive again through GetRawHierarchy.
        string xml = GetRawHierarchy();

        // Deserialize hierarchy
        if ( ! string.IsNullOrEmpty( xml ) )
        {
            using ( TextReader textReader = new StringReader( xml ) )
            {
                XmlReader reader = XmlReader.Create( textReader );
                ExperienceHierarchyManager manager = new ExperienceHierarchyManager();
                manager.ReadXml( reader );
                hierarchy = manager;
            }
        }

        return hierarchy;
    }

    public IMetaData GetMetadata()
    {
        IMetaData metadata = null;

        // A missing metadata entry gives an empty string and so a null result.
        string xml = GetRawMetadata();

        if ( ! string.IsNullOrEmpty( xml ) )
        {
            using ( TextReader textReader = new StringReader( xml ) )
            {
                XmlReader reader = XmlReader.Create( textReader );
                ExperienceMetadata data = new ExperienceMetadata();
                data.ReadXml( reader );
                metadata = data;
            }
        }

        return metadata;
    }
}
