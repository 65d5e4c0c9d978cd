/*
 * A room is a container that can also play and load like an enrichment. It owns a state machine
 * and a preview texture, and it accepts UnityAction listeners for loading and playback events.
 */
using UnityEngine;
using UnityEngine.Events;

public interface IRoom : IContainer, IEnrichmentPlayer, IMediaPlayer, IMediaLoader
{
    StateMachine StateMachine { get; }

    void ResetPreviewTexture();

    Texture2D GetPreviewTexture();

    bool HasPreviewTexture();

    void AddOnLoaded(UnityAction call);

    /// <summary>
    /// Only the loaded listeners can be removed in bulk through this interface.
    /// </summary>
    void RemoveAllOnLoadedEventListener();

    void AddOnPlaying(UnityAction call);

    void AddOnPaused(UnityAction call);

    void AddOnStopped(UnityAction call);

    void AddOnSeeked(UnityAction call);

    void AddOnPlaybackCompleted(UnityAction call);
}
