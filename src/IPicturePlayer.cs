/*
 * A picture enrichment player that also exposes a settable Material.
 */
using UnityEngine;

public interface IPicturePlayer : IEnrichmentPlayer, IMediaLoader, IMediaPlayer
{
    Material Material { get; set; }
}
