/*
 * Runs the play scene as a singleton: Init picks a video, picture or VRX player manager from the
 * file given to SetFile, lays out the shared sphere controller, gathers named scene objects into a
 * map for the player manager, registers templates and starts the player.
 * ShowPlaySceneControlMainMenu, ShowDisplaySettings and ShowVolumeSettings rebuild the
 * controller's main button and sub-button slots, each wired to a handler that forwards to the
 * player manager when one exists. Update moves the slider, repeats a live-presentation message
 * while hosting and refreshes the camera on input-mode changes. Destroy releases the player so
 * Init can run again.
 */
using System;
using System.Collections.Generic;
using Assets.SharedElements.Scripts.Helper;
using UnityEngine;
using UnityEngine.Events;

using UnityEngine.Networking;

using Debug = System.Diagnostics.Debug;

public class PlaySceneManager : Singleton<PlaySceneManager>
{
	private PlayerManager _playerManager;

	public static string GuiCanvas = "GUICanvas";
	public static string CameraContainerName = "Cameras";
	public static string MainCameraLeftName = "Main Camera (Left)";
	public static string MainCameraRightName = "Main Camera (Right)";

	public static string FullPlayerName = "FullPlayerSphere";
	public static string FullPlayerLeftName = "FullPlayerLeftSphere";
	public static string FullPlayerRightName = "FullPlayerRightSphere";

	public static string HalfPlayerName = "HalfPlayerHalfSphere";
	public static string HalfPlayerLeftName = "HalfPlayerLeftHalfSphere";
	public static string HalfPlayerRightName = "HalfPlayerRightHalfSphere";

	public static string FlatPlayerName = "FlatPlayerPlane";
	public static string FlatPlayerLeftName = "FlatPlayerLeftPlane";
	public static string FlatPlayerRightName = "FlatPlayerRightPlane";

	/// <summary>
	/// Scene objects found in Init, keyed by the static name strings above; handed to the player
	/// manager and emptied by Destroy.
	/// </summary>
	private Dictionary<String, GameObject> _guiComponents = new Dictionary<string, GameObject>();
	/// <summary>
	/// Stays VIDEO until Init calls SetPlayerMode; it decides which controller menu layout is
	/// built.
	/// </summary>
	private PlayerMode _playerMode = PlayerMode.VIDEO;

	public static string TemplateContainerName = "Templates";
	/// <summary>
	/// True only while Init runs; it blocks re-entry into Init and makes Update skip the slider and
	/// hosting work.
	/// </summary>
	private bool _isInitiating;
	private VRMediaFile _vrMediaFile;
	private SphereScrollController _scrollController;
	private PlaySceneControl _playSceneControl;

	public enum NetworkingMode
	{
		Host,
		Client,
		Normal
	};

	/// <summary>
	/// Only a VRX player receives this mode, and only when it is Host or Client; ResetNetworking
	/// puts it back to Normal.
	/// </summary>
	private NetworkingMode _actualNetworkingMode = NetworkingMode.Normal;

	public NetworkingMode ActualNetworkingMode
	{
		get { return _actualNetworkingMode; }
		set { _actualNetworkingMode = value; }
	}
	private enum PlayerMode
	{
		PICTURE, VIDEO, VRX
	};

	protected PlaySceneManager()
	{
	}

	/// <summary>
	/// Times the interval between live-presentation messages while hosting; see Update.
	/// </summary>
	private System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

	/// <summary>
	/// Sends the current experience's identifier through the scene's PresentationNotifier; does
	/// nothing if no notifier exists.
	/// </summary>
	private void StartLivePresentation()
	{
		Guid identifier = Singleton<Experience>.Instance.MetaData.Identifier;
		PresentationNotifier notifier = FindObjectOfType<PresentationNotifier>();
		if (notifier != null)
			notifier.SendPresentationStartMessageToAll(new PresentationInfo(identifier, 7777));
	}

	public void Init()
	{
		// Runs only when no player manager exists, so a second call is ignored until Destroy has
		// set it back to null.
		if (!_isInitiating && _playerManager == null)
		{
			_isInitiating = true;
			// Must run first: it creates _playerManager, which is used below and by
			// ShowPlaySceneControlMainMenu.
			SetPlayerMode(_vrMediaFile);
			if (_vrMediaFile != null)
			{
				Singleton<UATracker>.Instance.Track_Play_File(_vrMediaFile);
			}
			Singleton<ControllerManager>.Instance.HideAllElements();
            // Fixed position, scale, size and sphere-button radii for the play-scene controller,
            // all set before the play/pause button is created.
            Singleton<ControllerManager>.Instance.SetPosition(new Vector3(0f, -1.5f, 5f));
			Singleton<ControllerManager>.Instance.SetScale(new Vector3(1, 1, 1));
			Singleton<ControllerManager>.Instance.SetWidthHeight(new Vector2(2, 2));
			SphereButton.DefineInnerSphereRadius = 0.2f;
			SphereButton.DefineOuterSphereRadius = 0.6f;
			SphereButton.DefineSubButtonSize = 0.26f;
			SphereButton.DefineButtonActiveMovementZ = 1f;
			_playSceneControl =
				Singleton<ControllerManager>.Instance.AddPlaySceneButton("BTN_PLAYPAUSE", "ic_quaderen_pause", PlayOrPausePlayer);
			_playSceneControl.SetLocalRotationForActiveSphereButtonBackground(
				PlaySceneControl.RotationAngleForControl);
			// Clicks on the border sphere seek; SeekPlayer reads the click point back from the
			// control.
			_playSceneControl.AddListenerForBorderSphereClick(SeekPlayer);
			// Assigned before the main menu is shown, since that menu asks the player manager for
			// its controller icon.
			_playerManager.PlaySceneController = _playSceneControl;
			ShowPlaySceneControlMainMenu();
			GameObject world = GameObject.Find("World");
			// The canvas and player objects are children of "World"; the camera container is found
			// by name anywhere, and both cameras are read from it, so it has to be added before
			// them.
			_guiComponents.Add(GuiCanvas, Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, GuiCanvas));
			_guiComponents.Add(CameraContainerName, GameObject.Find(CameraContainerName));
			_guiComponents.Add(MainCameraLeftName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(_guiComponents[CameraContainerName],
					MainCameraLeftName));
			_guiComponents.Add(MainCameraRightName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(_guiComponents[CameraContainerName],
					MainCameraRightName));

			_guiComponents.Add(FullPlayerName, Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, FullPlayerName));
			_guiComponents.Add(FullPlayerLeftName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, FullPlayerLeftName));
			_guiComponents.Add(FullPlayerRightName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, FullPlayerRightName));
			_guiComponents.Add(HalfPlayerName, Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, HalfPlayerName));
			_guiComponents.Add(HalfPlayerLeftName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, HalfPlayerLeftName));
			_guiComponents.Add(HalfPlayerRightName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, HalfPlayerRightName));
			_guiComponents.Add(FlatPlayerName, Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, FlatPlayerName));
			_guiComponents.Add(FlatPlayerLeftName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, FlatPlayerLeftName));
			_guiComponents.Add(FlatPlayerRightName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(world, FlatPlayerRightName));
			// Depends on the GuiCanvas entry added above. Dictionary.Add throws on an existing
			// key, which is why Destroy clears the dictionary before Init can run again.
			_guiComponents.Add(TemplateContainerName,
				Singleton<GUIHelper>.Instance.GetChildFromGameObject(_guiComponents[GuiCanvas], TemplateContainerName));
			_playerManager.SetGameObjects(_guiComponents);

			// Rebuilds the template list from the children of the Templates container, passes it
			// to Experience, then hides the container so the templates themselves are not
			// displayed.
			Singleton<TemplateManager>.Instance.ClearTemplates();
			List<GameObject> templateObjects =
				Singleton<GUIHelper>.Instance.GetChildsFromGameObject(_guiComponents[TemplateContainerName]);
			foreach (GameObject templateObject in templateObjects)
			{
				Singleton<TemplateManager>.Instance.AddTemplate(templateObject);
			}
			Singleton<Experience>.Instance.SetTemplateList(Singleton<TemplateManager>.Instance.GetTemplates());
			Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[TemplateContainerName]);

			_playerManager.InitVisibilityOfGameObjects();
			if (_vrMediaFile != null)
			{
				if (_playerMode == PlayerMode.VRX)
				{
					if (_actualNetworkingMode != NetworkingMode.Normal)
					{
						_playerManager.SetNetworkingMode(_actualNetworkingMode);
					}
				}
				// Directory and name are passed separately with a slash appended, e.g. Directory
				// "media" and Name "clip.mp4" become "media/" and "clip.mp4".
				_playerManager.InitPlayer(_vrMediaFile.Directory + "/", _vrMediaFile.Name);
			}
			// A null file or an unknown media type always leads to VRX in SetPlayerMode, so
			// SetInitialMode only receives a file of Video or Picture type.
			if (_playerMode != PlayerMode.VRX)
			{
				_playerManager.SetInitialMode(_vrMediaFile);
			}
			_isInitiating = false;
		}
	}

	/// <summary>
	/// Stops and releases the player and empties the object map, after which Init can build
	/// everything again; a second call does nothing.
	/// </summary>
	public void Destroy()
	{
		if (_playerManager != null)
		{
			_playerManager.StopPlayer();
			_playerManager.CleanUpPlayer();
			_playerManager = null;
			_guiComponents.Clear();
		}
	}

	public void SetFile(VRMediaFile file)
	{
		_vrMediaFile = file;
	}

	/// <summary>
	/// Builds the main menu on the controller's sub-button slots 0 to 7 according to the player
	/// mode; the submenus return here through their back button.
	/// </summary>
	public void ShowPlaySceneControlMainMenu()
	{
		_playSceneControl.CurrentMenu = PlaySceneControl.ControllerMenu.Play;
		// Pictures hide the text and the border sphere, so there is nothing to seek on.
		if (_playerMode == PlayerMode.PICTURE)
		{
			_playSceneControl.ShowText = false;
			_playSceneControl.ShowBorderSphere = false;
		}
		else
		{
			_playSceneControl.ShowText = true;
			_playSceneControl.ShowBorderSphere = true;
		}
		_playSceneControl.ShowSeparator = false;
		_playSceneControl.HideAllSubScrollControllers();
		if (_playerManager != null)
			_playerManager.SetPlaySceneControllerIcon();
		// Points the main button at play/pause again, since the submenus register
		// ShowPlaySceneControlMainMenu for it.
		_playSceneControl.AddListenerForMainButtonClick(PlayOrPausePlayer);
		// Picture: home in slot 0, display settings in 7. Video: adds volume in 1 and rewind in 6.
		// VRX: quick navigation in 0 when available, volume in 1, a home icon in 7.
		if (_playerMode == PlayerMode.PICTURE)
		{
			// PlaySceneSubButton 0
			_playSceneControl.AddPlaySceneSubButton(0);
			_playSceneControl.ChangeSubButton(0, Resources.Load("Drawable/Controller/ic_home") as Texture2D,
				LoadWelcomeScene);
			// PlaySceneSubButton 1
			_playSceneControl.HideSubButton(1);
			// PlaySceneSubButton 2
			_playSceneControl.HideSubButton(2);
			// PlaySceneSubButton 3
			_playSceneControl.HideSubButton(3);
			// PlaySceneSubButton 4
			_playSceneControl.HideSubButton(4);
			// PlaySceneSubButton 5
			_playSceneControl.HideSubButton(5);
			// PlaySceneSubButton 6
			_playSceneControl.HideSubButton(6);
			// PlaySceneSubButton 7
			_playSceneControl.AddPlaySceneSubButton(7);
			_playSceneControl.ChangeSubButton(7, Resources.Load("Drawable/Controller/ic_adjust_white") as Texture2D,
				ShowDisplaySettings);
		}
		else if (_playerMode == PlayerMode.VIDEO)
		{
			// PlaySceneSubButton 0
			_playSceneControl.AddPlaySceneSubButton(0);
			_playSceneControl.ChangeSubButton(0, Resources.Load("Drawable/Controller/ic_home") as Texture2D,
				LoadWelcomeScene);
			// PlaySceneSubButton 1
			_playSceneControl.AddPlaySceneSubButton(1);
			_playSceneControl.ChangeSubButton(1, Resources.Load("Drawable/Controller/ic_speaker_white") as Texture2D,
				ShowVolumeSettings);
			// PlaySceneSubButton 2
			_playSceneControl.HideSubButton(2);
			// PlaySceneSubButton 3
			_playSceneControl.HideSubButton(3);
			// PlaySceneSubButton 4
			_playSceneControl.HideSubButton(4);
			// PlaySceneSubButton 5
			_playSceneControl.HideSubButton(5);
			// PlaySceneSubButton 6
			_playSceneControl.AddPlaySceneSubButton(6);
			_playSceneControl.ChangeSubButton(6, Resources.Load("Drawable/Controller/ic_quaderen_start") as Texture2D,
				RewindToStart);
			// PlaySceneSubButton 7
			_playSceneControl.AddPlaySceneSubButton(7);
            _playSceneControl.ChangeSubButton(7, Resources.Load("Drawable/Controller/ic_adjust_white") as Texture2D,
				ShowDisplaySettings);
		}
		else if (_playerMode == PlayerMode.VRX)
		{
			if (_playerManager.IsTextQuickNavigationAvailable())
			{
				// PlaySceneSubButton 0
				_playSceneControl.AddPlaySceneSubButton(0);
				_playSceneControl.ChangeSubButton(0, Resources.Load("Drawable/Controller/ic_menu") as Texture2D,
					ShowQuickNavigation);
			}
			else
			{
				_playSceneControl.HideSubButton(0);
			}
			// PlaySceneSubButton 1
			_playSceneControl.AddPlaySceneSubButton(1);
			_playSceneControl.ChangeSubButton(1, Resources.Load("Drawable/Controller/ic_speaker_white") as Texture2D,
				ShowVolumeSettings);
			// PlaySceneSubButton 2
			_playSceneControl.HideSubButton(2);
			// PlaySceneSubButton 3
			_playSceneControl.HideSubButton(3);
			// PlaySceneSubButton 4
			_playSceneControl.HideSubButton(4);
			// PlaySceneSubButton 5
			_playSceneControl.HideSubButton(5);
			// PlaySceneSubButton 6
			_playSceneControl.HideSubButton(6);

			
			// only show the home button on the videoplayer scene if the autoplay setting is off or the experience isn't running in the webvr player
			string autoplaySetting = Singleton<SettingsManager>.Instance.GetSetting("Start", "Autoplay");
			// Slot 7 leaves the scene when autoplay is "False" or when not in WebVR; e.g. autoplay
			// "True" in WebVR reopens the first room instead, while "True" outside WebVR still
			// loads the welcome scene.
			if (autoplaySetting.Equals(bool.FalseString) || !DeviceDetector.IsWebVR)
			{
				_playSceneControl.AddPlaySceneSubButton(7);
				_playSceneControl.ChangeSubButton(7, Resources.Load("Drawable/Controller/ic_home") as Texture2D,
					LoadWelcomeScene);
			}
			else if(DeviceDetector.IsWebVR)
			{
				_playSceneControl.AddPlaySceneSubButton(7);
				_playSceneControl.ChangeSubButton(7, Resources.Load("Drawable/Controller/ic_home") as Texture2D,
					OpenFirstRoom);
			}
		}
		if (_playerManager != null)
		{
			// Lets the player manager adjust itself once the menu has been rebuilt.
			_playerManager.OnShowMainMenu();
		}
	}

	public void PlayOrPausePlayer()
	{
		if (_playerManager != null)
			_playerManager.PlayOrPausePlayer();
	}

	/// <summary>
	/// Display submenu: the main button becomes a back arrow; slots 0, 1 and 7 choose flat, 360 or
	/// panorama display, slots 3, 4 and 5 top-bottom, side-by-side or single layout; 2 and 6 are
	/// hidden.
	/// </summary>
	public void ShowDisplaySettings()
	{
		_playSceneControl.CurrentMenu = PlaySceneControl.ControllerMenu.DisplaySettings;
		_playSceneControl.ShowText = false;
		_playSceneControl.ShowSeparator = true;
		_playSceneControl.ShowBorderSphere = false;
		_playSceneControl.SetButtonIcon("ic_arrow_left");
		_playSceneControl.AddListenerForMainButtonClick(ShowPlaySceneControlMainMenu);
		_playSceneControl.AddPlaySceneSubButton(0);
		_playSceneControl.ChangeSubButton(0, Resources.Load("Drawable/Controller/ic_movie_canvas_white") as Texture2D,
		ActivateFlatPlayer);
		_playSceneControl.AddPlaySceneSubButton(1);
		_playSceneControl.ChangeSubButton(1, Resources.Load("Drawable/Controller/ic_360_white") as Texture2D,
		ActivateFullPlayer);
		_playSceneControl.HideSubButton(2);
		_playSceneControl.AddPlaySceneSubButton(3);
		_playSceneControl.ChangeSubButton(3, Resources.Load("Drawable/Controller/ic_align_top_bottom_white") as Texture2D,
			ActivateTopBottomPlayer);
		_playSceneControl.AddPlaySceneSubButton(4);
		_playSceneControl.ChangeSubButton(4, Resources.Load("Drawable/Controller/ic_align_side_by_side_white") as Texture2D,
			ActivateSideBySidePlayer);
		_playSceneControl.AddPlaySceneSubButton(5);
		_playSceneControl.ChangeSubButton(5, Resources.Load("Drawable/Controller/ic_align_single_white") as Texture2D,
			ActivateNormalPlayer);
		_playSceneControl.HideSubButton(6);
		_playSceneControl.AddPlaySceneSubButton(7);
		_playSceneControl.ChangeSubButton(7, Resources.Load("Drawable/Controller/ic_panorama_white") as Texture2D,
			ActivateHalfPlayer);
		if (_playerManager != null)
		{
			// Called after the buttons are set so the player manager can color them for the
			// current display.
			_playerManager.SetDisplaySettingsColors();
		}
	}

	public void ActivateFullPlayer()
	{
		if (_playerManager != null)
			_playerManager.ActivateFullPlayer();
	}

	public void ActivateHalfPlayer()
	{
		if (_playerManager != null)
			_playerManager.ActivateHalfPlayer();
	}

	public void ActivateQuarterPlayer()
	{
		if (_playerManager != null)
			_playerManager.ActivateQuaterPlayer();
	}

	public void ActivateCubePlayer()
	{
		if (_playerManager != null)
			_playerManager.ActivateCubePlayer();
	}

	public void ActivateFlatPlayer()
	{
		if (_playerManager != null)
			_playerManager.ActivateFlatPlayer();
	}

	public void ActivateSideBySidePlayer()
	{
		if (_playerManager != null)
			_playerManager.ActivateSideBySidePlayer();
	}

	public void ActivateTopBottomPlayer()
	{
		if (_playerManager != null)
			_playerManager.ActivateTopBottomPlayer();
	}

	public void ActivateNormalPlayer()
	{
		if (_playerManager != null)
			_playerManager.ActivateNormalPlayer();
	}

	/// <summary>
	/// Seeks to the point where the border sphere was last clicked, as recorded by the control.
	/// </summary>
	public void SeekPlayer()
	{
		if (_playerManager != null)
		{
			_playerManager.SeekPlayer(_playSceneControl.LastBorderSphereHitPoint);
		}
	}

	/// <summary>
	/// Volume submenu: back arrow on the main button, increase in slot 1, mute toggle in 2,
	/// decrease in 3, plus a scroller along the right side.
	/// </summary>
	public void ShowVolumeSettings()
	{
		_playSceneControl.CurrentMenu = PlaySceneControl.ControllerMenu.VolumeSettings;
		_playSceneControl.ShowText = false;
		_playSceneControl.ShowBorderSphere = false;
		_playSceneControl.SetButtonIcon("ic_arrow_left");
		_playSceneControl.AddListenerForMainButtonClick(ShowPlaySceneControlMainMenu);
		_playSceneControl.HideSubButton(0);
		_playSceneControl.AddPlaySceneSubButton(1);
		_playSceneControl.ChangeSubButton(1, Resources.Load("Drawable/Controller/ic_increase_white") as Texture2D,
			IncreaseVolume);
		_playSceneControl.AddPlaySceneSubButton(2);
		SetMuteButton();
		_playSceneControl.AddPlaySceneSubButton(3);
		_playSceneControl.ChangeSubButton(3, Resources.Load("Drawable/Controller/ic_decrease_white") as Texture2D,
			DecreaseVolume);
		_playSceneControl.HideSubButton(6);
		_playSceneControl.HideSubButton(7);
		SphereScrollControllerData subScrollControllerData = new SphereScrollControllerData();
		subScrollControllerData.Id = "sub_scroller_volume";
		subScrollControllerData.ScrollValueDelegate = SetVolume;
		subScrollControllerData.StartSpherePosition = SphereScrollControllerData.SpherePosition.BottomRight;
		subScrollControllerData.EndSpherePosition = SphereScrollControllerData.SpherePosition.TopRight;
		subScrollControllerData.FillAreaBackgroundInnerRadius = 0.775f;
		subScrollControllerData.FillAreaBackgroundOuterRadius = 0.925f;
		subScrollControllerData.HandleRadius = 0.15f;
		subScrollControllerData.Rotation = 10;
		subScrollControllerData.MaxFillAmount = 0.57f;
		if (_playerManager != null)
		{
			// The scroller works on a 0 to 100 scale: a player volume of 0.4 starts it at 40, and
			// SetVolume divides by 100 on the way back.
			subScrollControllerData.InitScrollValue = _playerManager.Volume * 100;
		}
		// Kept so it stays reachable; the main menu hides all sub scrollers when it is rebuilt.
		_scrollController = _playSceneControl.AddSubScrollController(subScrollControllerData);
	}

	public void ShowQuickNavigation()
	{
		if (_playerManager != null)
		{
			_playerManager.ToggleVisibilityOfTextQuickNavigation();
		}
	}

	/// <summary>
	/// E.g. a scroll value of 75 sets volume 0.75; the mute icon is refreshed because the change
	/// can alter IsMuteActivated.
	/// </summary>
	public void SetVolume(float value)
	{
		if (_playerManager != null)
		{
			_playerManager.SetVolume(value / 100);
			SetMuteButton();
		}
	}

	/// <summary>
	/// Each volume action refreshes slot 2 afterwards so its icon matches the mute state.
	/// </summary>
	public void IncreaseVolume()
	{
		if (_playerManager != null)
		{
			_playerManager.IncreaseVolume();
			SetMuteButton();
		}
	}

	public void DecreaseVolume()
	{
		if (_playerManager != null)
		{
			_playerManager.DecreaseVolume();
			SetMuteButton();
		}
	}

	public void ChangeMuteState()
	{
		if (_playerManager != null)
		{
			_playerManager.ChangeMuteState();
			SetMuteButton();
		}
	}

	public void RewindToStart()
	{
		if (_playerManager != null)
		{
			_playerManager.RewindToStart();
		}
	}

	/// <summary>
	/// Resets the controller, shuts networking down and clears the experience before leaving, so
	/// the welcome scene starts without them.
	/// </summary>
	public void LoadWelcomeScene()
	{
		Singleton<ControllerManager>.Instance.ResetControllerManager();
		ResetNetworking();
		Singleton<Experience>.Instance.Clear();
		LevelManager.LoadPlayerWelcomeScene();
	}
	public void OpenFirstRoom()
	{
		// The room Guid goes through its string form and back in OpenRoom; Guid.Empty is passed as
		// the second Guid.
		string roomGuid = Singleton<Experience>.Instance.GetFirstRoomID().ToString();
		OpenRoom(roomGuid);
	}
	public void OpenRoom(string roomGuid)
	{
		if (_playerManager != null)
		{
			_playerManager.StartOpenNewRoom(new Guid(roomGuid), Guid.Empty);
		}
	}

	/// <summary>
	/// Video and Picture files get their own player managers; a null file or any other media type
	/// falls through to the VRX player. Init calls this only when _playerManager is null, so the
	/// final check means nothing was chosen yet.
	/// </summary>
	private void SetPlayerMode(VRMediaFile file)
	{
		if (file != null)
		{
			if (file.MediaType == MediaType.Video)
			{
				_playerMode = PlayerMode.VIDEO;
				_playerManager = new VideoPlayerManager();
			}
			else if (file.MediaType == MediaType.Picture)
			{
				_playerMode = PlayerMode.PICTURE;
				_playerManager = new PicturePlayerManager();
			}
		}
		if (_playerManager == null)
		{
			_playerMode = PlayerMode.VRX;
			_playerManager = new VRXPlayerManager();
		}
	}

	/// <summary>
	/// Slot 2 always calls ChangeMuteState; only its icon switches between mute and speaker, and
	/// without a player manager the speaker icon is shown.
	/// </summary>
	private void SetMuteButton()
	{
		if (_playerManager != null && _playerManager.IsMuteActivated == true)
		{
			_playSceneControl.ChangeSubButton(2, Resources.Load("Drawable/Controller/ic_speaker_mute_white") as Texture2D,
				ChangeMuteState);
		}
		else
		{
			_playSceneControl.ChangeSubButton(2, Resources.Load("Drawable/Controller/ic_speaker_white") as Texture2D,
				ChangeMuteState);
		}
	}

	/// <summary>
	/// Shuts networking down, reports the live presentation as stopped and resets the mode so a
	/// later Init does not pass Host or Client on.
	/// </summary>
	private void ResetNetworking()
	{
		NetworkManager.Shutdown();
		Singleton<ExperienceManager>.Instance.LivePresentationStoppedEvent();
		ActualNetworkingMode = NetworkingMode.Normal;
	}

	private InputManager.InputMode _lastInputMode = InputManager.InputMode.VRLookMode;
	private void Start()
	{
		// Records the input mode at start so Update reacts only to later changes.
		_lastInputMode = Singleton<InputManager>.Instance.GetInputMode();
	}
	// Update is called once per frame

	void Update()
	{
		// Pictures and a running Init skip the slider and hosting work.
		if (_playerManager != null && !(_playerManager is PicturePlayerManager) && !_isInitiating)
		{
			_playerManager.UpdateSliderPosition();

			if (_actualNetworkingMode == NetworkingMode.Host)
			{
				// The first Host frame starts the stopwatch; once more than 250 ms have passed the
				// start message is sent again and timing restarts, so while hosting it repeats
				// roughly every quarter second, bounded by the frame rate.
				if (!_stopwatch.IsRunning)
					_stopwatch = System.Diagnostics.Stopwatch.StartNew();
				if (_stopwatch.ElapsedMilliseconds > 250)
				{
						StartLivePresentation();
						_stopwatch.Reset();
						_stopwatch.Start();
				}
			}
		}
		// On mobile touch devices each change of input mode updates the camera mode once.
		if (_playerManager != null && DeviceDetector.IsMobileTouchable && _lastInputMode != Singleton<InputManager>.Instance.GetInputMode())
		{
			_lastInputMode = Singleton<InputManager>.Instance.GetInputMode();
			_playerManager.UpdateCameraMode();
		}
	}
}
