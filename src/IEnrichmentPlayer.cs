/*
 * Adds an enrichment's Guid, position, duration and play-machine states to playing and loading,
 * along with parenting, state-machine wiring and renderer sorting.
 */
using System;

public interface IEnrichmentPlayer : IMediaPlayer, IMediaLoader
{
    Guid EnrichmentGuid { get; set; }

    double ActualPosition { get; set; }

    double Duration { get; set; }

    PlayMachine.PlayState CurrentPlayState { get; }

    PlayMachine.ChangingState CurrentChangingState { get; }

    bool SetEnrichmentParent();

    void SetStateMachine(StateMachine stateMachine);

    void SetRendererSortingOrder();
}
