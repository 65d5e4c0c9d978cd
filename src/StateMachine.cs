using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The playback timeline of one room, or of a single-file player. It drives the PlayMachine of each
/// enrichment player added to it together, keeps the timeline position while playing, and raises
/// its own events once every player a request went to has reached the requested state.
/// </summary>
public class StateMachine
{
    private readonly List<PlayMachine> _players = new List<PlayMachine>();
    // The players the running request went to; they must all reach _awaitedState.
    private readonly List<PlayMachine> _pending = new List<PlayMachine>();
    private PlayMachine _roomPlayMachine;

    private PlayMachine.PlayState _playState = PlayMachine.PlayState.Unloaded;
    private PlayMachine.PlayState _awaitedState = PlayMachine.PlayState.Undefined;
    private PlayMachine.PlayState _stateBeforeSeek = PlayMachine.PlayState.Undefined;
    private PlayMachine.PlayState _stateAfterSeek = PlayMachine.PlayState.Undefined;

    private double _actualPlaybackPosition;
    private double _seekPosition;
    private float _lastUpdateTime;
    // Set while a request goes out, so that players answering at once do not settle it half-sent.
    private bool _isRequesting;

    public UnityEvent OnLoadedEvent { get; } = new UnityEvent();
    public UnityEvent OnPlayingEvent { get; } = new UnityEvent();
    public UnityEvent OnPausedEvent { get; } = new UnityEvent();
    public UnityEvent OnStoppedEvent { get; } = new UnityEvent();
    public UnityEvent OnSeekedEvent { get; } = new UnityEvent();
    public UnityEvent OnPlaybackCompletedEvent { get; } = new UnityEvent();

    /// <summary>
    /// Unloaded, ChangingState while a request runs, then the state all players reached.
    /// </summary>
    public PlayMachine.PlayState PlayState { get { return _playState; } }

    public double ActualPlaybackPosition { get { return _actualPlaybackPosition; } }

    /// <summary>
    /// Plays the timeline as soon as it has loaded.
    /// </summary>
    public bool IsAutoplay { get; set; }

    /// <summary>
    /// The live-presentation role of the player this timeline belongs to.
    /// </summary>
    public PlaySceneManager.NetworkingMode NetworkingMode { get; set; }

    /// <summary>
    /// The room's own play machine; its marker span, when it has one, is the timeline's length.
    /// </summary>
    public PlayMachine RoomPlayMachine { get { return _roomPlayMachine; } set { _roomPlayMachine = value; } }

    /// <summary>
    /// The room's span when it has one, otherwise the end of the longest clip on the timeline.
    /// </summary>
    public double Duration
    {
        get
        {
            if (_roomPlayMachine != null && _roomPlayMachine.Duration > 0)
                return _roomPlayMachine.Duration;

            double duration = 0;
            foreach (PlayMachine player in _players)
            {
                if (player.EndPosition > duration)
                    duration = player.EndPosition;
            }
            return duration;
        }
    }

    #region Players

    public void AddPlayer(PlayMachine player)
    {
        if (player != null && !_players.Contains(player))
            _players.Add(player);
    }

    public void RemovePlayer(PlayMachine player)
    {
        _players.Remove(player);
        _pending.Remove(player);
    }

    public void ClearPlayer()
    {
        _players.Clear();
        _pending.Clear();
    }

    public void RemoveBackgroundPlayer()
    {
        _players.RemoveAll(player => player.IsBackgroundMedia);
        _pending.RemoveAll(player => player.IsBackgroundMedia);
    }

    #endregion

    #region Requests

    public void Load()
    {
        _actualPlaybackPosition = 0;
        foreach (PlayMachine player in _players.ToArray())
        {
            player.UpdatePlayMachine();
            player.SetUnloaded();
        }
        Request(PlayMachine.PlayState.Loaded, _players, player => player.Load());
    }

    /// <summary>
    /// Starts the players whose time has come; the others are started by UpdateStateMachine when
    /// the position reaches them.
    /// </summary>
    public void Play()
    {
        if (!IsSettled() || _playState == PlayMachine.PlayState.Playing)
            return;
        _lastUpdateTime = Time.time;
        Request(PlayMachine.PlayState.Playing, _players.FindAll(player => !player.IsManualPlayer && IsSettled(player) && IsDue(player, Duration)), player => player.Play());
    }

    public void Pause()
    {
        if (!IsSettled() || _playState == PlayMachine.PlayState.Pausing)
            return;
        Request(PlayMachine.PlayState.Pausing, _players.FindAll(player => !player.IsManualPlayer && IsSettled(player) && player.CurrentPlayState != PlayMachine.PlayState.Pausing), player => player.Pause());
    }

    public void Stop()
    {
        if (!IsSettled())
            return;
        _actualPlaybackPosition = 0;
        Request(PlayMachine.PlayState.Stopped, _players.FindAll(IsSettled), player => player.Stop());
    }

    /// <summary>
    /// Seeks every player to the timeline position, then goes into the given state; Undefined
    /// keeps playing or paused as it was before.
    /// </summary>
    public void Seek(double position, PlayMachine.PlayState stateAfter)
    {
        if (!IsSettled())
            return;
        _stateBeforeSeek = _playState;
        _stateAfterSeek = stateAfter;
        _seekPosition = position < 0 ? 0 : position;
        Request(PlayMachine.PlayState.Seeked, _players.FindAll(player => !player.IsManualPlayer && IsSettled(player)), player => player.Seek(_seekPosition));
    }

    #endregion

    /// <summary>
    /// Runs once a frame: refreshes the players' settings, moves the position on while playing,
    /// starts and ends each player at its own start and end on the timeline, and completes the
    /// timeline at its end.
    /// </summary>
    public void UpdateStateMachine()
    {
        if (_roomPlayMachine != null)
            _roomPlayMachine.UpdatePlayMachine();
        foreach (PlayMachine player in _players.ToArray())
            player.UpdatePlayMachine();

        float now = Time.time;
        if (_playState == PlayMachine.PlayState.Playing)
        {
            _actualPlaybackPosition += now - _lastUpdateTime;
            double duration = Duration;
            bool isAtEnd = duration > 0 && _actualPlaybackPosition >= duration;

            foreach (PlayMachine player in _players.ToArray())
            {
                if (player.IsManualPlayer || isAtEnd)
                    continue;
                if (IsDue(player, duration))
                {
                    player.ShowEnrichmentContainer();
                    if (IsSettled(player) && player.CurrentPlayState != PlayMachine.PlayState.Playing && player.CurrentPlayState != PlayMachine.PlayState.PlaybackCompleted)
                        player.Play();
                }
                else
                {
                    if (player.CurrentPlayState == PlayMachine.PlayState.Playing && _actualPlaybackPosition >= player.EndPosition)
                        player.PlaybackCompleted();
                    player.HideEnrichmentContainer();
                }
            }

            if (isAtEnd)
            {
                _actualPlaybackPosition = duration;
                Request(PlayMachine.PlayState.PlaybackCompleted, _players.FindAll(player => !player.IsManualPlayer && player.CurrentPlayState == PlayMachine.PlayState.Playing), player => player.PlaybackCompleted());
            }
        }
        _lastUpdateTime = now;
    }

    #region Player callbacks

    public void OnLoaded()
    {
        CheckPending(PlayMachine.PlayState.Loaded);
    }

    public void OnPlaying()
    {
        CheckPending(PlayMachine.PlayState.Playing);
    }

    public void OnPaused()
    {
        CheckPending(PlayMachine.PlayState.Pausing);
    }

    public void OnStopped()
    {
        CheckPending(PlayMachine.PlayState.Stopped);
    }

    public void OnSeeked()
    {
        CheckPending(PlayMachine.PlayState.Seeked);
    }

    public void OnPlaybackCompleted()
    {
        CheckPending(PlayMachine.PlayState.PlaybackCompleted);
    }

    #endregion

    #region Inner workings

    private void Request(PlayMachine.PlayState awaitedState, List<PlayMachine> players, System.Action<PlayMachine> request)
    {
        _playState = PlayMachine.PlayState.ChangingState;
        _awaitedState = awaitedState;
        _pending.Clear();
        _pending.AddRange(players);
        _isRequesting = true;
        foreach (PlayMachine player in _pending.ToArray())
            request(player);
        _isRequesting = false;
        CheckPending(awaitedState);
    }

    /// <summary>
    /// Settles the running request once every player it went to has reached the awaited state.
    /// </summary>
    private void CheckPending(PlayMachine.PlayState reachedState)
    {
        if (_isRequesting || _playState != PlayMachine.PlayState.ChangingState || reachedState != _awaitedState)
            return;
        foreach (PlayMachine player in _pending)
        {
            if (!HasReached(player, reachedState))
                return;
        }
        _pending.Clear();
        _awaitedState = PlayMachine.PlayState.Undefined;
        _playState = reachedState;

        switch (reachedState)
        {
            case PlayMachine.PlayState.Loaded:
                OnLoadedEvent.Invoke();
                if (IsAutoplay)
                    Play();
                break;
            case PlayMachine.PlayState.Playing:
                _lastUpdateTime = Time.time;
                OnPlayingEvent.Invoke();
                break;
            case PlayMachine.PlayState.Pausing:
                OnPausedEvent.Invoke();
                break;
            case PlayMachine.PlayState.Stopped:
                OnStoppedEvent.Invoke();
                break;
            case PlayMachine.PlayState.Seeked:
                _actualPlaybackPosition = _seekPosition;
                PlayMachine.PlayState stateAfter = _stateAfterSeek == PlayMachine.PlayState.Undefined ? _stateBeforeSeek : _stateAfterSeek;
                OnSeekedEvent.Invoke();
                if (stateAfter == PlayMachine.PlayState.Playing)
                    Play();
                else if (stateAfter == PlayMachine.PlayState.Pausing)
                    Pause();
                break;
            case PlayMachine.PlayState.PlaybackCompleted:
                OnPlaybackCompletedEvent.Invoke();
                break;
        }
    }

    /// <summary>
    /// A loaded manual player may already have started itself (autoplay), so for loading only its
    /// leaving the load counts.
    /// </summary>
    private static bool HasReached(PlayMachine player, PlayMachine.PlayState state)
    {
        if (state == PlayMachine.PlayState.Loaded)
            return player.CurrentPlayState != PlayMachine.PlayState.Unloaded && player.CurrentChangingState != PlayMachine.ChangingState.Load;
        return player.CurrentPlayState == state;
    }

    private bool IsSettled()
    {
        return _playState != PlayMachine.PlayState.Unloaded && _playState != PlayMachine.PlayState.ChangingState;
    }

    private static bool IsSettled(PlayMachine player)
    {
        return player.CurrentPlayState != PlayMachine.PlayState.Unloaded && player.CurrentPlayState != PlayMachine.PlayState.ChangingState;
    }

    /// <summary>
    /// A player runs from its start to its end on the timeline; a looping one, or any one on a
    /// timeline without length (a still room), to the timeline's end.
    /// </summary>
    private bool IsDue(PlayMachine player, double duration)
    {
        return _actualPlaybackPosition >= player.StartPosition && (player.IsLoop || duration <= 0 || _actualPlaybackPosition < player.EndPosition);
    }

    #endregion
}
