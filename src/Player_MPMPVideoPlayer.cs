/*
 * Wraps an MPMP media player component as a video enrichment player. The base class drives it
 * through LoadIntern, PlayIntern, PauseIntern, StopIntern and SeekIntern, and the MPMP callbacks
 * report back through OnLoaded, OnPlaying, OnPaused, OnSeeked and OnStopped. A seek is only
 * recorded in _scheduledSeekPosition and applied on the next Update. A timer armed on load calls
 * the play handler itself if MPMP does not report play within 250 ms. A VideoStabilizer component
 * feeds progress into the wait-state text, and a finished scan makes Update swap the background
 * media for the stabilized file.
 */
using System;
using monoflow;
using UnityEngine;
using UnityEngine.Events;

public class Player_MPMPVideoPlayer : Player_Enrichment, IVideoPlayer, IEnrichmentPlayer, IMediaPlayer, IMediaLoader
{
	public const string VideoEnrichmentPlaneName = "ImagePlane";

	private MPMP _internalPlayerInstance;
	private Material _internalMaterial;
	/// <summary>
	/// -1 means no seek is pending. SeekIntern stores a position, and Update applies it once, then
	/// resets it to -1.
	/// </summary>
	private double _scheduledSeekPosition = -1;
	/// <summary>
	/// Epoch milliseconds from GetCurrentTime, set when MPMP reports loaded. A positive value arms
	/// the fallback, and a negative value (-250) disarms it. It starts at 0, which is also
	/// disarmed.
	/// </summary>
	private double _fallbackTimerStartTime;
	private double _fallbackTimerEndOffset = 250; //timeoffset in miliseconds
	/// <summary>
	/// Set by the playback-completed callback and cleared at the end of OnMPMPPlay. While it is
	/// set, PauseIntern restarts playback and OnMPMPStop does not report OnStopped.
	/// </summary>
	private bool _isPlaybackCompleted;

	private bool _isStabilizing;
	private string _scanningText = string.Empty;
	private string _exportingText = string.Empty;
	private float _stabilizingProgress;
	private float _stabilizationCalculationValue = -1;

	private VideoStabilizer _stabilizer;
	/// <summary>
	/// Set by OnFinishScan and consumed once by Update, which clears it before doing the
	/// replacement.
	/// </summary>
	private volatile bool _replaceBackgroundMedia;
	/// <summary>
	/// Total frame count from the latest progress callback. It stays 0 if progress was never
	/// reported, and then a finished scan triggers no replacement.
	/// </summary>
	private uint _mediaFrames;
	private bool _cancelStabiScan = false;
	private object backgroundColor;

	/// <summary>
	/// Read by ProgressCallbackFunction. The next progress callback cancels the scan and resets
	/// this flag to false.
	/// </summary>
	public bool CancelStabilizationScan { get { return _cancelStabiScan; } set { _cancelStabiScan = value; } }

	/// <summary>
	/// Marks the enrichment as not stabilized and sets _isStabilizing, so Update starts polling the
	/// stabilizer and showing the wait state.
	/// </summary>
	void OnStartScan()
	{
		MPMPEnrichmentProps.Stabilized = false;
		_isStabilizing = true;
	}

	void OnCancelScan()
	{
		MPMPEnrichmentProps.Stabilized = false;
	}

	void OnFinishScan()
	{
		if (_mediaFrames > 0)
		{
			_replaceBackgroundMedia = true;
		}

	}

	void OnErrorScan()
	{
		MPMPEnrichmentProps.Stabilized = false;
	}

	#region Properties
	/// <summary>
	/// Null when Enrichment is not an MPMPVideoPlayerEnrichment.
	/// </summary>
	public MPMPVideoPlayerEnrichment MPMPEnrichmentProps { get { return Enrichment as MPMPVideoPlayerEnrichment; } }

	/// <summary>
	/// The getter returns MPMP's own video material, not _internalMaterial, and it does not create
	/// the player. The setter goes through GetMPMP, which may add the MPMP component first.
	/// </summary>
	public Material Material
	{
		get
		{
			return _internalPlayerInstance ? _internalPlayerInstance.GetVideoMaterial() : null;
		}
		set
		{
			_internalMaterial = value; 
			if (GetMPMP() != null)
			{
				_internalPlayerInstance.SetVideoMaterial(_internalMaterial, false);
			}
		}
	}

	/// <summary>
	/// 0 when no player exists. Otherwise it is MPMP's GetSeek(false) widened to double.
	/// </summary>
	public override double ActualPosition
	{
		get
		{
			double actualPosition = 0;
			if (GetMPMP() != null)
			{
				actualPosition = (double)_internalPlayerInstance.GetSeek(false);
			}

			return actualPosition;
		}
	}
	#endregion

	void OnDestroy()
	{
	}

	void Awake()
	{
		base.Awake();

		// Callbacks are wired here, so they are active for every scan that this component starts
		// later.
		_stabilizer = gameObject.AddComponent<VideoStabilizer>();
		if (_stabilizer != null)
		{
			_stabilizer.StartScanAction = OnStartScan;
			_stabilizer.CancelScanAction = OnCancelScan;
			_stabilizer.FinishScanAction = OnFinishScan;
			_stabilizer.ErrorAction = OnErrorScan;
			_stabilizer.ProgressCallbackDelegate = ProgressCallbackFunction;
		}
	}

	/// <summary>
	/// Returns 1 after cancelling and 0 otherwise. Progress is a percentage: frame 150 of 600 gives
	/// 25.0. A CurrentFrame of 0 leaves the previous progress value unchanged.
	/// </summary>
	int ProgressCallbackFunction(ulong User, uint CurrentFrame, uint TotalFrames)
	{
		_mediaFrames = TotalFrames;
		if (CancelStabilizationScan)
		{
			CancelStabilizationScan = false;
			if (_stabilizer != null)
			{
				if (_stabilizer.CancelScanAction != null)
				{
					_stabilizer.CancelScanAction();
				}
			}
			return 1;
		}
		if (CurrentFrame > 0) _stabilizingProgress = (float)CurrentFrame / (float)TotalFrames * 100.0f;
		return 0;
	}

	void Update()
	{
		base.Update();
		if (GetMPMP() != null)
		{
			UpdateVolumeIntern();
			// A pending seek during the Seek or Load changing state is applied and reported as
			// seeked. Otherwise, when looping, the seek (set to 0 by OnMPMPPlaybackCompleted) is
			// applied and playback restarts.
			if (CurrentPlayState == PlayMachine.PlayState.ChangingState &&
				(CurrentChangingState == PlayMachine.ChangingState.Seek ||
				CurrentChangingState == PlayMachine.ChangingState.Load) &&
				_scheduledSeekPosition >= 0)
			{
				SeekInternalPlayer();
				OnSeeked();
			}
			else if (IsLoop() && _scheduledSeekPosition >= 0) //loop
			{
				SeekInternalPlayer();
				_internalPlayerInstance.Play();
			}

			// Fallback: if loading happened at T and no play callback came by T+251 ms, the play
			// handler is called here directly.
			if (_fallbackTimerStartTime > 0 && (_fallbackTimerStartTime + _fallbackTimerEndOffset) < GetCurrentTime())
			{
				//deactivates fallback, doesnt start anymore
				_fallbackTimerStartTime = -(_fallbackTimerEndOffset);
				OnMPMPPlay(_internalPlayerInstance);
			}

			// Keeps the clip's source duration equal to the duration MPMP reports. An empty clip
			// is replaced by new Clip(duration, 0).
			double duration = _internalPlayerInstance.GetDuration();
			if (duration > 0 && Enrichment != null && Enrichment.Clip.SourceDuration != duration)
			{
				if (Enrichment.Clip.IsEmpty())
				{
					Enrichment.Clip = new Clip(duration, 0);
				}
				else
				{
					Enrichment.Clip.SourceDuration = duration;
				}
			}
		}

		// While a stabilization runs, the wait state shows the localized format text with progress
		// to one decimal, for example "37.5". On the frame the stabilizer stops, false is passed,
		// which ends the wait state.
		if (_isStabilizing)
		{
			_isStabilizing = _stabilizer.StabilizationRunning;
			if (_stabilizer.IsScanning)
			{
				Singleton<InputManager>.Instance.ActivateWaitState(_isStabilizing, string.Format(_scanningText, _stabilizingProgress.ToString("0.0")), false);
			}
			else if (_stabilizer.IsExporting)
			{
				Singleton<InputManager>.Instance.ActivateWaitState(_isStabilizing, string.Format(_exportingText, _stabilizingProgress.ToString("0.0")), false);
			}
			else
			{
				Singleton<InputManager>.Instance.ActivateWaitState(_isStabilizing, string.Empty, false);
			}

		}
		else if (_replaceBackgroundMedia)
		{
			string replacementMediaPath = _stabilizer.StabilizedFilePath + System.IO.Path.GetExtension(_stabilizer.MediafilePath);
			_replaceBackgroundMedia = false;
			MPMPEnrichmentProps.MediaPath = replacementMediaPath;
			VRMediaItem item = new VRMediaItem(replacementMediaPath);
			if (item.FileItem != null)
			{
				item.FileItem.InitIfNecessary();
				// Blocks this Update in 10 ms sleeps until the media item reports initialized.
				while (item.IsInitialized() == false)
				{
					System.Threading.Thread.Sleep(10);  //wait until initialized
				}

				System.Guid newEnrichmentGuid = Singleton<EditSceneManager>.Instance.ReplaceBackgroundMedia(item.FileItem, MediaCameraMode.None); //keeps same type
				// Guid.Empty means no replacement took place, so no stabilization metadata is
				// written.
				if (newEnrichmentGuid != System.Guid.Empty)
				{
					MPMPVideoPlayerEnrichment enrichmentProps = Singleton<Experience>.Instance.GetEnrichment(newEnrichmentGuid) as MPMPVideoPlayerEnrichment;
					if (enrichmentProps != null)
					{
						enrichmentProps.OriginalVideoFile = _stabilizer.MediafilePath;
						enrichmentProps.StabilizedVideoFile = replacementMediaPath;
						enrichmentProps.Stabilized = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Seeks between SetSeeking(true) and SetSeeking(false), converting the target to float. It
	/// then clears the pending position so the seek is applied only once.
	/// </summary>
	private void SeekInternalPlayer()
	{
		_internalPlayerInstance.SetSeeking(true);
		_internalPlayerInstance.SeekTo(System.Convert.ToSingle(_scheduledSeekPosition));
		_internalPlayerInstance.SetSeeking(false);
		_scheduledSeekPosition = -1;
	}

	public void InitMPMP()
	{
		// Unity's overloaded equality makes this false for a destroyed component. An existing MPMP
		// component is reused before a new one is added, and the callbacks are reassigned on every
		// call.
		if (this != null && gameObject != null)
		{
			if (_internalPlayerInstance == null)
			{
				_internalPlayerInstance = gameObject.GetComponent<MPMP>();
			}
			if (_internalPlayerInstance == null)
			{
				_internalPlayerInstance = gameObject.AddComponent<MPMP>();
			}
			_internalPlayerInstance.OnLoaded = OnMPMPLoaded;
			_internalPlayerInstance.OnPlay = OnMPMPPlay;
			_internalPlayerInstance.OnPause = OnMPMPPause;
			_internalPlayerInstance.OnStop = OnMPMPStop;
			_internalPlayerInstance.OnError = OnMPMPError;
			_internalPlayerInstance.OnPlaybackCompleted = OnMPMPPlaybackCompleted;
		}
	}

	/// <summary>
	/// Lazy accessor, so every method that calls it may create the MPMP component.
	/// </summary>
	public MPMP GetMPMP()
	{
		if (_internalPlayerInstance == null)
		{
			InitMPMP();
		}
		return _internalPlayerInstance;
	}

	public Texture2D GetTexture2D()
	{
		return _internalPlayerInstance? _internalPlayerInstance.GetVideoTexture() : null;
	}

	/// <summary>
	/// Loads both format strings and resets progress even when a stabilization is already running.
	/// Only the start itself is skipped in that case.
	/// </summary>
	public void StartStabilizationScan()
	{
		_stabilizingProgress = 0;
		_scanningText = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_FX_Stabilization_PROGRESS", string.Empty);
		_exportingText = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_FX_Stabilization1_PROGRESS", string.Empty);
		if (_stabilizer != null && !_stabilizer.StabilizationRunning)
		{
			_stabilizer.StereoskopicStabilizationMode = MPMPEnrichmentProps.CameraMode;
			_stabilizer.StartVideoStabilization();
		}
	}

	public bool IsStabilizing()
	{
		return _stabilizer != null && _stabilizer.StabilizationRunning;
	}

	/// <summary>
	/// autoPlay makes MPMP start after loading. OnMPMPPlay then pauses it while in the Load state,
	/// and OnMPMPPause reports OnLoaded.
	/// </summary>
	public override void LoadIntern()
	{
		if (GetMPMP() != null && Enrichment != null)
		{
			_internalPlayerInstance.autoPlay = true;
			_internalPlayerInstance.Load(MPMPEnrichmentProps.MediaPath);
			if (_stabilizer != null && !_stabilizer.StabilizationRunning)
			{
				_stabilizer.MediafilePath = MPMPEnrichmentProps.MediaPath;

				string modeSuffix = string.Empty;
				if (MPMPEnrichmentProps.CameraMode == MediaCameraMode.SideBySide)
				{
					modeSuffix = "_SBS";
				}
				else if (MPMPEnrichmentProps.CameraMode == MediaCameraMode.TopBottom)
				{
					modeSuffix = "_TB";
				}

				System.Guid guid = System.Guid.NewGuid();

				// The output path sits in the source file's directory and uses a new GUID in "D"
				// format plus the mode suffix, with no extension. For example, "clips/a.mp4" in
				// side-by-side mode gives "clips/<guid>_SBS", and ".mp4" is appended at
				// replacement.
				_stabilizer.StabilizedFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_stabilizer.MediafilePath), guid.ToString("D") + modeSuffix);
			}
		}
		SetRendererSortingOrder();
	}

	public override void SetRendererSortingOrder()
	{
		GameObject enrichmentHolder = GameObject.Find(EnrichmentGuid.ToString());
		if (enrichmentHolder != null)
		{
			SetContainerRendererSortingOrder(enrichmentHolder);

			SortingManagerElement enrichmentSortingElement = new SortingManagerElement()
			{
				ElementId = EnrichmentGuid,
				ParentId = Singleton<EditSceneManager>.Instance.CurrentRoomID,
				ElementGameObject = enrichmentHolder
			};
			// Sub-element orders: the video plane is 1 and the interaction controls are 2.
			enrichmentSortingElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(enrichmentHolder, VideoEnrichmentPlaneName), 1));
			enrichmentSortingElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(enrichmentHolder, "Ctrls_EnrichmentInteraction"), 2));

			SortingManagerElement controllerSortingElement = PrepareControllerSortingManagerElement(enrichmentHolder);
			controllerSortingElement.ElementId = enrichmentSortingElement.ElementId; //important keep this
			controllerSortingElement.ParentId = enrichmentSortingElement.ParentId; //important keep this

			Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(enrichmentSortingElement, controllerSortingElement);
		}
	}

	public override void PlayIntern()
	{
		if (GetMPMP() != null)
		{
			// When MPMP already plays, it sends no new play callback here, so OnPlaying is
			// reported directly. Otherwise OnMPMPPlay reports it.
			if (_internalPlayerInstance.IsPlaying())
			{
				OnPlaying();
			}
			else
			{
				_internalPlayerInstance.Play();
			}
		}
	}

	public override void PauseIntern()
	{
		if (GetMPMP() != null)
		{
			if (_internalPlayerInstance.IsPaused())
			{
				Debug.Log("PauseIntern::OnPaused()");
				OnPaused();
			}
			else if (_isPlaybackCompleted)
			{
				Debug.Log("PauseIntern::Play()");
				_internalPlayerInstance.Play();
			}
			else
			{
				Debug.Log("PauseIntern::Pause()");
				_internalPlayerInstance.Pause();
			}
		}
	}

	public override void StopIntern()
	{
		if (GetMPMP() != null)
		{
			_internalPlayerInstance.Stop();
		}
	}

	public override void SeekIntern(double position)
	{
		// Only records the target. Update applies it on a later frame.
		_scheduledSeekPosition = position;
	}

	/// <summary>
	/// Update volume of player. Here also gain is applied.
	/// </summary>

	public override void UpdateVolumeIntern()
	{
		if (GetMPMP() != null)
        {
			if (CurrentPlayState == PlayMachine.PlayState.ChangingState &&
			   (CurrentChangingState == PlayMachine.ChangingState.Load || CurrentChangingState == PlayMachine.ChangingState.Seek))
			{
				// Muted while loading or seeking. Otherwise the volume is InitialVolume times the
				// enrichment volume, for example 0.8 × 0.5 = 0.4.
				_internalPlayerInstance.volume = 0;
			}
			else if (MPMPEnrichmentProps != null)
			{
				_internalPlayerInstance.volume = InitialVolume * MPMPEnrichmentProps.Volume;
			}
		}
	}

	private void OnMPMPLoaded(MPMP instance)
	{
		_fallbackTimerStartTime = GetCurrentTime(); //fallback timer started
	}

	private void OnMPMPPlay(MPMP instance)
	{
		// A play callback disarms the fallback so that Update will not call this handler again.
		if (_fallbackTimerStartTime > 0)
		{
			//deactivates fallback
			_fallbackTimerStartTime = -(_fallbackTimerEndOffset);
		}

		if (GetMPMP() != null)
		{
			// During Load, auto-play is turned off and the player paused. OnMPMPPause then turns
			// that pause into OnLoaded.
			if (CurrentPlayState == PlayMachine.PlayState.ChangingState && CurrentChangingState == PlayMachine.ChangingState.Load) { _internalPlayerInstance.autoPlay = false; _internalPlayerInstance.Pause(); }
			else if (_isPlaybackCompleted && CurrentPlayState == PlayMachine.PlayState.ChangingState &&
				(CurrentChangingState == PlayMachine.ChangingState.Pause || CurrentChangingState == PlayMachine.ChangingState.Seek)) { _internalPlayerInstance.Pause(); }
			else
			{
				OnPlaying();
			}
		}
		// Cleared last so that the branches above still see the completion state.
		_isPlaybackCompleted = false;
	}

	private void OnMPMPPause(MPMP instance)
	{
		if (GetMPMP() != null)
		{
			if (CurrentPlayState == PlayMachine.PlayState.ChangingState && CurrentChangingState == PlayMachine.ChangingState.Load) { OnLoaded(); }
			else
			{
				OnPaused();
			}
		}
	}

	private void OnMPMPStop(MPMP instance)
	{
		if (!_isPlaybackCompleted)
		{
			OnStopped();
		}
	}

	private void OnMPMPPlaybackCompleted(MPMP instance)
	{
		_isPlaybackCompleted = true;

		// During a seek, completion is reported as paused. When looping, the flag is cleared and a
		// seek to 0 is scheduled, which Update applies before replaying.
		if (CurrentPlayState == PlayMachine.PlayState.ChangingState && CurrentChangingState == PlayMachine.ChangingState.Seek) { OnPaused(); }
		else if (IsLoop()) { _isPlaybackCompleted = false; SeekIntern(0); }
	}

	private void OnMPMPError(MPMP instance)
	{
		OnError();
	}

	/// <summary>
	/// Milliseconds since the Unix epoch in UTC. It is used only for the fallback timer
	/// comparisons.
	/// </summary>
	private double GetCurrentTime()
	{
		var epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		double timestamp = (DateTime.UtcNow - epochStart).TotalMilliseconds;
		return timestamp;
	}
}
