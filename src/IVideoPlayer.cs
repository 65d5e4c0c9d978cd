/*
 * A video enrichment player exposing a material and a Texture2D getter.
 */
using UnityEngine;

public interface IVideoPlayer : IEnrichmentPlayer, IMediaPlayer, IMediaLoader
{
    Material Material { get; set; }

    Texture2D GetTexture2D();
}
