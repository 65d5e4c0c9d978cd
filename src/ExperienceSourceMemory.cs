/*
 * Serves an in-memory Experience as if it were a packaged source. Metadata and hierarchy come
 * straight from the Experience, and each enrichment is serialized to XML with its media references
 * rewritten to package-relative "content/" paths. For each enrichment, GetEnrichmentRawData
 * temporarily changes the media path or cube face fields on the live property object, serializes
 * it, and then writes the collected original references back. Init must be given a non-null
 * Experience before GetEnrichmentRawData is called, because that method reads the field without a
 * null check.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ExperienceSourceMemory : IExperienceSource
{
    /// <summary>
    /// The experience whose enrichment props are rewritten and restored during
    /// GetEnrichmentRawData; the other getters return empty results while it is null.
    /// </summary>
    Experience _sourceExperience;

    public ExperienceSourceMemory()
    {
    }

    public Dictionary<Guid,string> GetEnrichmentRawData()
    {
        Dictionary<Guid, string> rawData = new Dictionary<Guid, string>();

        // Prefix for rewritten media references, relative to the package root.
        string mediaSubDir = "content/";

        // MediaType.All asks for every enrichment ID, so each one gets an XML entry.
        List<Guid> enrichmentIds = _sourceExperience.EnumerateAllEnrichments( MediaType.All );
        foreach ( Guid enrichmentId in enrichmentIds )
        {
            // originalMediaPath stays null unless the single-file branch runs; the restore step
            // writes it to MediaPath for every enrichment with media props, before the mediaFiles
            // check.
            string originalMediaPath = null;
            string newMediaPath = null;

            IEnrichmentProps enrichmentProps = _sourceExperience.GetEnrichment( enrichmentId );
            IMediaLoaderProps mediaProps = enrichmentProps as IMediaLoaderProps;
            IPictureProps pictureProps = enrichmentProps as IPictureProps;

            if ( enrichmentProps != null )
            {
                // mediaFiles holds the original references in order, and replacementFiles holds
                // the rewritten ones at the same indexes; both the rewrite and the restore rely on
                // that shared order.
                List<string> mediaFiles = new List<string>();
                List<string> replacementFiles = new List<string>();
                PictureEnrichment pictureEnrichment = enrichmentProps as PictureEnrichment;
                // Single-file media is renamed to its GUID under content/. Example:
                // "C:/media/g.mp4", where g is a GUID, becomes "content/g.mp4". Backslashes are
                // turned into forward slashes, which the Path calls split on every system.
                if ( mediaProps != null && ! string.IsNullOrEmpty( mediaProps.MediaPath ) )
                {
                    originalMediaPath = mediaProps.MediaPath;
                    // The normalized string is what the restore step writes back, so a path stored
                    // with backslashes returns with forward slashes.
                    originalMediaPath = originalMediaPath.Replace("\\", "/");
                    Guid mediaId = Guid.Empty;
                    try 
                    {
                        // A file name that is not a GUID, such as "clip.mp4", throws here and gets
                        // a fresh random GUID, so its packaged name differs on each call.
                        mediaId = new Guid( Path.GetFileNameWithoutExtension(originalMediaPath) );
                    } 
                    catch ( Exception e )
                    {
                        // If there is a problem parsing the Media GUID just generate a new one..
                        mediaId = Guid.NewGuid();
                    }
                    string mediaExt = Path.GetExtension( originalMediaPath );
                    // The "D" format gives 32 lowercase hex digits in hyphen-separated groups.
                    string mediaGuid = mediaId.ToString("D");
                    // The extension keeps its dot, as in ".mp4"; a path without an extension gives
                    // the bare GUID.
                    string mediaFilepath = mediaGuid + (string.IsNullOrEmpty(mediaExt) ? string.Empty : mediaExt);
                    newMediaPath = mediaSubDir + mediaFilepath;

                    if ( mediaProps != null )
                    {
                        mediaProps.MediaPath = newMediaPath;
                    }
                }
                else if ( mediaProps != null && pictureProps != null )
                {
                    bool update = false;
                    string filepath = string.Empty;

                    if ( pictureEnrichment != null )
                    {
                        // A face set is used only when all six faces are filled; a partly filled
                        // set contributes nothing. Faces are added as Left, Front, Right, Top,
                        // Back, Bottom, and the index assignments below rely on that order.
                        if ( ! string.IsNullOrEmpty( pictureEnrichment.CubeFaces.Left ) &&
                             ! string.IsNullOrEmpty( pictureEnrichment.CubeFaces.Front ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.CubeFaces.Right ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.CubeFaces.Top ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.CubeFaces.Back ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.CubeFaces.Bottom ) )
                        {
                            mediaFiles.Add( pictureEnrichment.CubeFaces.Left );
                            mediaFiles.Add( pictureEnrichment.CubeFaces.Front );
                            mediaFiles.Add( pictureEnrichment.CubeFaces.Right );
                            mediaFiles.Add( pictureEnrichment.CubeFaces.Top );
                            mediaFiles.Add( pictureEnrichment.CubeFaces.Back );
                            mediaFiles.Add( pictureEnrichment.CubeFaces.Bottom );
                        }

                        // 3D Cube Pictures
                        if ( ! string.IsNullOrEmpty( pictureEnrichment.LeftCubeFaces.Left ) &&
                             ! string.IsNullOrEmpty( pictureEnrichment.LeftCubeFaces.Front ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.LeftCubeFaces.Right ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.LeftCubeFaces.Top ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.LeftCubeFaces.Back ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.LeftCubeFaces.Bottom ) )
                        {
                            // With the mono set and both stereo sets filled, the list holds 18
                            // entries, a count that none of the layouts below match.
                            mediaFiles.Add( pictureEnrichment.LeftCubeFaces.Left );
                            mediaFiles.Add( pictureEnrichment.LeftCubeFaces.Front );
                            mediaFiles.Add( pictureEnrichment.LeftCubeFaces.Right );
                            mediaFiles.Add( pictureEnrichment.LeftCubeFaces.Top );
                            mediaFiles.Add( pictureEnrichment.LeftCubeFaces.Back );
                            mediaFiles.Add( pictureEnrichment.LeftCubeFaces.Bottom );
                        }

                        if ( ! string.IsNullOrEmpty( pictureEnrichment.RightCubeFaces.Left ) &&
                             ! string.IsNullOrEmpty( pictureEnrichment.RightCubeFaces.Front ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.RightCubeFaces.Right ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.RightCubeFaces.Top ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.RightCubeFaces.Back ) && 
                             ! string.IsNullOrEmpty( pictureEnrichment.RightCubeFaces.Bottom ) )
                        {
                            mediaFiles.Add( pictureEnrichment.RightCubeFaces.Left );
                            mediaFiles.Add( pictureEnrichment.RightCubeFaces.Front );
                            mediaFiles.Add( pictureEnrichment.RightCubeFaces.Right );
                            mediaFiles.Add( pictureEnrichment.RightCubeFaces.Top );
                            mediaFiles.Add( pictureEnrichment.RightCubeFaces.Back );
                            mediaFiles.Add( pictureEnrichment.RightCubeFaces.Bottom );
                        }
                    }

                    // Treat like a single media source as a fallback
                    if ( mediaFiles.Count == 0 && mediaProps != null && ! string.IsNullOrEmpty( mediaProps.MediaPath ) )
                    {
                        mediaFiles.Add( mediaProps.MediaPath );
                    }

                    // Unlike the single-file branch, face files keep their own names:
                    // "D:\cube\front.jpg" becomes "content/front.jpg".
                    foreach ( string item in mediaFiles )
                    {
                        filepath = item;
                        filepath = filepath.Replace("\\", "/");
                        string mediaExt = Path.GetExtension( filepath );
                        string mediaFilename = Path.GetFileNameWithoutExtension( filepath );
                        string mediaSubFilepath = mediaFilename + (string.IsNullOrEmpty(mediaExt) ? string.Empty : mediaExt);
                        newMediaPath = mediaSubDir + mediaSubFilepath;

                        replacementFiles.Add( newMediaPath );
                        update = true;
                    }

                    // Updated cube face replacement files
                    if ( update && mediaProps != null )
                    {
                        // The count selects the layout: 1 is a single path,
                        // CubeMapperData.FaceCount entries fill one face set, and twice that count
                        // fills the stereo pair, left first. Any other count leaves the props
                        // unchanged before serialization.
                        if ( replacementFiles.Count == 1 )
                        {
                            // Single media item
                            mediaProps.MediaPath = replacementFiles[0];
                        }
                        else if ( mediaFiles.Count == CubeMapperData.FaceCount && pictureEnrichment != null )
                        {
                            // Indexes 0 to 5 follow the Left, Front, Right, Top, Back, Bottom
                            // order used when the list was filled.
                            pictureEnrichment.CubeFaces.Left    = replacementFiles[0];
                            pictureEnrichment.CubeFaces.Front   = replacementFiles[1];
                            pictureEnrichment.CubeFaces.Right   = replacementFiles[2];
                            pictureEnrichment.CubeFaces.Top     = replacementFiles[3];
                            pictureEnrichment.CubeFaces.Back    = replacementFiles[4];
                            pictureEnrichment.CubeFaces.Bottom  = replacementFiles[5];
                        }
                        else if ( mediaFiles.Count == 2 * CubeMapperData.FaceCount && pictureEnrichment != null )
                        {
                            pictureEnrichment.LeftCubeFaces.Left    = replacementFiles[0];
                            pictureEnrichment.LeftCubeFaces.Front   = replacementFiles[1];
                            pictureEnrichment.LeftCubeFaces.Right   = replacementFiles[2];
                            pictureEnrichment.LeftCubeFaces.Top     = replacementFiles[3];
                            pictureEnrichment.LeftCubeFaces.Back    = replacementFiles[4];
                            pictureEnrichment.LeftCubeFaces.Bottom  = replacementFiles[5];

                            // Indexes 6 to 11 are the second group of six faces, in the same
                            // order.
                            pictureEnrichment.RightCubeFaces.Left   = replacementFiles[6];
                            pictureEnrichment.RightCubeFaces.Front  = replacementFiles[7];
                            pictureEnrichment.RightCubeFaces.Right  = replacementFiles[8];
                            pictureEnrichment.RightCubeFaces.Top    = replacementFiles[9];
                            pictureEnrichment.RightCubeFaces.Back   = replacementFiles[10];
                            pictureEnrichment.RightCubeFaces.Bottom = replacementFiles[11];                           
                        }
                    }
                }

                // Serialization must come after the rewrite and before the restore, so that the
                // XML holds the "content/" references.
                string rawXml = _sourceExperience.SerializeToXml( enrichmentId );

                // Restore the original file references
                if ( mediaProps != null )
                {
                    // The restore uses the same count rules as the rewrite, writing the collected
                    // original references back into the same fields.
                    mediaProps.MediaPath = originalMediaPath;

                    if ( mediaFiles.Count == 1 )
                    {
                        mediaProps.MediaPath = mediaFiles[0];
                    }
                    else if ( mediaFiles.Count == CubeMapperData.FaceCount && pictureEnrichment != null )
                    {
                        pictureEnrichment.CubeFaces.Left    = mediaFiles[0];
                        pictureEnrichment.CubeFaces.Front   = mediaFiles[1];
                        pictureEnrichment.CubeFaces.Right   = mediaFiles[2];
                        pictureEnrichment.CubeFaces.Top     = mediaFiles[3];
                        pictureEnrichment.CubeFaces.Back    = mediaFiles[4];
                        pictureEnrichment.CubeFaces.Bottom  = mediaFiles[5];
                    }
                    else if ( mediaFiles.Count == 2 * CubeMapperData.FaceCount && pictureEnrichment != null )
                    {
                        pictureEnrichment.LeftCubeFaces.Left    = mediaFiles[0];
                        pictureEnrichment.LeftCubeFaces.Front   = mediaFiles[1];
                        pictureEnrichment.LeftCubeFaces.Right   = mediaFiles[2];
                        pictureEnrichment.LeftCubeFaces.Top     = mediaFiles[3];
                        pictureEnrichment.LeftCubeFaces.Back    = mediaFiles[4];
                        pictureEnrichment.LeftCubeFaces.Bottom  = mediaFiles[5];

                        pictureEnrichment.RightCubeFaces.Left   = mediaFiles[6];
                        pictureEnrichment.RightCubeFaces.Front  = mediaFiles[7];
                        pictureEnrichment.RightCubeFaces.Right  = mediaFiles[8];
                        pictureEnrichment.RightCubeFaces.Top    = mediaFiles[9];
                        pictureEnrichment.RightCubeFaces.Back   = mediaFiles[10];
                        pictureEnrichment.RightCubeFaces.Bottom = mediaFiles[11];                           
                    }
                }

                // The stored XML keeps the rewritten references even though the props now hold the
                // originals again.
                rawData.Add( enrichmentId, rawXml );
            }
        }

        return rawData;
    }

    /// <summary>
    /// The argument is stored even when it is null; the return value only reports whether it was
    /// usable.
    /// </summary>
    public bool Init( Experience SourceExperience )
    {
        _sourceExperience = SourceExperience;

        return _sourceExperience != null;
    }

    /// <summary>
    /// Metadata and hierarchy are returned as the Experience's properties give them, without
    /// parsing; both are null before Init.
    /// </summary>
    public IMetaData GetMetadata()
    {
        IMetaData metadata = null;
        if ( _sourceExperience != null )
        {
            metadata = _sourceExperience.MetaData;
        }
        return metadata;
    }

    public ExperienceHierarchyManager GetHierarchy()
    {
        ExperienceHierarchyManager hierarchy = null;
        if ( _sourceExperience != null )
        {
            hierarchy = _sourceExperience.HierarchyManager;
        }
        return hierarchy;
    }

    /// <summary>
    /// The hierarchy XML is serialized anew on each call; the result is empty when the experience
    /// or its manager is missing.
    /// </summary>
    public string GetRawHierarchy()
    {
        string hierarchy = string.Empty;
        if ( _sourceExperience != null && _sourceExperience.HierarchyManager != null )
        {
            hierarchy = _sourceExperience.HierarchyManager.SerializeToXml();
        }
        return hierarchy;
    }

    public string GetRawMetadata()
    {
        string metadata = string.Empty;
        if ( _sourceExperience != null && _sourceExperience.MetaData != null )
        {
            metadata = _sourceExperience.MetaData.SerializeToXml();
        }
        return metadata;
    }
}
