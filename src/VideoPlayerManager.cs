using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using monoflow;

/// <summary>
/// Drives one video through a state machine that both this class and the player from
/// EnrichmentPlayerFactory use. GUI actions and enrichment volume changes go in, and load, stop and
/// completion events come back to the private handlers at the end.
/// </summary>
public class VideoPlayerManager : PlayerManager
{
	private MPMPVideoPlayerEnrichment _enrichment;
	private Player_MPMPVideoPlayer _mpmpVideoPlayer;
	private System.Guid _roomEnrichmentId = System.Guid.Empty;
	private System.Guid _enrichmentId = System.Guid.Empty;
	private StateMachine _stateMachine = new StateMachine();
	/// <summary>
	/// Set only while a load requested by LoadVideoFile is pending, so that ExecuteLoad, reached
	/// from OnStopped, loads only for that request and not after a plain stop.
	/// </summary>
	private bool _isLoadingVideoFile;

	public const bool IsUnityPlayerActivated = false;

	/// <summary>
	/// The player must be created before SetVideoFile, and SetVideoFile only stores the path.
	/// Loading starts later, when SwitchMaterial calls LoadVideoFile.
	/// </summary>
	public override void InitPlayer(string filePath, string fileName)
	{
		GetSettings();
		InitVideoPlayer();

		// Init an first video on start
		if (!String.IsNullOrEmpty(filePath) && !String.IsNullOrEmpty(fileName))
		{
			SetVideoFile(filePath, fileName);
		}
	}

	public override void InitVisibilityOfGameObjects()
	{
		Singleton<GUIHelper>.Instance.ShowGameObject(_guiComponents[PlaySceneManager.FullPlayerName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.FullPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.FullPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.HalfPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.HalfPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.FlatPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.FlatPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.HalfPlayerName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.FlatPlayerName]);
	}

	/// <summary>
	/// The state machine is updated first, so Duration and ActualPlaybackPosition are current
	/// before they are copied into the fields that SeekPlayer reads.
	/// </summary>
	public override void UpdateSliderPosition()
	{
		//Handle slider position
		_stateMachine.UpdateStateMachine();

		_mediaLength = _stateMachine.Duration;
		_currentPosition = _stateMachine.ActualPlaybackPosition;

		float videoCurrentPosition = Convert.ToSingle(_currentPosition);
		float VideoMediaLength = Convert.ToSingle(_mediaLength);
		SetPlaybackTextCurrentPosition(videoCurrentPosition, VideoMediaLength);
		SetPlaybackTextLeftOver(videoCurrentPosition, VideoMediaLength);
		SetPlaybackProgressBar(videoCurrentPosition, VideoMediaLength);
	}

	/// <summary>
	/// The local flag is flipped before the state machine is told, so the icon refresh at the end
	/// shows the new state.
	/// </summary>
	public override void PlayOrPausePlayer()
	{
		if (_isPlaying)
		{
			_isPlaying = false;
			_stateMachine.Pause();
		}
		else
		{
			_isPlaying = true;
			_stateMachine.Play();
		}
		SetPlaySceneControllerIcon();
	}	

	public override void StopPlayer()
	{
		// A stop from here also raises OnStopped, but ExecuteLoad does nothing unless a load is
		// pending.
		_isPlaying = false;
		_stateMachine.Stop();
	}

	public override void SeekPlayer(Vector2 hitPoint)
	{
		// The hit point is mapped against _mediaLength as last read by UpdateSliderPosition.
		_seekToPosition = GetSeekToPosition(hitPoint, _mediaLength);	
		_stateMachine.Seek(_seekToPosition, PlayMachine.PlayState.Undefined);
	}

	public override void RewindToStart()
	{
		_seekToPosition = 0;
		_stateMachine.Seek(_seekToPosition, PlayMachine.PlayState.Undefined);
	}

	public override void SetVolume(float volume)
	{	
		// The value is passed through CheckVolumeRange with 1 as its limit. Anything under 0.005
		// then becomes silence: 0.004 turns into 0 and is muted, while 0.01 is kept and unmuted.
		Volume = CheckVolumeRange(volume, 1);

		if (Volume < 0.005) 
		{
			Volume = 0f;
			IsMuteActivated = true;
		}
		else 
		{
			IsMuteActivated = false;
		}
		_enrichment.Volume = Volume;
		SetVolumeLevel (Volume);
	}

	/// <summary>
	/// Each step adds 0.1 and always ends mute, so from 0 the volume becomes 0.1 and audible.
	/// </summary>
	public override void IncreaseVolume()
	{
		Volume = Volume + 0.1f;
		Volume = CheckVolumeRange(Volume, 1);
		IsMuteActivated = false;

		_enrichment.Volume = Volume;
		SetVolumeLevel (Volume);
	}

	public override void DecreaseVolume()
	{	
		// Mute turns on only when the result after the range check is not above 0. For example,
		// 0.1 minus 0.1 gives 0, which is muted.
		Volume = Volume - 0.1f;
		Volume = CheckVolumeRange(Volume, 1);

		if (Volume > 0)
		{
			IsMuteActivated = false;
		}
		else
		{
			IsMuteActivated = true;
		}
		
		_enrichment.Volume = Volume;
		SetVolumeLevel (Volume);
	}

	/// <summary>
	/// Muting sends 0 to the enrichment and the level display but keeps Volume, so unmuting can
	/// bring the stored level back.
	/// </summary>
	public override void ChangeMuteState()
	{
		if(IsMuteActivated)
		{
			// A stored level of 0 would still be silent, so unmuting goes through IncreaseVolume
			// and sets it to 0.1.
			if (Volume == 0)
			{
				IncreaseVolume();
			}
			else
			{
				IsMuteActivated = false;

				_enrichment.Volume = Volume;
				SetVolumeLevel (Volume);
			}
		}
		else
		{
			IsMuteActivated = true;

			//Amplitude is 0 to 1.0
			_enrichment.Volume = 0;
			SetVolumeLevel (0);
		}
	}

	/// <summary>
	/// The icon changes only while the Play menu is shown. It shows the action the button would
	/// take, so play while paused and pause while playing.
	/// </summary>
	public override void SetPlaySceneControllerIcon()
	{
		if(PlaySceneController.CurrentMenu == PlaySceneControl.ControllerMenu.Play)
		{
			if(!_isPlaying)
			{
				PlaySceneController.SetButtonIcon ("ic_quaderen_play");
			}
			else
			{
				PlaySceneController.SetButtonIcon ("ic_quaderen_pause");
			}
		}
	}

	public override void UpdateCameraMode ()
	{
		SwitchPlayerGameObject();
	}

	/// <summary>
	/// The material is chosen from _playerMode and set on both the matching sphere or plane and the
	/// video player. The video is then reloaded, so every material switch starts a fresh load.
	/// </summary>
	public override void SwitchMaterial()
	{
		Material mat = null;

		switch(_playerMode)
		{
			// Both flat stereo layouts use the same material, on both the left and the right
			// plane.
			case PlayerMode.SideBySideFlatPlayer:
			case PlayerMode.TopBottomFlatPlayer:
				mat = Resources.Load("Materials/Flat_3D_TB_SBS.unlit") as Material;
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.FlatPlayerLeftName], mat);
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.FlatPlayerRightName], mat);
				break;
			case PlayerMode.HalfPlayer:
				mat = Resources.Load("Materials/PanoramicPlayerPicture180") as Material;
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.HalfPlayerName], mat);
				break;
			case PlayerMode.SideBySideHalfPlayer:
				mat = Resources.Load("Materials/Panoramic180_3D_SBS") as Material;
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.HalfPlayerName], mat);
				break;
			case PlayerMode.TopBottomHalfPlayer:
				mat = Resources.Load("Materials/Panoramic180_3D_TB") as Material;
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.HalfPlayerName], mat);
				break;
			case PlayerMode.FullPlayer:
				mat = Resources.Load("Materials/PanoramicPlayerVideo360") as Material;
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.FullPlayerName], mat);
				break;
			case PlayerMode.SideBySideFullPlayer:
				mat = Resources.Load("Materials/Panoramic360_3D-SBS") as Material;
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.FullPlayerName], mat);
				break;
			case PlayerMode.TopBottomFullPlayer:
				mat = Resources.Load("Materials/Panoramic360_3D-TB") as Material;
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.FullPlayerName], mat);
				break;
			// Any other mode falls back to the single flat plane.
			default:
				mat = Resources.Load("Materials/MaterialPlayerVideo.unlit") as Material;
				Singleton<GUIHelper>.Instance.SetMaterialToGameObject(_guiComponents[PlaySceneManager.FlatPlayerName], mat);
				break;
		}

		_mpmpVideoPlayer.Material = mat;
		LoadVideoFile();
	}


	private void InitVideoPlayer()
	{
		GameObject videoObject = new GameObject("Player_VideoPlayer.instance");

		_roomEnrichmentId = Singleton<Experience>.Instance.CreateNewRoom(Guid.Empty);
		_enrichment = new MPMPVideoPlayerEnrichment();
		_enrichmentId = Singleton<Experience>.Instance.AddEnrichmentToRoom(_roomEnrichmentId, _enrichment, Guid.Empty);
		// With autoplay on, a finished load leads to playback, which is why OnLoaded marks the
		// player as playing.
		_stateMachine.IsAutoplay = true;

		// Listeners are cleared before each one is added, so calling this again does not register
		// a handler twice.
		_stateMachine.OnLoadedEvent.RemoveAllListeners();
		_stateMachine.OnLoadedEvent.AddListener(OnLoaded);
		_stateMachine.OnStoppedEvent.RemoveAllListeners();
		_stateMachine.OnStoppedEvent.AddListener(OnStopped);
		_stateMachine.OnPlaybackCompletedEvent.RemoveAllListeners();
		_stateMachine.OnPlaybackCompletedEvent.AddListener(OnPlaybackCompletedEvent);
		
		// Each group of objects is flipped only when all three of its objects are present.
		if (_guiComponents[PlaySceneManager.FullPlayerName] != null && _guiComponents[PlaySceneManager.FullPlayerLeftName] != null && _guiComponents[PlaySceneManager.FullPlayerRightName] != null)
		{
			FlipSphere(_guiComponents[PlaySceneManager.FullPlayerName]);
			Flip3DSphere(_guiComponents[PlaySceneManager.FullPlayerLeftName]);
			Flip3DSphere(_guiComponents[PlaySceneManager.FullPlayerRightName]);
		}

		if (_guiComponents[PlaySceneManager.HalfPlayerName] != null && _guiComponents[PlaySceneManager.HalfPlayerLeftName] != null && _guiComponents[PlaySceneManager.HalfPlayerRightName] != null)
		{
			FlipHalfSphere(_guiComponents[PlaySceneManager.HalfPlayerName]);
			FlipHalfSphere(_guiComponents[PlaySceneManager.HalfPlayerLeftName]);
			FlipHalfSphere(_guiComponents[PlaySceneManager.HalfPlayerRightName]);
		}

		if (_guiComponents[PlaySceneManager.FlatPlayerName] != null && _guiComponents[PlaySceneManager.FlatPlayerLeftName] != null && _guiComponents[PlaySceneManager.FlatPlayerRightName] != null)
		{
			FlipFlat(_guiComponents[PlaySceneManager.FlatPlayerName]);
			FlipFlat(_guiComponents[PlaySceneManager.FlatPlayerLeftName]);
			FlipFlat(_guiComponents[PlaySceneManager.FlatPlayerRightName]);
		}

		// The enrichment id from AddEnrichmentToRoom links this player to _enrichment. Both it and
		// the state machine must be set before any load.
		_mpmpVideoPlayer = EnrichmentPlayerFactory.CreateEnrichmentPlayer(_enrichmentId, videoObject) as Player_MPMPVideoPlayer;		
		_mpmpVideoPlayer.MPMPEnrichmentProps.IsBackgroundMedia = true; 
													
		_mpmpVideoPlayer.SetStateMachine(_stateMachine);
	}

	/// <summary>
	/// Each helper adds a new MPMPScaleFlip component. DoFlip works on the axis selected at the
	/// time it is called, and the last axis set is left selected without a flip. Here Y and then Z
	/// are flipped, and X is left selected.
	/// </summary>
	private void FlipSphere(GameObject sphere)
	{
		MPMPScaleFlip flipSphere = sphere.AddComponent<MPMPScaleFlip>();

		if (flipSphere != null)
		{
			flipSphere.axisMode = MPMPScaleFlip.Axis.Y;
			flipSphere.DoFlip();
			flipSphere.axisMode = MPMPScaleFlip.Axis.Z;
			flipSphere.DoFlip();
			flipSphere.axisMode = MPMPScaleFlip.Axis.X;
		}
	}

	/// <summary>
	/// Only Y is flipped, and Z is left selected.
	/// </summary>
	private void Flip3DSphere(GameObject sphere)
	{
		MPMPScaleFlip flipSphere = sphere.AddComponent<MPMPScaleFlip>();

		if (flipSphere != null)
		{
			flipSphere.axisMode = MPMPScaleFlip.Axis.Y;
			flipSphere.DoFlip();
			flipSphere.axisMode = MPMPScaleFlip.Axis.Z;
		}
	}

	private void FlipUnitySphere(GameObject sphere)
	{
		MPMPScaleFlip flipSphere = sphere.AddComponent<MPMPScaleFlip>();

		if (flipSphere != null)
		{
			flipSphere.axisMode = MPMPScaleFlip.Axis.Z;
		}
	}

	/// <summary>
	/// Z and then Y are flipped, and X is left selected.
	/// </summary>
	private void FlipHalfSphere(GameObject halfSphere)
	{
		MPMPScaleFlip flipHalfSphere = halfSphere.AddComponent<MPMPScaleFlip>();

		if (flipHalfSphere != null)
		{
			flipHalfSphere.axisMode = MPMPScaleFlip.Axis.Z;
			flipHalfSphere.DoFlip();
			flipHalfSphere.axisMode = MPMPScaleFlip.Axis.Y;
			flipHalfSphere.DoFlip();
			flipHalfSphere.axisMode = MPMPScaleFlip.Axis.X;
		}
	}

	private void FlipUnityHalfSphere(GameObject halfSphere)
	{
		MPMPScaleFlip flipHalfSphere = halfSphere.AddComponent<MPMPScaleFlip>();

		if (flipHalfSphere != null)
		{
			flipHalfSphere.axisMode = MPMPScaleFlip.Axis.X;
			flipHalfSphere.DoFlip();
			flipHalfSphere.axisMode = MPMPScaleFlip.Axis.Z;
		}
	}

	/// <summary>
	/// Adds the component but does not flip.
	/// </summary>
	private void FlipFlat(GameObject flat)
	{
		MPMPScaleFlip flipFlat = flat.AddComponent<MPMPScaleFlip>();

		if (flipFlat != null)
		{
		}
	}

	private void FlipUnityFlat(GameObject flat)
	{
		MPMPScaleFlip flipFlat = flat.AddComponent<MPMPScaleFlip>();

		if (flipFlat != null)
		{
			flipFlat.axisMode = MPMPScaleFlip.Axis.Z;	
			flipFlat.DoFlip();
			flipFlat.axisMode = MPMPScaleFlip.Axis.X;	
		}
	}

	private void SetVideoFile(string filePath, string fileName)
	{
		// The two parts are joined with no separator, so filePath must end with one: "videos/"
		// plus "a.mp4" gives "videos/a.mp4".
		_filePath = filePath + fileName;
	}

	private void LoadVideoFile()
	{
		_isLoadingVideoFile = true;
		_isPlaying = false;

		// Volume and path are written before Stop or Load, so the next load uses them. When muted,
		// the video loads silent.
		_mpmpVideoPlayer.MPMPEnrichmentProps.Volume = IsMuteActivated ? 0f : Volume;
		_mpmpVideoPlayer.MPMPEnrichmentProps.MediaPath = _filePath;

		// A loaded machine is stopped first, and its OnStopped event carries on with ExecuteLoad.
		// An unloaded machine is loaded straight away.
		if (_stateMachine.PlayState != PlayMachine.PlayState.Unloaded)
		{
			_stateMachine.Stop();
		}
		else
		{
			ExecuteLoad();
		}
	}

	private void ExecuteLoad()
	{
		if (_isLoadingVideoFile)
		{
			_stateMachine.Load();
		}
	}

	#region Statemachine handling

	/// <summary>
	/// Clearing the flag here means later stops will not start another load.
	/// </summary>
	private void OnLoaded()
	{
		_isPlaying = true;
		_isLoadingVideoFile = false;
	}

	private void OnStopped()
	{
		ExecuteLoad();
	}

	/// <summary>
	/// Playback goes back to 0 in the Pausing state, so the next Play starts from the beginning.
	/// The icon switches to play first.
	/// </summary>
	private void OnPlaybackCompletedEvent()
	{
		_isPlaying = false;
		SetPlaySceneControllerIcon();

		_seekToPosition = 0;
		_stateMachine.Seek(_seekToPosition, PlayMachine.PlayState.Pausing);
	}

	#endregion
}
