/*
 * Tracks the playback state of one media player and relays between a StateMachine and an
 * IPlayMachine player. Public requests such as Load, Play, Pause, Stop and Seek set
 * CurrentPlayState to ChangingState, record the pending ChangingState and call the matching
 * *Intern method on the player. The player later calls back OnLoaded, OnPlaying, OnPaused,
 * OnStopped, OnSeeked or OnPlaybackCompleted. These settle the state and, for non-manual players,
 * notify the StateMachine. Each call of UpdatePlayMachine copies flags, the start offset and the
 * duration from the player. After OnError, every request is answered at once as if it had been
 * reached, until SetUnloaded clears the error.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class PlayMachine {

    /// <summary>
    /// Names the request in progress while CurrentPlayState is ChangingState; None when nothing is
    /// pending.
    /// </summary>
    public enum ChangingState {
        None,
        Load,
        Play,
        Pause,
        Stop,
        Seek
    }

    /// <summary>
    /// ChangingState means a request was sent to the player and its callback has not arrived yet;
    /// Pausing is the settled paused state.
    /// </summary>
    public enum PlayState {
        Undefined,
        Unloaded,
        Loaded,
        ChangingState,
        Playing,
        Pausing,
        Stopped,
        Seeked,
        PlaybackCompleted
    }

    // -- Properties -- //
    private StateMachine _stateMachine;
    private IPlayMachine _playerEnrichment;
    private IEnrichmentProps _enrichmentProperties;

    private GameObject _playerEnrichmentGameObject;

    /// <summary>
    /// Also the name of the scene GameObject looked up in the constructor and the key for fetching
    /// enrichment properties.
    /// </summary>
    public Guid _playerEnrichmentId = Guid.Empty;
    private PlayState _playState = PlayState.Unloaded;
    private ChangingState _changingState = ChangingState.None;
    private UnityEvent _onLoadedEvent = new UnityEvent();
    private VisibilityMode _visibilityMode = VisibilityMode.Visible;

    private bool _isBackgroundMedia;
    private bool _isManualPlayer;
    private bool _isAutoplay;
    private bool _isLoop;
    /// <summary>
    /// Set by OnError and cleared only by SetUnloaded; while it is set, Play, Pause, Stop, Seek and
    /// PlaybackCompleted go straight to OnError.
    /// </summary>
    private bool _isErrorOccurred;

    /// <summary>
    /// Timeline positions; _endPosition is kept equal to _startPosition + _duration by the Duration
    /// setter and by UpdatePlayMachine.
    /// </summary>
    private double _startPosition;
    private double _endPosition;
    private double _duration;

    /// <summary>
    /// Media position waiting to be applied after the pause that starts a seek; -1 means none is
    /// pending.
    /// </summary>
    private double _seekPosition = -1;

    /// <summary>
    /// True when the active scene is named "Edit"; it blocks the changes in SetDisabledMode and the
    /// autoplay in CompleteLoading.
    /// </summary>
    private bool _isCreate = false;

    public PlayMachine(IPlayMachine playerEnrichment, Guid playerEnrichmentId, GameObject enrichmentGameObject) {
        _playerEnrichment = playerEnrichment;
        _playerEnrichmentId = playerEnrichmentId;
        // The object named after the GUID takes precedence; the passed object is used only when no
        // such object is found.
        _playerEnrichmentGameObject = GameObject.Find(_playerEnrichmentId.ToString());
        if (_playerEnrichmentGameObject == null)
            _playerEnrichmentGameObject = enrichmentGameObject;

        var activeSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (activeSceneName.Equals("Edit"))
            _isCreate = true;
    }

    // -- Properties getter and setter -- //

    public UnityEvent OnLoadedEvent { get => _onLoadedEvent; set => _onLoadedEvent = value; }
    public PlayState CurrentPlayState { get => _playState; private set => _playState = value; }
    public ChangingState CurrentChangingState { get => _changingState; private set => _changingState = value; }
    public VisibilityMode VisibilityMode { get => _visibilityMode; private set => _visibilityMode = value; }

    public bool IsBackgroundMedia { get => _isBackgroundMedia; set => _isBackgroundMedia = value; }
    public bool IsManualPlayer { get => _isManualPlayer; set => _isManualPlayer = value; }
    public bool IsAutoplay { get => _isAutoplay; set => _isAutoplay = value; }
    public bool IsLoop { get => _isLoop; set => _isLoop = value; }

    /// <summary>
    /// Setting StartPosition alone does not move EndPosition; UpdatePlayMachine recomputes it after
    /// changing the offset.
    /// </summary>
    public double StartPosition { get => _startPosition; set => _startPosition = value; }
    public double EndPosition => _endPosition;
    public double Duration {
        get => _duration;
        // For example, start 10 and duration 50 give an EndPosition of 60.
        set {
            _duration = value;
            _endPosition = _startPosition + _duration;
        }
    }

    // -- Update -- //
    public void UpdatePlayMachine() {
        // The properties are fetched by id on the first call and then kept;
        // GetNearestValidPlayerPosition returns 0 while they are null.
        if (_enrichmentProperties == null)
            _enrichmentProperties = Singleton<Experience>.Instance.GetEnrichment(this._playerEnrichmentId);

        if (_playerEnrichment != null) {
            if (_playerEnrichment.IsBackgroundMedia() != IsBackgroundMedia)
                IsBackgroundMedia = _playerEnrichment.IsBackgroundMedia();

            if (_playerEnrichment.IsManualPlayer() != IsManualPlayer)
                IsManualPlayer = _playerEnrichment.IsManualPlayer();

            if (_playerEnrichment.IsAutoplay() != IsAutoplay)
                IsAutoplay = _playerEnrichment.IsAutoplay();

            if (_playerEnrichment.IsLoop() != IsLoop)
                IsLoop = _playerEnrichment.IsLoop();

            // The end is recomputed only when the offset changes, because the StartPosition setter
            // does not touch _endPosition.
            if (_playerEnrichment.GetArrangerStartOffset() != StartPosition) {
                StartPosition = _playerEnrichment.GetArrangerStartOffset();
                _endPosition = _startPosition + _duration;
            }

            UpdateDuration();
        }
    }

    /// <summary>
    /// Duration is the span between the player's end and start markers, then clamped to the
    /// StateMachine's duration. It requires _playerEnrichment to be set; UpdatePlayMachine calls it
    /// only inside its null check.
    /// </summary>
    public void UpdateDuration() {
        if ((_playerEnrichment.GetEndMarkerPosition() - _playerEnrichment.GetStartMarkerPosition()) != Duration) {
            Duration = (_playerEnrichment.GetEndMarkerPosition() - _playerEnrichment.GetStartMarkerPosition());
        }

        if (_stateMachine != null) {
            // Example: StateMachine duration 60, start 10, marker span 80; the span exceeds 60, so
            // Duration becomes 60 - 10 = 50 and EndPosition becomes 60. A span of 0 or less is
            // replaced the same way.
            if (Duration > _stateMachine.Duration || Duration <= 0) {
                if (StartPosition > 0) {
                    Duration = _stateMachine.Duration - StartPosition;
                } else {
                    Duration = _stateMachine.Duration;
                }
            }
        }
    }

    /// <summary>
    /// A null argument is ignored and any previous StateMachine is kept; otherwise the player
    /// registers itself with the new one.
    /// </summary>
    public virtual void SetStateMachine(StateMachine stateMachine) {
        if (stateMachine != null) {
            this._stateMachine = stateMachine;
            this._stateMachine.AddPlayer(this);
        }
    }



    // -- Player methods -- //

    public void SetUnloaded() {
        // This is the only place that clears the error flag; the reset to Unloaded lets Load or
        // Play start over.
        _isErrorOccurred = false;
        CurrentPlayState = PlayState.Unloaded;
    }

    public virtual void Load() {
        // Load acts only from Unloaded. The chain then runs through OnLoaded, a seek to the start
        // marker and OnSeeked, which completes the load.
        if (CurrentPlayState == PlayState.Unloaded) {
            CurrentPlayState = PlayState.ChangingState;
            CurrentChangingState = ChangingState.Load;

            if (_playerEnrichment != null) {
                _playerEnrichment.LoadIntern();
            }
        }
    }

    public virtual void Play() {
        if (_isErrorOccurred) {
            this.OnError(ChangingState.Play);
            return;
        }

        // From Unloaded, Play loads first. The pending Play is carried through OnLoaded and
        // OnSeeked, which sets Loaded and calls Play again so that the branch below sends
        // PlayIntern.
        if (CurrentPlayState == PlayState.Unloaded && CurrentPlayState != PlayState.ChangingState) {
            CurrentPlayState = PlayState.ChangingState;
            CurrentChangingState = ChangingState.Play;
            if (_playerEnrichment != null) {
                _playerEnrichment.LoadIntern();
            }
        } else if (CurrentPlayState != PlayState.Unloaded && CurrentPlayState != PlayState.ChangingState && CurrentPlayState != PlayState.Playing) {
            CurrentPlayState = PlayState.ChangingState;
            CurrentChangingState = ChangingState.Play;
            if (_playerEnrichment != null) {
                _playerEnrichment.PlayIntern();
            }
        }
    }

    public virtual void Pause() {
        if (_isErrorOccurred) {
            this.OnError(ChangingState.Pause);
            return;
        }

        // A request made while unloaded, mid-change or already paused is ignored.
        if (CurrentPlayState != PlayState.Unloaded && CurrentPlayState != PlayState.ChangingState && CurrentPlayState != PlayState.Pausing) {
            CurrentPlayState = PlayState.ChangingState;
            CurrentChangingState = ChangingState.Pause;
            if (_playerEnrichment != null) {
                _playerEnrichment.PauseIntern();
            }
        }
    }

    public virtual void Stop() {
        if (_isErrorOccurred) {
            this.OnError(ChangingState.Stop);
            return;
        }

        // Stop is sent from any loaded state that is not mid-change, including Stopped.
        if (CurrentPlayState != PlayState.Unloaded && CurrentPlayState != PlayState.ChangingState) {
            CurrentPlayState = PlayState.ChangingState;
            CurrentChangingState = ChangingState.Stop;
            if (_playerEnrichment != null) {
                _playerEnrichment.StopIntern();
            }
        }
    }

    /// <summary>
    /// A seek takes two steps: the target is converted and stored and the player is paused;
    /// OnPaused then issues SeekIntern, and OnSeeked settles the state.
    /// </summary>
    public virtual void Seek(double position) {
        if (_isErrorOccurred) {
            this.OnError(ChangingState.Seek);
            return;
        }

        if (CurrentPlayState != PlayState.Unloaded && CurrentPlayState != PlayState.ChangingState) {
            CurrentPlayState = PlayState.ChangingState;
            CurrentChangingState = ChangingState.Seek;
            if (_playerEnrichment != null) {
                _seekPosition = GetNearestValidPlayerPosition(position);
                _playerEnrichment.PauseIntern();
            }
        }
    }

    /// <summary>
    /// Completion is reported only when loaded, not mid-change and not already completed; while in
    /// error, completion goes through OnError with None.
    /// </summary>
    public virtual void PlaybackCompleted() {
        if (_isErrorOccurred) {
            this.OnError(ChangingState.None);
            return;
        }

        if (CurrentPlayState != PlayState.Unloaded && CurrentPlayState != PlayState.ChangingState && CurrentPlayState != PlayState.PlaybackCompleted) {
            this.OnPlaybackCompleted();
        }
    }

    /// <summary>
    /// Maps a timeline position to a media position between the start and end markers. With start
    /// 5, end 15, start marker 2 and end marker 12: position 8 gives (8 - 5) + 2 = 5, position 3
    /// gives 2, and position 20 gives 12, or 20 % 15 = 5 when looping.
    /// </summary>
    private double GetNearestValidPlayerPosition(double position) {
        double standardizedPosition = 0;
        if (_enrichmentProperties != null) {
            if (position <= _startPosition) {
                standardizedPosition = _enrichmentProperties.StartMarkerPosition;
            } else if (position >= _endPosition) {
                if (IsLoop) {
                    standardizedPosition = position % _endPosition;
                } else {
                    standardizedPosition = _enrichmentProperties.EndMarkerPosition;
                }
            } else {
                standardizedPosition = (position - _startPosition) + _enrichmentProperties.StartMarkerPosition;
                // The clamp keeps the result inside the markers when the timeline span is longer
                // than the marker span.
                if (standardizedPosition < _enrichmentProperties.StartMarkerPosition) {
                    standardizedPosition = _enrichmentProperties.StartMarkerPosition;
                } else if (standardizedPosition > _enrichmentProperties.EndMarkerPosition) {
                    standardizedPosition = _enrichmentProperties.EndMarkerPosition;
                }
            }
        }
        return standardizedPosition;
    }

    // -- Player "events" -- //

    public void OnLoaded() {
        // With a player, loading continues with a seek to the media position for timeline 0, which
        // is the start marker whenever StartPosition is 0 or more; OnSeeked then finishes the load
        // or play request.
        if (_playerEnrichment != null) {
            var loadedPosition = this.GetNearestValidPlayerPosition(0);
            _playerEnrichment.SeekIntern(loadedPosition);
        } else if (CurrentPlayState == PlayState.ChangingState && CurrentChangingState == ChangingState.Play) {
            this.CurrentPlayState = PlayState.Playing;
            this.CurrentChangingState = ChangingState.None;
            this.Play();
        } else {
            // Without a player no seek step happens, so loading completes here.
            CompleteLoading();
        }
    }

    public void OnPlaying() {
        CurrentPlayState = PlayState.Playing;
        CurrentChangingState = ChangingState.None;
        // The StateMachine is not told about play, pause, stop, seek or completion of manual
        // players.
        if (_stateMachine != null && !_isManualPlayer) {
            _stateMachine.OnPlaying();
        }
    }

    public void OnPaused() {
        // A pause that is the first step of a seek is not reported; the stored position is sent
        // instead and reset to -1.
        if (CurrentPlayState == PlayState.ChangingState && CurrentChangingState == ChangingState.Seek) {
            if (_playerEnrichment != null && _seekPosition >= 0) {
                _playerEnrichment.SeekIntern(_seekPosition);
                _seekPosition = -1;
            }
        } else {
            CurrentPlayState = PlayState.Pausing;
            CurrentChangingState = ChangingState.None;
            if (_stateMachine != null && !_isManualPlayer) {
                _stateMachine.OnPaused();
            }
        }
    }

    public void OnStopped() {
        CurrentPlayState = PlayState.Stopped;
        CurrentChangingState = ChangingState.None;
        if (_stateMachine != null && !_isManualPlayer) {
            _stateMachine.OnStopped();
        }
    }

    public void OnSeeked() {
        // A seek that ends a load request completes the load.
        if (CurrentPlayState == PlayState.ChangingState && CurrentChangingState == ChangingState.Load) {
            CompleteLoading();
        } else if (CurrentPlayState == PlayState.ChangingState && CurrentChangingState == ChangingState.Play) {
            CurrentPlayState = PlayState.Loaded;
            CurrentChangingState = ChangingState.None;
            // The state is set to Loaded before Play, so Play issues the play request to the
            // player.
            this.Play();
        } else {
            // A user seek settles in Seeked, not in the state held before the seek.
            CurrentPlayState = PlayState.Seeked;
            CurrentChangingState = ChangingState.None;
            if (_stateMachine != null && !_isManualPlayer) {
                _stateMachine.OnSeeked();
            }
        }
    }

    public void OnPlaybackCompleted() {
        CurrentPlayState = PlayState.PlaybackCompleted;
        CurrentChangingState = ChangingState.None;
        if (_stateMachine != null && !_isManualPlayer) {
            _stateMachine.OnPlaybackCompleted();
        }
    }

    /// <summary>
    /// Marks the player as failed and zeroes Duration, which sets EndPosition to StartPosition. The
    /// StateMachine is told, even for manual players, that the requested change was reached; for
    /// Load the loaded event is raised as well. Without a StateMachine the state goes straight to
    /// PlaybackCompleted.
    /// </summary>
    public void OnError(ChangingState currentChangingState) {
        _isErrorOccurred = true;
        Duration = 0;

        CurrentChangingState = ChangingState.None;

        if (_stateMachine != null) {
            switch (currentChangingState) {
                case ChangingState.Load:
                    this.CurrentPlayState = PlayState.Loaded;
                    this._stateMachine.OnLoaded();
                    if (this._onLoadedEvent != null) {
                        this._onLoadedEvent.Invoke();
                    }   
                    break;
                case ChangingState.Play:
                    this.CurrentPlayState = PlayState.Playing;
                    this._stateMachine.OnPlaying();
                    break;
                case ChangingState.Pause:
                    this.CurrentPlayState = PlayState.Pausing;
                    this._stateMachine.OnPaused();
                    break;
                case ChangingState.Stop:
                    this.CurrentPlayState = PlayState.Stopped;
                    this._stateMachine.OnStopped();
                    break;
                case ChangingState.Seek:
                    this.CurrentPlayState = PlayState.Seeked;
                    this._stateMachine.OnSeeked();
                    break;
                // None and any other value end as PlaybackCompleted.
                default:
                    this.CurrentPlayState = PlayState.PlaybackCompleted;
                    this._stateMachine.OnPlaybackCompleted();
                    break;
            }
        } else {
            this.CurrentPlayState = PlayState.PlaybackCompleted;
        }
    }

    /// <summary>
    /// In the edit scene nothing changes. Disabled also hides the container; other modes only
    /// record the value and show nothing.
    /// </summary>
    public void SetDisabledMode(VisibilityMode value) {
        if(value == VisibilityMode.Disabled && !_isCreate)
        {
            Singleton<GUIHelper>.Instance.HideGameObject(GetContainer());
            VisibilityMode = value;
        }
        else if (!_isCreate)
            VisibilityMode = value;
    }

    public void ShowEnrichmentContainer() {
        // Only a mode other than Visible, Disabled and Minimized is switched to visible, so
        // disabled and minimized players stay as they are.
        if (VisibilityMode != VisibilityMode.Visible
            && VisibilityMode != VisibilityMode.Disabled
            && VisibilityMode != VisibilityMode.Minimized) {
            VisibilityMode = VisibilityMode.Visible;
            Singleton<GUIHelper>.Instance.ShowGameObject(GetContainer());
        }
    }

    public void HideEnrichmentContainer() {
        // This call never hides background media or disabled players.
        if (VisibilityMode != VisibilityMode.InVisible
            && VisibilityMode != VisibilityMode.Disabled
            && !IsBackgroundMedia) {
            VisibilityMode = VisibilityMode.InVisible;
            Singleton<GUIHelper>.Instance.HideGameObject(GetContainer());
        }
    }

    /// <summary>
    /// The container is the grandparent of the player's object as returned by GUIHelper; the result
    /// is null if the object or its parent is missing.
    /// </summary>
    private GameObject GetContainer() {
        if (_playerEnrichmentGameObject == null) return null;
        var playerItem = Singleton<GUIHelper>.Instance.GetParentFromGameObject(_playerEnrichmentGameObject);
        if (playerItem == null) return null;
        var playerContainer = Singleton<GUIHelper>.Instance.GetParentFromGameObject(playerItem);
        return playerContainer;
    }

    /// <summary>
    /// Loaded is set before the StateMachine and the listeners are told. A manual autoplay player
    /// starts outside the edit scene, so Play runs before the OnLoadedEvent listeners are invoked.
    /// </summary>
    private void CompleteLoading() {
        CurrentPlayState = PlayState.Loaded;
        CurrentChangingState = ChangingState.None;

        if (_stateMachine != null) {
            _stateMachine.OnLoaded();
        }
        if (IsManualPlayer && IsAutoplay && !_isCreate) {
            Play();
        }
        if (this._onLoadedEvent != null) {
            this._onLoadedEvent.Invoke();
        }
    }
}
