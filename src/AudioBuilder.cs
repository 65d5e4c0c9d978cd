/*
 * Sets up the audio-specific parts of an enrichment on top of the shared Builder steps. It hands
 * the player the AudioSource from a child object, and copies the enrichment's stored initial
 * volume onto its player. Each step does nothing when the data it needs is missing.
 */
using System;
using UnityEngine;

public class AudioBuilder : Builder
{
    public AudioBuilder(CreationObject creationObject)
    {
        _creationObject = creationObject;
    }
    public void SetAudioSource()
    {
        if (_creationObject == null || _creationObject.EnrichmentGameObject == null || _creationObject.EnrichmentPlayer == null)
            return;
        GameObject PlayAt = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_creationObject.EnrichmentGameObject, "PlayAtPosition");
        // The player must be a Player_Audio, because the direct cast throws otherwise. If the
        // child has no AudioSource, the player receives null.
        if (PlayAt != null)
        {
            ((Player_Audio)_creationObject.EnrichmentPlayer).AudioSource = PlayAt.GetComponent<AudioSource>();
        }
    }

    public void SetInitialVolume()
    {
        if (_creationObject == null || _creationObject.EnrichmentId == Guid.Empty)
            return;
        // Both the player and the settings are fetched by id from the Experience registry, not
        // from the CreationObject's cached references. A type mismatch on either makes the as-cast
        // null and skips the copy.
        Player_Enrichment player = Singleton<Experience>.Instance.GetEnrichmentPlayer(_creationObject.EnrichmentId) as Player_Enrichment;
        AudioEnrichment audioEnrichment = Singleton<Experience>.Instance.GetEnrichment(_creationObject.EnrichmentId) as AudioEnrichment;
        if (player != null && audioEnrichment != null)
        {
            player.InitialVolume = audioEnrichment.InitialVolume;
        }
    }
}
