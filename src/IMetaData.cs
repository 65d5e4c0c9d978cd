using System;
using UnityEngine;

public interface IMetaData
{
    /// <summary>
    /// System.Version, so comparisons go by its Major, Minor, Build and Revision fields.
    /// </summary>
    Version ExperienceVersion { get; set; }

    Guid Identifier { get; set; }

    DateTime CreationTime { get; set; }

    string Author { get; set; }

    string Copyright { get; set; }

    string Description { get; set; }

    bool HasAnyBackgroundVideo { get; set; }

    /// <summary>
    /// Only Thumbnail is settable; its width, height and data are exposed read-only beside it.
    /// </summary>
    Texture2D Thumbnail { get; set; }

    int ThumbnailWidth { get; }

    int ThumbnailHeight { get; }

    byte[] ThumbnailData { get; }
}
