/*
 * Reads an experience from a folder on disk. Init stores the root path, and the getters then read
 * metadata.xml, hierarchy.xml and each .xml file in the enrichments folder beneath it. The raw
 * getters return file text, while GetHierarchy and GetMetadata parse that text into
 * ExperienceHierarchyManager and ExperienceMetadata objects. Until Init is given a non-empty path,
 * every getter returns an empty dictionary, an empty string or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class ExperienceSourceDirectory : IExperienceSource
{
    /// <summary>
    /// Root folder of the experience; empty means Init has not been given a path.
    /// </summary>
    string _sourceDirectory = string.Empty;

    public ExperienceSourceDirectory()
    {
    }

    public Dictionary<Guid, string> GetEnrichmentRawData()
    {
        Dictionary<Guid,string> rawData = new Dictionary<Guid, string>();

        if ( ! string.IsNullOrEmpty( _sourceDirectory ) )
        {
            string enrichmentsPath = Path.Combine( _sourceDirectory, "enrichments/" );

            DirectoryInfo enrichmentsDirectory = new DirectoryInfo( enrichmentsPath );
            if ( enrichmentsDirectory.Exists )
            {
                // Only files directly in the enrichments folder are read, because GetFiles with a
                // pattern does not search subfolders.
                FileInfo[] files = enrichmentsDirectory.GetFiles( "*.xml" );
                foreach ( FileInfo file in files )
                {
                    using (StreamReader sr = File.OpenText(file.FullName))
                    {
                        string rawXml = sr.ReadToEnd();

                        // The file name without its extension must parse as a GUID, as in
                        // "<guid>.xml"; any other name makes the Guid constructor throw, and the
                        // whole call fails.
                        Guid enrichmentId = new Guid( Path.GetFileNameWithoutExtension( file.Name ) );
                        MediaType mediaType = MediaType.None;
                        using ( TextReader reader = new StringReader( rawXml ) )
                        {
                            XmlReader xmlReader = XmlReader.Create( reader );
                            // Deserializing the media type runs each file's text through an
                            // XmlReader before the text is added to the result.
                            MediaTypeDeserializer deserializer = new MediaTypeDeserializer();
                            deserializer.ReadXml( xmlReader );
                            mediaType = deserializer.Type;
                        }

                        rawData.Add( enrichmentId, rawXml );
                    }
                }
            }
        }

        return rawData;
    }

    /// <summary>
    /// Init only stores the path and does not check that the folder exists; any non-empty string
    /// returns true.
    /// </summary>
    public bool Init( string SourceDirectory )
    {
        _sourceDirectory = SourceDirectory;

        return ! string.IsNullOrEmpty( _sourceDirectory );
    }

    public string GetRawMetadata()
    {
        string ret = string.Empty;

        if ( ! string.IsNullOrEmpty( _sourceDirectory ) )
        {
            string metadataPath = Path.Combine( _sourceDirectory, "metadata.xml" );

            // Open the file and read the stream into a string.
            FileStream mFile;
            // FileMode.Open throws if metadata.xml is absent, so an initialised source needs that
            // file for both metadata getters.
            mFile = new FileStream( metadataPath, FileMode.Open, FileAccess.Read );

            if ( mFile != null )
            {
                // The whole file is read into one buffer sized from its length and decoded as
                // UTF-8.
                byte[] byteArray = new byte[mFile.Length];
                mFile.Read( byteArray, 0, ( int )mFile.Length );
                ret = System.Text.Encoding.UTF8.GetString( byteArray );
            }
            mFile.Close();
        }

        return ret;
    }

    public string GetRawHierarchy()
    {
        string ret = string.Empty;

        if ( ! string.IsNullOrEmpty( _sourceDirectory ) )
        {
            string hierarchyPath = Path.Combine( _sourceDirectory, "hierarchy.xml" );

            // Open the file and read the stream into a string.
            FileStream mFile;
            // As with metadata, a missing hierarchy.xml makes this throw instead of returning an
            // empty string.
            mFile = new FileStream( hierarchyPath, FileMode.Open, FileAccess.Read );

            if ( mFile != null )
            {
                byte[] byteArray = new byte[mFile.Length];
                mFile.Read( byteArray, 0, ( int )mFile.Length );
                ret = System.Text.Encoding.UTF8.GetString( byteArray );
            }
            mFile.Close();
        }

        return ret;
    }

    public ExperienceHierarchyManager GetHierarchy()
    {
        ExperienceHierarchyManager hierarchy = null;

        // An empty hierarchy text gives a null manager instead of an empty one.
        string xml = GetRawHierarchy();

        // Deserialize hierarchy
        if ( ! string.IsNullOrEmpty( xml ) )
        {
            XmlReader reader = null;
            using ( StringReader textReader = new StringReader( xml ) )
            {
                reader = XmlReader.Create( textReader );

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

        // The metadata object is built fresh from the file text on each call.
        string xml = GetRawMetadata();

        if ( ! string.IsNullOrEmpty( xml ) )
        {
            XmlReader reader = null;
            using ( StringReader textReader = new StringReader( xml ) )
            {
                reader = XmlReader.Create( textReader );

                ExperienceMetadata data = new ExperienceMetadata();
                data.ReadXml( reader );
                metadata = data;
            }
        }

        return metadata;
    }
}
