/*
 * Abstract base for media players. It keeps the display mode, the named scene GameObjects, and
 * shared volume and playback fields. Each Activate method maps the current mode to a new one by
 * changing either the canvas (full, half or flat) or the stereo layout (plain, side-by-side or
 * top-bottom) while keeping the other. It then calls SwitchPlayerGameObject, which shows the
 * matching objects and cameras and ends in the subclass's SwitchMaterial, and
 * SwitchActivePlayerBtnColor, which highlights controller buttons. SetGameObjects and
 * PlaySceneController must be set before any Activate call, since both are used without checks.
 * The remaining helpers turn volume, positions and pointer hits into controller text, progress and
 * seek times.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// PlayerManager is the base class for all players (Audio, Video and Micro).
/// </summary>
public abstract class PlayerManager : IPlayerManager {
	/// <summary>
	/// the playback can occur in:
	/// 2D with flat player
	/// 2D with half sphere player
	/// 2D with full spehre player
	/// 3D with stereoscopic display and flat player
	/// 3D with stereoscopic display and half sphere player
	/// 3D with stereoscopic display and full spehre player
	/// </summary>
	public enum PlayerMode {
		/// <summary>
		/// Modes pair a canvas with a stereo layout, except QuaterPlayer and CubePlayer. The layout
		/// switches leave those two alone, while the canvas switches move away from them through
		/// their default branches.
		/// </summary>
		FullPlayer,
		SideBySideFullPlayer,
		TopBottomFullPlayer,
		HalfPlayer,
		SideBySideHalfPlayer,
		TopBottomHalfPlayer,
		QuaterPlayer,
		CubePlayer,
		FlatPlayer,
		SideBySideFlatPlayer,
		TopBottomFlatPlayer
	};

	/// <summary>
	/// Starts as FullPlayer, the enum's zero value, until an Activate method or SetInitialMode
	/// changes it.
	/// </summary>
	protected PlayerMode _playerMode;
	private bool _isMuteActivated;


	/// <summary>
	/// Gt-Set PlaySceneController
	/// </summary>
	public PlaySceneControl PlaySceneController { get; set; }

	/// <summary>
	/// Gets-sets muteState
	/// </summary>
	public bool IsMuteActivated {
		get { return _isMuteActivated; }
		protected set { _isMuteActivated = value; }
	}

	protected Dictionary<string, GameObject> _guiComponents = new Dictionary<string, GameObject> ();

	protected string _filePath = string.Empty;

	/// <summary>
	/// Starts as true. The picture subclass only ever clears it.
	/// </summary>
	protected bool _isPlaying = true;
	private float _volume = 1.0f;
	protected double _currentPosition = 0.0f;
	protected double _mediaLength = 0.0f;

	/// <summary>
	/// Starts at -1.0, below any value GetSeekToPosition can return, since that method clamps to at
	/// least 0.
	/// </summary>
	protected double _seekToPosition = -1.0;

	/// <summary>
	/// Gets-sets volume
	/// </summary>
	public float Volume { 
		get { return _volume; }
		protected set { _volume = value; }
	}

	/// <summary>
	/// The controller is treated as having 8 sub-buttons, with indices 0 to 7. It bounds both the
	/// reset loop and the highlight checks.
	/// </summary>
	private const int _maxPlaySceneControllerCount = 8;


	/* 
	 * abstract methods
	 * - have to be implemented in the derived classes
	 */
	public abstract void InitPlayer (string filePath, string fileName);
	public abstract void InitVisibilityOfGameObjects ();
	public abstract void UpdateSliderPosition ();
	public abstract void PlayOrPausePlayer ();
	public abstract void StopPlayer ();

	public abstract void SeekPlayer (Vector2 hitPoint);
	public abstract void SetVolume (float volume);
	public abstract void IncreaseVolume ();
	public abstract void DecreaseVolume ();
	public abstract void ChangeMuteState ();

	public abstract void SetPlaySceneControllerIcon ();

	public abstract void UpdateCameraMode ();
	public abstract void SwitchMaterial ();

	/*
	 * does not have to be implemented by derived classes
	 * - can be overwritten
	 */
	public virtual void CleanUpPlayer () {}
	public virtual void RewindToStart () {}
	public virtual bool OpenNextRoom () { return false; }
	public virtual bool OpenLastRoom () { return false; }
	public virtual void StartOpenNewRoom (Guid newRoomId, Guid connectorId) {}
	public virtual void OnShowMainMenu () {}
	public virtual void SetNetworkingMode(PlaySceneManager.NetworkingMode networkingMode) { }
	public virtual void ToggleVisibilityOfTextQuickNavigation () {}
	public virtual bool IsTextQuickNavigationAvailable () { return false; }

	/// <summary>
	/// Copies the entries into the existing dictionary, so later changes to the caller's dictionary
	/// don't reach it. A null argument leaves the current entries as they are.
	/// </summary>
	public void SetGameObjects (Dictionary<string, GameObject> gameObjects) {
		if (gameObjects != null) {
			_guiComponents.Clear ();

			foreach (KeyValuePair<string, GameObject> entry in gameObjects) {
				_guiComponents.Add (entry.Key, entry.Value);
			}
		}
	}

	/// <summary>
	/// Keeps the stereo layout and switches the canvas to full. Any other mode goes to plain
	/// FullPlayer: QuaterPlayer becomes FullPlayer, and so does a mode already on FullPlayer.
	/// </summary>
	public void ActivateFullPlayer () {
		switch (_playerMode) {

		case PlayerMode.SideBySideHalfPlayer:
			_playerMode = PlayerMode.SideBySideFullPlayer;
			break;

		case PlayerMode.SideBySideFlatPlayer:
			_playerMode = PlayerMode.SideBySideFullPlayer;
			break;

		case PlayerMode.TopBottomHalfPlayer:
			_playerMode = PlayerMode.TopBottomFullPlayer;
			break;

		case PlayerMode.TopBottomFlatPlayer:
			_playerMode = PlayerMode.TopBottomFullPlayer;
			break;

		default:
			_playerMode = PlayerMode.FullPlayer;
			break;
		}

		// The objects and material are updated first, then the button highlight. Every Activate
		// method follows this order.
		SwitchPlayerGameObject ();
		SwitchActivePlayerBtnColor ();
	}

	/// <summary>
	/// Same mapping as ActivateFullPlayer but onto the half canvas. For example,
	/// TopBottomFlatPlayer becomes TopBottomHalfPlayer.
	/// </summary>
	public void ActivateHalfPlayer () {
		switch (_playerMode) {

		case PlayerMode.SideBySideFullPlayer:
			_playerMode = PlayerMode.SideBySideHalfPlayer;
			break;

		case PlayerMode.SideBySideFlatPlayer:
			_playerMode = PlayerMode.SideBySideHalfPlayer;
			break;

		case PlayerMode.TopBottomFullPlayer:
			_playerMode = PlayerMode.TopBottomHalfPlayer;
			break;

		case PlayerMode.TopBottomFlatPlayer:
			_playerMode = PlayerMode.TopBottomHalfPlayer;
			break;

		default:
			_playerMode = PlayerMode.HalfPlayer;
			break;
		}

		SwitchPlayerGameObject ();
		SwitchActivePlayerBtnColor ();
	}

	/// <summary>
	/// Quarter and cube modes are set directly without keeping a layout. SwitchPlayerGameObject has
	/// no case for them, so no display object is newly shown.
	/// </summary>
	public void ActivateQuaterPlayer () {
		_playerMode = PlayerMode.QuaterPlayer;

		SwitchPlayerGameObject ();
		SwitchActivePlayerBtnColor ();
	}

	public void ActivateCubePlayer () {
		_playerMode = PlayerMode.CubePlayer;

		SwitchPlayerGameObject ();
		SwitchActivePlayerBtnColor ();
	}

	/// <summary>
	/// Keeps the layout and switches to the flat canvas. For example, SideBySideFullPlayer becomes
	/// SideBySideFlatPlayer, and any plain or other mode becomes FlatPlayer.
	/// </summary>
	public void ActivateFlatPlayer () {
		switch (_playerMode) {

		case PlayerMode.SideBySideFullPlayer:
			_playerMode = PlayerMode.SideBySideFlatPlayer;
			break;

		case PlayerMode.SideBySideHalfPlayer:
			_playerMode = PlayerMode.SideBySideFlatPlayer;
			break;

		case PlayerMode.TopBottomFullPlayer:
			_playerMode = PlayerMode.TopBottomFlatPlayer;
			break;

		case PlayerMode.TopBottomHalfPlayer:
			_playerMode = PlayerMode.TopBottomFlatPlayer;
			break;

		default:
			_playerMode = PlayerMode.FlatPlayer;
			break;
		}

		SwitchPlayerGameObject ();
		SwitchActivePlayerBtnColor ();
	}


	/// <summary>
	/// Activates the normal mode where no 3D mode is activated and the content is displayed on 2D
	/// </summary>
	public void ActivateNormalPlayer () {
		// Drops the stereo layout but keeps the canvas. Plain, QuaterPlayer and CubePlayer modes
		// match no case and stay unchanged, though objects and buttons are still refreshed.
		switch (_playerMode) {

		case PlayerMode.SideBySideFullPlayer:
			_playerMode = PlayerMode.FullPlayer;
			break;

		case PlayerMode.SideBySideHalfPlayer:
			_playerMode = PlayerMode.HalfPlayer;
			break;

		case PlayerMode.SideBySideFlatPlayer:
			_playerMode = PlayerMode.FlatPlayer;
			break;

		case PlayerMode.TopBottomFullPlayer:
			_playerMode = PlayerMode.FullPlayer;
			break;

		case PlayerMode.TopBottomHalfPlayer:
			_playerMode = PlayerMode.HalfPlayer;
			break;

		case PlayerMode.TopBottomFlatPlayer:
			_playerMode = PlayerMode.FlatPlayer;
			break;
		}

		SwitchPlayerGameObject ();
		SwitchActivePlayerBtnColor ();
	}

	/// <summary>
	/// Activates the side by side 3D mode so that all displayed content can be viewd in side by side mode
	/// </summary>
	public void ActivateSideBySidePlayer () {
		// Switches the layout to side-by-side while keeping the canvas, for example HalfPlayer
		// becomes SideBySideHalfPlayer. QuaterPlayer and CubePlayer stay unchanged.
		switch (_playerMode) {

		case PlayerMode.TopBottomFullPlayer:
			_playerMode = PlayerMode.SideBySideFullPlayer;
			break;

		case PlayerMode.TopBottomHalfPlayer:
			_playerMode = PlayerMode.SideBySideHalfPlayer;
			break;

		case PlayerMode.TopBottomFlatPlayer:
			_playerMode = PlayerMode.SideBySideFlatPlayer;
			break;

		case PlayerMode.FullPlayer:
			_playerMode = PlayerMode.SideBySideFullPlayer;
			break;

		case PlayerMode.HalfPlayer:
			_playerMode = PlayerMode.SideBySideHalfPlayer;
			break;

		case PlayerMode.FlatPlayer:
			_playerMode = PlayerMode.SideBySideFlatPlayer;
			break;
		}

		SwitchPlayerGameObject ();
		SwitchActivePlayerBtnColor ();
	}


	/// <summary>
	/// Activates the top bottom player.
	/// </summary>
	public void ActivateTopBottomPlayer () {
		// Mirrors ActivateSideBySidePlayer with the top-bottom layout. For example,
		// SideBySideFlatPlayer becomes TopBottomFlatPlayer.
		switch (_playerMode) {

		case PlayerMode.SideBySideFullPlayer:
			_playerMode = PlayerMode.TopBottomFullPlayer;
			break;

		case PlayerMode.SideBySideHalfPlayer:
			_playerMode = PlayerMode.TopBottomHalfPlayer;
			break;

		case PlayerMode.SideBySideFlatPlayer:
			_playerMode = PlayerMode.TopBottomFlatPlayer;
			break;

		case PlayerMode.FullPlayer:
			_playerMode = PlayerMode.TopBottomFullPlayer;
			break;

		case PlayerMode.HalfPlayer:
			_playerMode = PlayerMode.TopBottomHalfPlayer;
			break;

		case PlayerMode.FlatPlayer:
			_playerMode = PlayerMode.TopBottomFlatPlayer;
			break;
		}

		SwitchPlayerGameObject ();
		SwitchActivePlayerBtnColor ();
	}


	/// <summary>
	/// Re-applies the highlight for the current mode without touching the objects or materials.
	/// </summary>
	public void SetDisplaySettingsColors () {
		SwitchActivePlayerBtnColor ();
	}

	/// <summary>
	/// Switch the player on the right side for usage with 2 monitors
	/// </summary>
	protected void SwitchPlayerGameObject () {
		// The right camera is shown in every input mode except CandangModeMagicLeap and
		// MobileTouchMode, which use only the left camera.
		if (Singleton<InputManager>.Instance.GetInputMode() != InputManager.InputMode.CandangModeMagicLeap && Singleton<InputManager>.Instance.GetInputMode() != InputManager.InputMode.MobileTouchMode) {
			Singleton<GUIHelper>.Instance.ShowGameObject (_guiComponents [PlaySceneManager.MainCameraRightName]);
		}
		else {
			Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.MainCameraRightName]);
		}

		// Full and half modes, stereo or not, show one object with reset viewports. Their layout
		// differs only through the material SwitchMaterial assigns. Only flat stereo modes split
		// the picture across the separate left and right objects.
		switch (_playerMode) {
		case PlayerMode.SideBySideFullPlayer:
			// Restores both camera viewports, which a flat stereo mode may have changed through
			// SwitchMpmpVrSetup.
			ResetMpmpVrSetup ();
			ShowViewGameObject (_guiComponents[PlaySceneManager.FullPlayerName]);
			break;

		case PlayerMode.SideBySideHalfPlayer:
			ResetMpmpVrSetup ();
			ShowViewGameObject (_guiComponents[PlaySceneManager.HalfPlayerName]);
			break;

		case PlayerMode.SideBySideFlatPlayer:
			// Side-by-side shows the left half on the left object and the right half on the right
			// object. The top-bottom case below uses TOP and BOTTOM instead.
			ActivateSideBySideOrTopBottomMode (
				_guiComponents[PlaySceneManager.FlatPlayerLeftName], 
				_guiComponents[PlaySceneManager.FlatPlayerRightName], 
				monoflow.VRVideoMode.LEFT, 
				monoflow.VRVideoMode.RIGHT);
			break;

		case PlayerMode.TopBottomFullPlayer:
			ResetMpmpVrSetup ();
			ShowViewGameObject (_guiComponents[PlaySceneManager.FullPlayerName]);
			break;

		case PlayerMode.TopBottomHalfPlayer:
			ResetMpmpVrSetup ();
			ShowViewGameObject (_guiComponents[PlaySceneManager.HalfPlayerName]);
			break;

		case PlayerMode.TopBottomFlatPlayer:
			ActivateSideBySideOrTopBottomMode (
				_guiComponents[PlaySceneManager.FlatPlayerLeftName], 
				_guiComponents[PlaySceneManager.FlatPlayerRightName], 
				monoflow.VRVideoMode.TOP, 
				monoflow.VRVideoMode.BOTTOM);
			break;

		case PlayerMode.FullPlayer:
			ResetMpmpVrSetup ();
			ShowViewGameObject (_guiComponents[PlaySceneManager.FullPlayerName]);
			break;

		case PlayerMode.HalfPlayer:
			ResetMpmpVrSetup ();
			ShowViewGameObject (_guiComponents[PlaySceneManager.HalfPlayerName]);
			break;

		case PlayerMode.FlatPlayer:
			ResetMpmpVrSetup ();
			ShowViewGameObject (_guiComponents[PlaySceneManager.FlatPlayerName]);
			break;
		}

		// Always runs last, including for QuaterPlayer and CubePlayer, so the subclass can set the
		// material for whatever is now visible.
		SwitchMaterial ();
	}

	protected void SwitchActivePlayerBtnColor () {
		// Every button is darkened first, so only the two for the new mode end up highlighted.
		ResetPlaySceneControllerSubButtonColors();

		// No highlight is set when the controller shows no separator.
		if (PlaySceneController.ShowSeparator) {
			switch (_playerMode) {

			case PlayerMode.SideBySideFullPlayer:
				// Each pair holds one canvas index (flat 0, full 1, cube 2, quarter 6, half 7) and
				// one layout index (top-bottom 3, side-by-side 4, plain 5). For example,
				// SideBySideFullPlayer highlights 1 and 4.
				SetPlaySceneControllerSubButtonColors (1, 4);
				break;

			case PlayerMode.SideBySideHalfPlayer:
				SetPlaySceneControllerSubButtonColors (4, 7);
				break;

			case PlayerMode.SideBySideFlatPlayer:
				SetPlaySceneControllerSubButtonColors (0, 4);
				break;

			case PlayerMode.TopBottomFullPlayer:
				SetPlaySceneControllerSubButtonColors (1, 3);
				break;

			case PlayerMode.TopBottomHalfPlayer:
				SetPlaySceneControllerSubButtonColors (3, 7);
				break;

			case PlayerMode.TopBottomFlatPlayer:
				SetPlaySceneControllerSubButtonColors (0, 3);
				break;

			case PlayerMode.FullPlayer:
				SetPlaySceneControllerSubButtonColors (1, 5);
				break;

			case PlayerMode.HalfPlayer:
				SetPlaySceneControllerSubButtonColors (5, 7);
				break;

			case PlayerMode.QuaterPlayer:
				SetPlaySceneControllerSubButtonColors (5, 6);
				break;

			case PlayerMode.CubePlayer:
				SetPlaySceneControllerSubButtonColors (2, 5);
				break;

			case PlayerMode.FlatPlayer:
				SetPlaySceneControllerSubButtonColors (0, 5);
				break;
			}
		}
	}

	protected void SetVolumeLevel (float volume) {
		PlaySceneController.SetVolume (volume);
		// Stores the value with two decimals, for example 0.756 becomes "0.76". GetSettings parses
		// this string back.
		string roundedVolume = string.Format ("{0:0.00}", volume);
		Singleton<SettingsManager>.Instance.SetSetting ("playback", "volume", roundedVolume, false);
	}

	protected float NormalizeVolume (float volume) {
		// Clamps to 0 to 100 first, then scales to 0 to 1. For example, 250 becomes 100 and then
		// 1.0, and -5 becomes 0.
		volume = CheckVolumeRange (volume);

		if (volume > 0.0f) {
			volume /= 100.0f;
		}

		return volume;
	}

	/// <summary>
	/// The default maximum is 100, the range NormalizeVolume expects. Values outside are pinned to
	/// the nearest bound.
	/// </summary>
	protected float CheckVolumeRange (float volume, float max = 100.0f) {
		if (volume < 0.0f) {
			volume = 0.0f;
		}
		else if (volume > max) {
			volume = max;
		}

		return volume;
	}

	protected void SetPlaybackTextCurrentPosition (float currentPosition, float mediaLength) {
		string playbackText = "00:00";

		// check if currentPosition has an acceptable value
		if (currentPosition > 0.0f && currentPosition <= mediaLength) {

			// convert into "mm:ss"
			string minutes = Mathf.Floor (currentPosition / 60.0f).ToString ("00");
			// For example, 125.7 seconds gives "02" and "05", shown as "02:05". A position above
			// mediaLength matches neither branch and leaves the current text unchanged.
			string seconds = Mathf.Floor (currentPosition % 60.0f).ToString ("00");
			playbackText = minutes + ":" + seconds;
			PlaySceneController.SetText (playbackText);
		}
		else if (currentPosition <= 0.0f)
		{
			// set default playback text
			PlaySceneController.SetText (playbackText);
		}
	}

	/// <summary>
	/// Sets the playback text left over.
	/// </summary>
	/// <param name="currentPosition">Current position in mediafile</param>
	/// <param name="mediaLength">Length of media file</param>
	protected void SetPlaybackTextLeftOver (float currentPosition, float mediaLength) {
		if (currentPosition >= 0.0f && currentPosition < mediaLength) {
			float timeLeftInSeconds = mediaLength - currentPosition;
			string leftOverMinutes = Mathf.Floor (timeLeftInSeconds / 60.0f).ToString ("00");
			string leftOverSeconds = (timeLeftInSeconds % 60.0f).ToString ("00");
		}
	}

	/// <summary>
	/// Sets the playback progress bar.
	/// </summary>
	/// <param name="newPosition">Current position.</param>
	/// <param name="mediaLength">Media length.</param>
	protected void SetPlaybackProgressBar (float newPosition, float mediaLength) {
		float filledProgress = 0.0f;

		// Gives a percentage, for example 30 of 120 seconds gives 25. A zero or negative length or
		// position leaves 0, which avoids dividing by zero.
		if (newPosition > 0.0f && mediaLength > 0.0f) {
			filledProgress = newPosition * 100.0f / mediaLength;
		}

		PlaySceneController.FillBorderSphere (filledProgress);
	}

	protected void GetSettings () {
		// get the volume setting from local settings DB
		string volumeSetting = Singleton<SettingsManager>.Instance.GetSetting ("playback", "volume");

		if (!string.IsNullOrEmpty (volumeSetting)) {
			// Only a non-empty stored value replaces the default volume of 1.0. It is then pushed
			// to the controller and written back.
			Volume = float.Parse (volumeSetting);
			SetVolumeLevel (Volume);
		}
	}

	protected double GetSeekToPosition (Vector2 hitPoint, double mediaLength) {
		// calculate seekTo position in media file 
		double requestedPosition = 0.0;
		// The reference vector points straight up. Negating SignedAngle makes clockwise angles
		// from it positive.
		Vector2 startPoint = new Vector2 (0.0f, 0.600f);
		// For example, a hit at (0.6, 0) gives SignedAngle -90, which becomes 90. With no control
		// rotation, 90 / 360 of a 200 second file gives 50 seconds.
		double angle = -1f * Vector2.SignedAngle (startPoint, hitPoint);

		// rotate angle (based on PlaySceneController.RotationAngleForControl)
		angle -= PlaySceneControl.RotationAngleForControl;
		// Negative angles are wrapped once by adding 360, for example -30 becomes 330. The clamp
		// below then keeps the result within 0 to mediaLength.
		if (angle < 0.0) {
			angle = 360.0 + angle;
		}

		// set new position in secs
		requestedPosition = mediaLength * angle / 360.0;

		// check if requestedPosition is within bounds (0, mediaLength)
		if (requestedPosition < 0.0) {
			requestedPosition = 0.0;
		}
		else if (requestedPosition > mediaLength) {
			requestedPosition = mediaLength;
		}

		return requestedPosition;
	}
	internal void SetInitialMode (VRMediaFile mediaFile) {
		// A stereo camera mode on the file takes priority. Only plain files choose their canvas
		// from MediaCanvasMode, with full sphere as the fallback.
		switch (mediaFile.MediaCameraMode) {
		case MediaCameraMode.SideBySide:
			ActivateSideBySidePlayer ();
			break;
		case MediaCameraMode.TopBottom:
			ActivateTopBottomPlayer ();
			break;
		default:
			if (mediaFile.MediaCanvasMode == MediaCanvasMode.Flat) {
				ActivateFlatPlayer ();
			}
			else if (mediaFile.MediaCanvasMode == MediaCanvasMode.Hemisphere) {
				ActivateHalfPlayer ();
			}
			else {
				// default player
				ActivateFullPlayer ();
			}
			break;
		}
	}

	private void ResetMpmpVrSetup () {
		// Both camera viewports go back to their defaults, undoing any split from a flat stereo
		// layout.
		Singleton<GUIHelper>.Instance.ResetCameraViewportRect(_guiComponents [PlaySceneManager.MainCameraLeftName]);
		Singleton<GUIHelper>.Instance.ResetCameraViewportRect(_guiComponents [PlaySceneManager.MainCameraRightName]);
	}

	private void ResetPlaySceneControllerSubButtonColors () {
		// Darkens every index from 0 to 7.
		for (int i = 0; i < _maxPlaySceneControllerCount; i++) {
			PlaySceneController.SetSubButtonIconDark (i);
		}
	}

	private void SetPlaySceneControllerSubButtonColors (int btnId, int btnId2) {
		// Indices outside 0 to 7 are ignored rather than passed to the controller.
		if (btnId >= 0 && btnId < _maxPlaySceneControllerCount) {
			PlaySceneController.SetSubButtonIconHighlighted (btnId);
		}

		if (btnId2 >= 0 && btnId2 < _maxPlaySceneControllerCount) {
			PlaySceneController.SetSubButtonIconHighlighted (btnId2);
		}
	}

	private void ShowViewGameObject (GameObject gameObject) {
		// make sure all others are hidden first
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.FullPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.FullPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.HalfPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.HalfPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.FlatPlayerLeftName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.FlatPlayerRightName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.FullPlayerName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.HalfPlayerName]);
		Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents [PlaySceneManager.FlatPlayerName]);

		// show selected gameObject
		Singleton<GUIHelper>.Instance.ShowGameObject (gameObject);
	}

	private void ActivateSideBySideOrTopBottomMode (GameObject leftOrTopView, GameObject rightOrBottomView, monoflow.VRVideoMode leftOrTopMode, monoflow.VRVideoMode rightOrBottomMode) {
		// Shows the left or top view alone, which hides the other half, before its video mode is
		// set.
		ShowViewGameObject (leftOrTopView);

		Singleton<GUIHelper>.Instance.SwitchMpmpVrSetup (leftOrTopView, leftOrTopMode);

		// Two-camera input modes also show the right or bottom view with its own video mode.
		// MagicLeap and mobile touch modes keep a single view and hide the right camera.
		if (Singleton<InputManager>.Instance.GetInputMode() != InputManager.InputMode.CandangModeMagicLeap && Singleton<InputManager>.Instance.GetInputMode() != InputManager.InputMode.MobileTouchMode) {
			Singleton<GUIHelper>.Instance.ShowGameObject (rightOrBottomView);
			Singleton<GUIHelper>.Instance.SwitchMpmpVrSetup (rightOrBottomView, rightOrBottomMode);
		}
		else if (Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.CandangModeMagicLeap || Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.MobileTouchMode) {
			Singleton<GUIHelper>.Instance.HideGameObject (_guiComponents [PlaySceneManager.MainCameraRightName]);
			Singleton<GUIHelper>.Instance.ResetCameraViewportRect (_guiComponents [PlaySceneManager.MainCameraLeftName]);
		}
	}
}
