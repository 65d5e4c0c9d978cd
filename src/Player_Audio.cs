/*
 * Plays an audio enrichment through a uAudioPlayer component and reports each finished step back
 * to the PlayMachine through the base class callbacks. Update polls the player every frame. It
 * notices when a file has a duration, finishes a pending load, reloads at the end when looping,
 * restarts playback after a reload, and reports a seek once 125 ms have passed. Seeking and
 * reloading go through ExecuteLoad, which rewinds and reloads the file. An AudioSource must be
 * assigned before the load, play, pause, stop and seek hooks reach the player.
 */
using System.Diagnostics;
using System;
using uAudio;
using UnityEngine.UI;
using UnityEngine;
using System.IO;

public class Player_Audio : Player_Enrichment {
	private uAudioPlayer _internalAudioPlayer;
	private AudioSource _audioSource;
	private bool _isLooping;
	private bool _isLoaded;
	private bool _isReloading;
	private bool _isSeeking;
	private Stopwatch _stopwatch = new Stopwatch();

	public AudioEnrichment AudioEnrichmentProps {
		get {
			return Enrichment as AudioEnrichment;
		}
	}

	/// <summary>
	/// Reports 0 until both the player and an AudioSource exist.
	/// </summary>
	public override double ActualPosition {
		get {
			double position = 0;
			if (_internalAudioPlayer != null && AudioSource != null) {
				position = _internalAudioPlayer.CurrentTime.TotalSeconds;
			}
			return position;
		}
	}

	public AudioSource AudioSource {
		get {
			return _audioSource;
		}
		set {
			_audioSource = value;
			if (_internalAudioPlayer != null) {
				_internalAudioPlayer.myAudioSource = _audioSource;
			}
			if (_audioSource != null) {
				// A spatialBlend of 0.7 mixes mostly 3D with some 2D sound, and a dopplerLevel of
				// 0 turns off pitch shifts caused by movement.
				_audioSource.spatialBlend = 0.7f;
				_audioSource.dopplerLevel = 0.0f;
			}
		}
	}

	private void Awake() {
		base.Awake();
		_internalAudioPlayer = gameObject.GetComponent<uAudioPlayer>();
		if (_internalAudioPlayer == null) {
			_internalAudioPlayer = gameObject.AddComponent<uAudioPlayer>();
		}
		if(_internalAudioPlayer != null) {
			// Clearing the listeners first leaves Reload as the only handler, even when a
			// uAudioPlayer was already on the object.
			_internalAudioPlayer.onReloadNeeded.RemoveAllListeners();
			_internalAudioPlayer.onReloadNeeded.AddListener(Reload);
		}
	}

	private void Update() {
		base.Update();
		if (Enrichment != null) {			
			UpdateVolumeIntern();
			// _isLoaded latches true the first time the player reports a positive SourceDuration,
			// and LoadIntern clears it again.
			if (!_isLoaded && _internalAudioPlayer != null && AudioSource != null && _internalAudioPlayer.SourceDuration > 0) {
				_isLoaded = true;
			}
			// Finishing a load pauses the player so it stays silent until Play. It also stores the
			// duration: an empty clip becomes a clip of the full length, and otherwise only
			// SourceDuration is updated.
			if (CurrentPlayState == PlayMachine.PlayState.ChangingState && CurrentChangingState == PlayMachine.ChangingState.Load && _isLoaded) {
				if(_internalAudioPlayer != null && AudioSource != null) {
					_internalAudioPlayer.Pause();
				}
				if (Enrichment.Clip.IsEmpty()) {
					Enrichment.Clip = new Clip(_internalAudioPlayer.SourceDuration, 0);
				} else {
					Enrichment.Clip.SourceDuration = _internalAudioPlayer.SourceDuration;
				}
				OnLoaded();
			}
			// isLoopReloadStarted keeps the restart check below from running in the same frame
			// that a loop reload began.
			bool isLoopReloadStarted = false;
			// _isLooping makes reaching the end trigger Reload only once until playback starts
			// again.
			if (_internalAudioPlayer != null && IsLoop() && !_isLooping) {
				if (_internalAudioPlayer.CurrentTime.TotalSeconds >= _internalAudioPlayer.SourceDuration) {
					_isLooping = true;
					Reload();
					isLoopReloadStarted = true;
				}
			}
			// A reload counts as done once the reported position passes the check against
			// SourceDuration again; playback is then started and both flags clear.
			if (!isLoopReloadStarted && _isReloading && _internalAudioPlayer != null) {
				if (_internalAudioPlayer.CurrentTime.TotalMilliseconds < _internalAudioPlayer.SourceDuration) {
					_isReloading = false;
					if(_isLooping) {
						_isLooping = false;
					}
					_internalAudioPlayer.Play(null);
				}
			}
			// OnSeeked fires only after 125 ms have passed since the first SeekIntern of a burst,
			// so repeated seeks within that time produce a single OnSeeked.
			if(_isSeeking && _stopwatch.ElapsedMilliseconds > 125) {
				_isSeeking = false;
				_stopwatch.Reset();
				OnSeeked();
			}
		}
	}

	public string GetSongTitle() {
		string title = string.Empty;
		if (_internalAudioPlayer != null && AudioSource != null) {
			title = _internalAudioPlayer.AudioTitle;
		}
		return title;
	}

	public override void LoadIntern() {
		if (_internalAudioPlayer != null && AudioSource != null && Enrichment != null) {
			_isLoaded = false;
			UpdateVolumeIntern();
			if(!string.IsNullOrEmpty(_internalAudioPlayer.AudioTitle)) {
				_internalAudioPlayer.Stop();
			}
			_internalAudioPlayer.SetFile(AudioEnrichmentProps.MediaPath);
			// Exceptions from LoadFile are caught, so the name and sorting order are still set;
			// completion still waits for Update to see a positive SourceDuration.
			try {
				_internalAudioPlayer.LoadFile(AudioEnrichmentProps.MediaPath);
			} catch (Exception ) {			
			}
			// The name is the file name without folder or extension, e.g. "sounds/rain.mp3" gives
			// "rain".
			Enrichment.Name = Path.GetFileNameWithoutExtension(AudioEnrichmentProps.MediaPath);

			SetRendererSortingOrder();
		}
	}

	public override void PlayIntern() {
		if (_internalAudioPlayer != null && !_internalAudioPlayer.IsPlaying && AudioSource != null && AudioEnrichmentProps != null) {
			_internalAudioPlayer.Play(_internalAudioPlayer.CurrentTime);
		}
		// OnPlaying is reported even when the guard skips Play, for example when the player is
		// already playing.
		OnPlaying();
	}

	public override void PauseIntern() {
		if (_internalAudioPlayer != null && _internalAudioPlayer.IsPlaying && AudioSource != null) {
			_internalAudioPlayer.Pause();
		}
		OnPaused();
	}

	public override void StopIntern() {
		if (_internalAudioPlayer != null && AudioSource != null) {
			_internalAudioPlayer.Stop();
		}
		OnStopped();
	}

	public override void SeekIntern(double position) {
		if (_internalAudioPlayer != null && AudioSource != null) {
			_isSeeking = true;
			if (!_stopwatch.IsRunning) {
				_stopwatch = Stopwatch.StartNew();
			}
			// ExecuteLoad rewinds to 0 and reloads the file before the target position is applied,
			// so the position set on the next line is the one that stays.
			ExecuteLoad();
			_internalAudioPlayer.ChangeCurrentTime(TimeSpan.FromSeconds(position));
		}
	}

	public override void UpdateVolumeIntern() {
		if (_internalAudioPlayer != null && AudioSource != null) {
			if (CurrentPlayState == PlayMachine.PlayState.ChangingState && 
				(CurrentChangingState == PlayMachine.ChangingState.Load || CurrentChangingState == PlayMachine.ChangingState.Seek)) {
				// The back end is muted while loading or seeking, so the rewind and reload are not
				// heard.
				_internalAudioPlayer.Volume_BackEnd = 0;
			} else {
				if (AudioEnrichmentProps != null) {
					// With a Volume_Offset of 0 the back-end volume is forced to 1. Otherwise the
					// volume is InitialVolume times the enrichment volume, e.g. 0.8 × 0.5 = 0.4.
					if (_internalAudioPlayer.Volume_Offset == 0) {
						_internalAudioPlayer.Volume_BackEnd = 1;
					} else {
						_internalAudioPlayer.Volume = InitialVolume * AudioEnrichmentProps.Volume;
					}
				}
			}
		}
	}

	public void Reload() {
		// The _isReloading guard ignores further reload requests until Update starts playback
		// again.
		if (!_isReloading) {
			_isReloading = true;
			ExecuteLoad();
		}
	}

	private void ExecuteLoad() {
		// Pauses and rewinds to 0 before reloading, so LoadIntern works on a paused, rewound
		// player.
		_internalAudioPlayer.Pause();
		_internalAudioPlayer.ChangeCurrentTime(TimeSpan.FromSeconds(0));
		LoadIntern();
	}

	public override void SetRendererSortingOrder() {
		GameObject audioObject = GameObject.Find(EnrichmentGuid.ToString());
		if (audioObject != null) {
			SetContainerRendererSortingOrder(audioObject);
			// The audio object and the room controller are registered as a pair that shares the
			// same element and parent ids.
			SortingManagerElement element = new SortingManagerElement() { ElementId = EnrichmentGuid, ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID, ElementGameObject = audioObject };
			SortingManagerElement controllerElement = PrepareControllerSortingManagerElement(audioObject);
			controllerElement.ElementId = element.ElementId;
			controllerElement.ParentId = element.ParentId;
			Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(element, controllerElement);
		}
	}

	private void OnDestroy() {
		if(_internalAudioPlayer != null) {
			_internalAudioPlayer.Stop();
			_internalAudioPlayer.Dispose();
			_internalAudioPlayer = null;
			// Stopping and disposing the player and then forcing a collection releases the
			// player's resources as the object goes away.
			GC.Collect();
		}
	}
}
