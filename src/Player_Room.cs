/*
 * Room container that runs playback through its own StateMachine instead of the base class state.
 * Load, Play, Pause, Stop, Seek and the position, state and duration properties all forward to
 * that machine, which Update advances each frame. The room's stored orientation is applied once,
 * on the first Update. The class also decodes a base64 preview image, exposes listener
 * registration for the machine's events, and clears those listeners on destroy.
 */
using UnityEngine;
using UnityEngine.Events;

public class Player_Room : Player_Enrichment, IRoom, IContainer, IEnrichmentPlayer, IMediaPlayer, IMediaLoader
{
	Texture2D _previewTexture;
	private StateMachine _stateMachine = new StateMachine();

	/// <summary>
	/// True from construction, so the first Update applies the rotation once. Only SetRotation
	/// clears it, and the private setter keeps changes inside this class.
	/// </summary>
	private bool _updateRoomRotation = true;
	public bool UpdateRoomRotation { get { return _updateRoomRotation; } private set { _updateRoomRotation = value; } }

	#region Properties
	public RoomEnrichment RoomEnrichmentProps { get { return Enrichment as RoomEnrichment; } }
	public StateMachine StateMachine { get { return _stateMachine; } }
	public override double ActualPosition { get { return StateMachine.ActualPlaybackPosition; } }
	public override PlayMachine.PlayState CurrentPlayState { get { return StateMachine.PlayState; } }
	public override double Duration { get { return StateMachine.Duration; } }
	#endregion

	void Awake()
	{
	}

	/// <summary>
	/// The state machine is advanced before the rotation is applied.
	/// </summary>
	void Update()
	{
		StateMachine.UpdateStateMachine();
		SetRotation();
	}

	void SetRotation()
	{
		if (UpdateRoomRotation)
		{
			UpdateRoomRotation = false;
			// In mouse or touch mode, the vrxplayer product rotates the room and resets the mouse,
			// while other products only reset the rotation and the mouse. Other input modes rotate
			// without resetting the mouse.
			if (Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.MouseMode || Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.MobileTouchMode) //Desktop
			{
				if (BuildProductInfo.ProductType == BuildProductInfo.eProductType.vrxplayer)
				{
					gameObject.transform.rotation = Quaternion.identity;
					// Applies the negated yaw and the roll of the stored orientation. For example,
					// a yaw of 90 gives a -90 turn around Y.
					gameObject.transform.Rotate(new Vector3(0, -RoomEnrichmentProps.Orientation.eulerAngles.y, RoomEnrichmentProps.Orientation.eulerAngles.z));
					Singleton<InputManager>.Instance.ResetMouse();
				}
				else
				{
					gameObject.transform.rotation = Quaternion.identity;
					Singleton<InputManager>.Instance.ResetMouse();
				}
			}
			else
			{
				gameObject.transform.rotation = Quaternion.identity;
				gameObject.transform.Rotate(new Vector3(0, -RoomEnrichmentProps.Orientation.eulerAngles.y, RoomEnrichmentProps.Orientation.eulerAngles.z));
			}
		}
	}

	public void ResetPreviewTexture()
	{
		// The next GetPreviewTexture call allocates a fresh texture from the stored width and
		// height.
		_previewTexture = null;
	}

	/// <summary>
	/// Decodes the stored base64 preview into the preview texture on every call. Bad data yields null,
	/// and with no room data the last texture is returned.
	/// </summary>
	public Texture2D GetPreviewTexture()
	{
		if (RoomEnrichmentProps != null)
		{
			try
			{
				if (_previewTexture == null)
					_previewTexture = new Texture2D(RoomEnrichmentProps.PreviewWidth, RoomEnrichmentProps.PreviewHeight);
				_previewTexture.LoadImage(System.Convert.FromBase64String(RoomEnrichmentProps.PreviewTextureString));
			}
			catch
			{
				_previewTexture = null;
			}
		}
		return _previewTexture;
	}

	public bool HasPreviewTexture()
	{
		// Only checks that the string is non-empty. Whether it decodes is found only in
		// GetPreviewTexture.
		if (!string.IsNullOrEmpty(RoomEnrichmentProps.PreviewTextureString))
		{
			return true;
		}
		return false;
	}

	void OnDestroy()
	{
		// Clears all six event listener lists so that registered callbacks are not invoked after
		// the room is gone.
		if (StateMachine != null)
		{
			StateMachine.OnLoadedEvent.RemoveAllListeners();
			StateMachine.OnPausedEvent.RemoveAllListeners();
			StateMachine.OnPlaybackCompletedEvent.RemoveAllListeners();
			StateMachine.OnPlayingEvent.RemoveAllListeners();
			StateMachine.OnSeekedEvent.RemoveAllListeners();
			StateMachine.OnStoppedEvent.RemoveAllListeners();
		}
	}

	public void SetNetworkMode(PlaySceneManager.NetworkingMode networkMode)
	{
		StateMachine.NetworkingMode = networkMode;
	}

	public bool IsLoading()
	{
		// True for Unloaded, Undefined or ChangingState, and false for any other state such as
		// Playing.
		return StateMachine.PlayState != PlayMachine.PlayState.Unloaded && StateMachine.PlayState != PlayMachine.PlayState.Undefined && StateMachine.PlayState != PlayMachine.PlayState.ChangingState ? false : true;
	}

	public override void Load()
	{
		StateMachine.Load();
	}

	public override void Play()
	{
		StateMachine.Play();
	}

	public override void Pause()
	{
		StateMachine.Pause();
	}

	public override void Stop()
	{
		StateMachine.Stop();
	}

	public override void Seek(double Position, PlayMachine.PlayState actionToBeExecutedAfter = PlayMachine.PlayState.Undefined)
	{
		// The follow-up state defaults to Undefined and is passed on unchanged.
		StateMachine.Seek(Position, actionToBeExecutedAfter);
	}

	#region additional api
	/// <summary>
	/// Thin wrappers over the state machine events. Only the loaded event has a removal wrapper.
	/// </summary>
	public void AddOnLoaded(UnityAction call)
	{
		StateMachine.OnLoadedEvent.AddListener(call);
	}

	public void RemoveAllOnLoadedEventListener()
	{
		StateMachine.OnLoadedEvent.RemoveAllListeners();
	}

	public void AddOnPlaying(UnityAction call)
	{
		StateMachine.OnPlayingEvent.AddListener(call);
	}

	public void AddOnPaused(UnityAction call)
	{
		StateMachine.OnPausedEvent.AddListener(call);
	}

	public void AddOnStopped(UnityAction call)
	{
		StateMachine.OnStoppedEvent.AddListener(call);
	}

	public void AddOnSeeked(UnityAction call)
	{
		StateMachine.OnSeekedEvent.AddListener(call);
	}

	public void AddOnPlaybackCompleted(UnityAction call)
	{
		StateMachine.OnPlaybackCompletedEvent.AddListener(call);
	}
	#endregion
}
