/*
 * Plays an experience built from rooms: it builds each room's object tree, loads and plays rooms
 * through the Experience singleton, and moves between rooms with a staged transition. The room's
 * player events come back into this class and drive the next steps. A room switch runs in a fixed
 * order: StartOpenNewRoom starts a transition, its mid callback calls OpenNewRoom to arrange and
 * load the target, the loaded event runs InitRoom to make it current and continue the transition,
 * and the end callback removes the old room. The current, old and pending room ids and the
 * id-to-GameObject map are the shared state. Host or client networking mode also starts a network
 * manager, and client mode keeps playback and room buttons inactive.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using monoflow;

/// <summary>
///  This class represents the VRXPlayer. 
/// </summary>
public class VRXPlayerManager : PlayerManager, IInputManagerSceneEvents
{
    // parent for enrichment of current room
    private GameObject _currentRoomEnrichmentParent;

    // quick navigation for texts
    private TextQuickNavigation _textQuickNavigation;

    // network majig
    private NetworkManager _networkManager;
    /// <summary>
    /// Set only in client mode, from StartClient; OnConnected uses its connection to mark the
    /// client scene ready.
    /// </summary>
    private NetworkClient _networkClient;

    /// <summary>
    /// The transition most recently started by StartOpenNewRoom. It is cleaned up before a newer
    /// one replaces it, and InitRoom calls ContinueTransition on it once the target room has
    /// loaded.
    /// </summary>
    private TransitionBase _currentTransition;

    // should currently playing room start playing after transition
    private bool _playRoomAfterTransition;

    /// <summary>
    /// Set once in InitPlayer. ArrangeRoom leaves only this room enabled, and
    /// SetNextAndLastRoomButtons treats it as the one room without a predecessor.
    /// </summary>
    private Guid _firstRoomId = Guid.Empty;
    /// <summary>
    /// The room that play, pause, seek and the progress bar act on. During a switch it changes only
    /// in InitRoom, after the new room has loaded, not when the transition starts.
    /// </summary>
    private Guid _currentRoomId = Guid.Empty;
    /// <summary>
    /// Maps a room id to its root GameObject. ArrangeRoom adds entries, RemoveOldRoom drops the old
    /// room's entry, and SetCameraMode and LoadNewRoom look rooms up here.
    /// </summary>
    private Dictionary<Guid, GameObject> _roomGameObjectList = new Dictionary<Guid, GameObject>();

    /// <summary>
    /// the Id of the new room if playback go to another room.
    /// </summary>
    private Guid _newRoomId = Guid.Empty;

    /// <summary>
    /// the Id of the old room if playback go to another room.
    /// </summary>
    private Guid _oldRoomId = Guid.Empty;
    /// <summary>
    /// Filled by ArrangeEnrichment while a room's connectors are built, then refreshed and emptied
    /// at the end of ArrangeRoom, so between arrangements it is empty.
    /// </summary>
    private List<RoomConnectorViewModel> _roomConnectorsViewModels = new List<RoomConnectorViewModel>();
    /// <summary>
    /// Stays Normal unless SetNetworkingMode runs first. InitPlayer reads it to decide on
    /// networking, and each load, play toggle and room switch checks it again.
    /// </summary>
    private PlaySceneManager.NetworkingMode _networkingMode = PlaySceneManager.NetworkingMode.Normal;

    #region IRoomManager
    /// <summary>
    /// Finds the component lazily on the first read, under the play scene controller's object.
    /// While the controller or the child is missing it returns null, and later reads try the lookup
    /// again.
    /// </summary>
    public TextQuickNavigation TextQuickNavigation
    {
        get
        {
            if (_textQuickNavigation == null && PlaySceneController != null)
            {
                var quickNav = Singleton<GUIHelper>.Instance.GetChildFromGameObject(PlaySceneController.gameObject, "TextQuickNavigation");
                if (quickNav != null)
                {

                    _textQuickNavigation = quickNav.GetComponent<TextQuickNavigation>();
                }


                if (_textQuickNavigation != null)
                {
                    // The click callback is attached only when the lookup runs here; a value
                    // assigned through the setter does not get it.
                    _textQuickNavigation.OnElementClicked = OnTextQuickNavigationElementClicked;
                }
            }

            return _textQuickNavigation;
        }

        set
        {
            _textQuickNavigation = value;
        }
    }
    #endregion



    #region IPlayerManager
    /// <summary>
    /// Order matters here: the first room is arranged and put into the room map before
    /// SetCameraMode runs, because SetCameraMode looks the current room up in that map. The room is
    /// loaded last, either directly or through networking.
    /// </summary>
    public override void InitPlayer(string filePath, string fileName)
    {
        GetSettings();

        // The two parts are joined with no separator, e.g. "C:/data/" and "show" give
        // "C:/data/show". If either part is empty, _filePath keeps its earlier value.
        if (!String.IsNullOrEmpty(filePath) && !String.IsNullOrEmpty(fileName))
        {
            _filePath = filePath + fileName;
        }

        // Dropping entries from an earlier run keeps the map in step with the freshly arranged
        // first room.
        _roomGameObjectList.Clear();
        Singleton<Experience>.Instance.IsEditMode = false;
        // The first and current room ids both start at the experience's first room, so
        // SetNextAndLastRoomButtons hides the previous-room button at start.
        this._firstRoomId = this._currentRoomId = Singleton<Experience>.Instance.GetFirstRoomID();

        SetNextAndLastRoomButtons();
        ArrangeRoom(_firstRoomId);

        Singleton<InputManager>.Instance.RegisterForSceneEvents(this);
        SetCameraMode();
        SetVolume(Volume);

        if (this._networkingMode != PlaySceneManager.NetworkingMode.Normal)
        {
            // If no manager is found, neither host nor client starts, but playback is still left
            // paused below.
            _networkManager = ActivateNetworkManager();
            if (_networkManager != null)
            {
                // The host loads its room at once. A client loads nothing here and waits for
                // OnConnected, which runs once the connection is up.
                if (this._networkingMode == PlaySceneManager.NetworkingMode.Host)
                {
                    // start host
                    _networkManager.StartHost();
                    LoadRoomFromExperience(this._currentRoomId);
                }
                else
                {
                    // The client connects to the live presentation's address and port stored in
                    // ExperienceManager; the port is cast to int for the network manager.
                    _networkManager.networkAddress = Singleton<ExperienceManager>.Instance.LivePresentationUserExperience.IPAddressOfLivePresentation.ToString();
                    _networkManager.networkPort = (int)Singleton<ExperienceManager>.Instance.LivePresentationUserExperience.PortOfLivePresentation;

                    _networkClient = _networkManager.StartClient();
                    // register event handler
                    _networkClient.RegisterHandler(MsgType.Connect, OnConnected);
                    // register event handler
                    _networkClient.RegisterHandler(MsgType.Disconnect, OnDisconnected);
                }
            }

            // Host and client both start paused. The icon refresh gives a client the presentation
            // icon and the host the play icon.
            this._isPlaying = false; // live presentation is not starting playing automatically
            SetPlaySceneControllerIcon();
        }
        else
        {
            LoadRoomFromExperience(this._currentRoomId);
        }
    }

    /// <summary>
    /// Reading the property runs the lazy lookup, so cleanup still reaches the navigation even if
    /// it was never opened.
    /// </summary>
    public override void CleanUpPlayer()
    {
        if (this.TextQuickNavigation != null)
        {
            this.TextQuickNavigation.CleanUp();
        }
    }

    /// <summary>
    /// Hides the nine full, half and flat player objects, each looked up by its name key in
    /// _guiComponents.
    /// </summary>
    public override void InitVisibilityOfGameObjects()
    {
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.FullPlayerName]);
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.FullPlayerLeftName]);
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.FullPlayerRightName]);
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.HalfPlayerLeftName]);
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.HalfPlayerRightName]);
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.FlatPlayerLeftName]);
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.FlatPlayerRightName]);
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.HalfPlayerName]);
        Singleton<GUIHelper>.Instance.HideGameObject(this._guiComponents[PlaySceneManager.FlatPlayerName]);
    }

    /// <summary>
    /// This method is for updating the time label and position of the progressbar
    /// </summary>
    public override void UpdateSliderPosition()
    {
        // Both values stay at zero when the current room has no Player_Room, so the labels and the
        // bar show 0 of 0.
        var currentPositionInSeconds = 0.0f;
        var lengthInSeconds = 0.0f;

        // set bar progress and time
        var player = Singleton<Experience>.Instance.GetEnrichmentPlayer(this._currentRoomId) as Player_Room;
        if (player != null)
        {
            // The position and length are cached in base fields; SeekPlayer later uses
            // _mediaLength to turn a click on the bar into a time.
            this._currentPosition = player.ActualPosition;
            this._mediaLength = player.Duration;
            currentPositionInSeconds = System.Convert.ToSingle(this._currentPosition);
            lengthInSeconds = System.Convert.ToSingle(this._mediaLength);
        }

        SetPlaybackTextCurrentPosition(currentPositionInSeconds, lengthInSeconds);
        SetPlaybackTextLeftOver(currentPositionInSeconds, lengthInSeconds);
        SetPlaybackProgressBar(currentPositionInSeconds, lengthInSeconds);
    }

    /// <summary>
    /// Plays or pauses the media playback.
    /// </summary>
    public override void PlayOrPausePlayer()
    {
        // In client mode this does nothing, so a client cannot toggle playback. Otherwise it flips
        // _isPlaying, has Experience play or pause the current room, and refreshes the icon.
        if (this._networkingMode != PlaySceneManager.NetworkingMode.Client) // not in live presentation client mode
        {
            if (this._isPlaying)
            {
                this._isPlaying = false;
                Singleton<Experience>.Instance.Pause(this._currentRoomId);
            }
            else
            {
                this._isPlaying = true;
                Singleton<Experience>.Instance.Play(this._currentRoomId);
            }

            SetPlaySceneControllerIcon();
        }
    }

    /// <summary>
    /// Stops the media playback.
    /// </summary>
    public override void StopPlayer()
    {
        // Only the flag is cleared; Experience is not called here.
        this._isPlaying = false;
    }

    /// <summary>
    /// This method is for seeking to a new location.
    /// </summary>
    /// <param name="hitPoint">x, y value of the progressbar</param>
    public override void SeekPlayer(Vector2 hitPoint)
    {
        // The base class maps the bar hit point to a time within _mediaLength. Undefined is passed
        // as the state to apply after the seek.
        var seekPosition = GetSeekToPosition(hitPoint, this._mediaLength);
        SeekToPosition(seekPosition, PlayMachine.PlayState.Undefined);
    }

    public override void SetVolume(float volume)
    {
        // The value goes through CheckVolumeRange with 1.0 as the limit. Anything below 0.005
        // snaps to 0 and counts as mute: 0.004 becomes 0 and muted, 0.3 stays 0.3 and unmuted.
        Volume = CheckVolumeRange(volume, 1.0f);
        if (Volume < 0.005)
        {
            Volume = 0.0f;
            IsMuteActivated = true;
        }
        else
        {
            IsMuteActivated = false;
        }
        Singleton<Experience>.Instance.SetVolume(Volume);
        SetVolumeLevel(Volume);
    }

    public override void IncreaseVolume()
    {
        // Raises by one 0.1 step and always unmutes, e.g. 0 muted becomes 0.1 unmuted.
        Volume += 0.1f;
        Volume = CheckVolumeRange(Volume, 1.0f);
        IsMuteActivated = false;
        Singleton<Experience>.Instance.SetVolume(Volume);
        SetVolumeLevel(Volume);
    }

    public override void DecreaseVolume()
    {
        // Mute is set only when the result is not above zero. For example, 0.1 minus the 0.1 step
        // gives exactly 0, which is muted.
        Volume -= 0.1f;
        Volume = CheckVolumeRange(Volume, 1.0f);
        if (Volume > 0.0f)
        {
            IsMuteActivated = false;
        }
        else
        {
            IsMuteActivated = true;
        }
        Singleton<Experience>.Instance.SetVolume(Volume);
        SetVolumeLevel(Volume);
    }

    /// <summary>
    /// Muting sends 0 to Experience and the display but keeps Volume, so unmuting restores it.
    /// Unmuting at a stored volume of 0 would stay silent, so it raises the volume one step
    /// instead.
    /// </summary>
    public override void ChangeMuteState()
    {
        if (IsMuteActivated)
        {
            if (Volume == 0.0f)
            {
                IncreaseVolume();
                return;
            }

            IsMuteActivated = false;
            Singleton<Experience>.Instance.SetVolume(Volume);
            SetVolumeLevel(Volume);
        }
        else
        {
            IsMuteActivated = true;
            Singleton<Experience>.Instance.SetVolume(0.0f);
            SetVolumeLevel(0.0f);
        }
    }

    /// <summary>
    /// Returns true only when the current room has a non-empty NextRoomID. In that case the
    /// controller menu is closed and deactivated before the transition starts.
    /// OnPlaybackCompletedEvent uses the result to fall back to looping.
    /// </summary>
    public override bool OpenNextRoom()
    {
        var nextRoomAvailable = false;

        var roomEnrichment = Singleton<Experience>.Instance.GetEnrichment(_currentRoomId) as IRoomProps;
        if (roomEnrichment != null)
        {
            var nextRoomId = roomEnrichment.NextRoomID;
            if (nextRoomId != Guid.Empty)
            {
                nextRoomAvailable = true;
                PlaySceneController.Close();
                PlaySceneController.Deactivate();
                StartOpenNewRoom(nextRoomId, Guid.Empty);
            }
        }

        return nextRoomAvailable;
    }

    /// <summary>
    /// Mirrors OpenNextRoom but follows PreviousRoomID.
    /// </summary>
    public override bool OpenLastRoom()
    {
        var lastRoomAvailable = false;

        var roomEnrichment = Singleton<Experience>.Instance.GetEnrichment(_currentRoomId) as IRoomProps;
        if (roomEnrichment != null)
        {
            var lastRoomId = roomEnrichment.PreviousRoomID;
            if (lastRoomId != Guid.Empty)
            {
                lastRoomAvailable = true;
                PlaySceneController.Close();
                PlaySceneController.Deactivate();
                StartOpenNewRoom(lastRoomId, Guid.Empty);
            }
        }

        return lastRoomAvailable;
    }

    /// <summary>
    /// Asking for the room that is already current rewinds it to 0 instead of running a transition.
    /// Otherwise the old room is remembered for the hide and remove steps, and the transition type
    /// comes from the connector when one is given, or else from the current room.
    /// </summary>
    public override void StartOpenNewRoom(Guid newRoomId, Guid connectorId)
    {
        if (this._currentRoomId != newRoomId)
        {

            this._oldRoomId = _currentRoomId;

            // The BWFade default is overwritten in both branches below; only the input-mode check
            // further on can bring it back.
            var transitionType = TransitionBase.TransitionType.BWFade;

            if (connectorId != Guid.Empty)
            {
                var iRoomConnectorProps = Singleton<Experience>.Instance.GetEnrichment(connectorId) as IRoomConnectorProps;
                transitionType = iRoomConnectorProps.TransitionType;
            }
            else
            {
                var currentRoomProps = Singleton<Experience>.Instance.GetEnrichment(_currentRoomId) as IRoomProps;
                transitionType = currentRoomProps.TransitionType;
            }

            var transitionData = new TransitionData();

            // outside virtual reality only BW-Fade transitions are allowed
            if (Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.VRControllerMode)
            {
                transitionData.TransitionType = transitionType;
            }
            else
            {
                transitionData.TransitionType = TransitionBase.TransitionType.BWFade;
            }

            transitionData.ConnectorID = connectorId;

            // Runs first: saves whether the room was playing and pauses it through
            // PlayOrPausePlayer, so the end callback can resume.
            transitionData.TransitionStart.AddListener(() =>
            {
                // remember if we have to continue playing after the transition
                this._playRoomAfterTransition = this._isPlaying;

                // stop playing current room
                if (this._isPlaying)
                {
                    PlayOrPausePlayer();
                }
            });

            // Runs while the transition covers the view. OpenNewRoom arranges and loads the
            // target, and the old room's enrichments are hidden by their ids. The transition then
            // waits for InitRoom to call ContinueTransition.
            transitionData.TransitionMid.AddListener(() =>
            {
                if (this._currentTransition)
                {
                    // switch rooms
                    OpenNewRoom(newRoomId);
                    Debug.Log("Room opened");
                    HideCurrentRoomEnrichments();
                }
            });

            // Playback resumes only if it ran before the switch and is not already running. The
            // old room's objects are destroyed unless the transition reports
            // ForceContinueTransition.
            transitionData.TransitionEnd.AddListener(() =>
            {
                // continue playing new room automatically
                if (this._playRoomAfterTransition && !this._isPlaying)
                {
                    PlayOrPausePlayer();
                }

                if (this._currentTransition && !this._currentTransition.ForceContinueTransition)
                {
                    RemoveOldRoom();
                }
            });

            // Starting a new switch before the last one ends cleans up the earlier transition
            // before the field is replaced.
            if (this._currentTransition != null)
            {
                this._currentTransition.CleanUp();
            }

            // start new transition effect
            this._currentTransition = TransitionBase.StartTransition(transitionData);
        }
        else
        {
            SeekToPosition(0.0, PlayMachine.PlayState.Undefined);
        }
    }

    /// <summary>
    /// Changes the icon only while the controller shows the Play menu. A client always gets the
    /// presentation icon; others get play or pause from _isPlaying.
    /// </summary>
    public override void SetPlaySceneControllerIcon()
    {
        if (PlaySceneController.CurrentMenu == PlaySceneControl.ControllerMenu.Play)
        {
            if (this._networkingMode == PlaySceneManager.NetworkingMode.Client)
            {
                PlaySceneController.SetButtonIcon("ic_presentation_play_black");
            }
            else
            {
                if (this._isPlaying == false)
                {
                    PlaySceneController.SetButtonIcon("ic_quaderen_play");
                }
                else
                {
                    PlaySceneController.SetButtonIcon("ic_quaderen_pause");
                }
            }
        }
    }

    public override void OnShowMainMenu()
    {
        // Rebuilds the next and previous buttons, which are set up only while the Play menu is
        // current.
        SetNextAndLastRoomButtons();
    }
    #endregion

    #region IVRXPlayerManager
    /// <summary>
    /// InitPlayer reads this to decide whether to start networking, so it has to be set before that
    /// call.
    /// </summary>
    public override void SetNetworkingMode(PlaySceneManager.NetworkingMode networkingMode)
    {
        this._networkingMode = networkingMode;
    }
    #endregion

    #region IPlayerManager 2D
    public override void UpdateCameraMode()
    {
        SetCameraMode();
    }

    public override void SwitchMaterial()
    {
    }
    #endregion

    #region IPlayerManager Additions
    /// <summary>
    /// Does nothing when no quick navigation is found.
    /// </summary>
    public override void ToggleVisibilityOfTextQuickNavigation()
    {
        if (this.TextQuickNavigation != null)
        {
            this.TextQuickNavigation.SwitchActiveState();
        }
    }

    /// <summary>
    /// Reports true only when the navigation exists and CountElements(false) returns more than
    /// zero.
    /// </summary>
    public override bool IsTextQuickNavigationAvailable()
    {
        if (this.TextQuickNavigation != null && this.TextQuickNavigation.CountElements(false) > 0)
        {
            return true;
        }

        return false;
    }
    #endregion

    #region IInputManagerSceneEvents
    /// <summary>
    /// The D-pad goes through OpenNextRoom and OpenLastRoom directly, so it does not depend on the
    /// controller's sub-buttons being shown.
    /// </summary>
    public void OnDpadRightUp()
    {
        OpenNextRoom();
    }

    public void OnDpadLeftUp()
    {
        OpenLastRoom();
    }
    #endregion

    #region Player Events
    /// <summary>
    /// Registered in ArrangeRoom and fired when a room finishes loading. InitRoom completes any
    /// pending switch. Playback then starts only outside client mode and only if _isPlaying is
    /// already true; in host mode OpenNewRoom clears that flag, so the new room stays paused.
    /// </summary>
    public void OnLoadedEvent()
    {
        InitRoom(); // initiate room even in live presentation client mode

        if (this._networkingMode != PlaySceneManager.NetworkingMode.Client && this._isPlaying) // start playing only if not in live presentation mode
        {
             PlayRoom();
        }
    }

    /// <summary>
    /// These four handlers are registered in ArrangeRoom for the room's playing, paused, stopped
    /// and seeked events and take no action.
    /// </summary>
    public void OnPlayingEvent()
    {

    }

    public void OnPausedEvent()
    {

    }

    public void OnStoppedEvent()
    {

    }

    public void OnSeekedEvent()
    {

    }

    /// <summary>
    /// action on playback completion
    /// </summary>
    public void OnPlaybackCompletedEvent()
    {
        // Acts on the current room's FinalRoomAction. Loop seeks to 0 and keeps playing. Next room
        // opens the following room, or loops when there is none. Stop clears the flag, updates the
        // icon and seeks to 0 paused. Any other value does nothing.
        var iRoomProps = Singleton<Experience>.Instance.GetEnrichment(this._currentRoomId) as IRoomProps;
        if (iRoomProps != null)
        {
            var eAction = iRoomProps.FinalRoomAction;
            if (eAction == eFinalRoomAction.ActionLoop)
            {
                SeekToPosition(0.0, PlayMachine.PlayState.Playing);
            }
            else if (eAction == eFinalRoomAction.ActionNextRoom)
            {
                if (!OpenNextRoom())
                {
                    SeekToPosition(0.0, PlayMachine.PlayState.Playing);
                }
            }
            else if (eAction == eFinalRoomAction.ActionStop)
            {
                this._isPlaying = false;

                SetPlaySceneControllerIcon();

                SeekToPosition(0.0, PlayMachine.PlayState.Pausing);
            }
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Builds a room under the GUI canvas, wires its six player events, and adds a transparent
    /// sphere as the parent for enrichments. The background media is arranged first and then the
    /// other top-level enrichments. Rooms other than the first start disabled, and connector view
    /// models are refreshed at the end.
    /// </summary>
    private void ArrangeRoom(Guid roomId)
    {
        // Reset so that enrichments of this room never attach to the previous room's parent.
        this._currentRoomEnrichmentParent = null;

        // setup room            
        CreationObject roomCreationObject = Singleton<EnrichmentFactory>.Instance.Create(roomId, "EnrichmentRoom");
        var roomBuilder = new RoomBuilder(roomCreationObject);
        roomBuilder.SetParent(this._guiComponents[PlaySceneManager.GuiCanvas]);
        roomBuilder.SetRoomName(PlaySceneController);
        roomBuilder.AddOnLoadedEventListener(() => { OnLoadedEvent(); });
        roomBuilder.AddOnPlayingEventListener(() => { OnPlayingEvent(); });
        roomBuilder.AddOnPausedEventListener(() => { OnPausedEvent(); });
        roomBuilder.AddOnStoppedEventListener(() => { OnStoppedEvent(); });
        roomBuilder.AddOnSeekedEventListener(() => { OnSeekedEvent(); });
        roomBuilder.AddOnPlaybackCompletedEventListener(() => { OnPlaybackCompletedEvent(); });
        roomBuilder.SetRoomPlayMachine();

        // An id that is already in the map keeps its earlier GameObject.
        if (!this._roomGameObjectList.ContainsKey(roomId))
        {
            this._roomGameObjectList.Add(roomId, roomCreationObject.EnrichmentGameObject);
        }

        var transparentSphereCreationObject = Singleton<PrefabFactory>.Instance.Create("EnrichmentTransparentSphere");
        var standardBuilder = new StandardBuilder(transparentSphereCreationObject);
        standardBuilder.SetParent(roomCreationObject.EnrichmentGameObject);
        standardBuilder.SetName(roomCreationObject.EnrichmentId.ToString() + "_EnrichmentSphere");
        // ArrangeBackgroundEnrichment may replace this with the VRS object, so enrichments
        // arranged after the background attach to whichever parent it leaves.
        this._currentRoomEnrichmentParent = transparentSphereCreationObject.EnrichmentGameObject;

        // enumerates the enrichment objects
        if (transparentSphereCreationObject != null && transparentSphereCreationObject.EnrichmentGameObject != null)
        {
            // The list is walked twice so the background is placed before anything else; the break
            // means only the first background enrichment found is used.
            var enrichments = Singleton<Experience>.Instance.EnumerateEnrichments(roomId, MediaType.All);

            // vrs, window media
            foreach (Guid enrichmentId in enrichments)
            {
                var enrichmentProps = Singleton<Experience>.Instance.GetEnrichment(enrichmentId);
                if (enrichmentProps != null && enrichmentProps.IsBackgroundMedia)
                {
                    ArrangeBackgroundEnrichment(roomId, enrichmentId, roomCreationObject.EnrichmentGameObject);
                    break;
                }
            }

            // other enrichment
            foreach (Guid enrichmentId in enrichments)
            {
                var enrichmentProps = Singleton<Experience>.Instance.GetEnrichment(enrichmentId);
                if (enrichmentProps != null && !enrichmentProps.IsBackgroundMedia)
                {
                    // Every non-background enrichment at room level goes through
                    // ArrangeRoomEnrichments, which builds it as a container holding its own
                    // children.
                    ArrangeRoomEnrichments(roomId, enrichmentId, roomCreationObject.EnrichmentGameObject);
                }
            }
        }

        if (this._firstRoomId != roomId)
        {
            // Only the first room starts enabled. A later room is shown by LoadNewRoom when a
            // switch reaches it.
            roomBuilder.SetVisibility(VisibilityMode.Disabled);
        }

        // Refreshes names and previews for the connectors collected while this room was built,
        // then empties the list.
        ArrangeRoomConnectors();
    }

    /// <summary>
    /// Sends non-background enrichments to ArrangeContainer and background media to
    /// ArrangeBackgroundEnrichment. Unknown ids are skipped.
    /// </summary>
    private void ArrangeRoomEnrichments(Guid roomId, Guid enrichmentId, GameObject room)
    {
        var enrichment = Singleton<Experience>.Instance.GetEnrichment(enrichmentId);
        if (enrichment != null)
        {
            if (!enrichment.IsBackgroundMedia)
            {
                ArrangeContainer(roomId, enrichmentId);
            }
            else
            {
                ArrangeBackgroundEnrichment(roomId, enrichmentId, room);
            }
        }
    }

    /// <summary>
    /// Creates the container under the current room's enrichment parent and builds each child into
    /// its SubContainer. Visibility, background size and colour, position, rotation and child
    /// rotation are applied after the children exist.
    /// </summary>
    private void ArrangeContainer(Guid roomId, Guid containerId)
    {
        var containerCreationObject = Singleton<EnrichmentFactory>.Instance.Create(containerId, "EnrichmentContainer");

        // create container
        var containerBuilder = new EnrichmentContainerBuilder(containerCreationObject);
        containerBuilder.SetParent(this._currentRoomEnrichmentParent);

        var containedEnrichments = Singleton<Experience>.Instance.EnumerateEnrichments(containerId, MediaType.All);

        // create enrichments which are contained in the container
        foreach (Guid childEnrichmentId in containedEnrichments)
        {
            ArrangeEnrichment(roomId, childEnrichmentId, containerBuilder.SubContainer);
        }

        if (containerCreationObject.Enrichment != null)
        {
            containerBuilder.SetVisibility(containerCreationObject.Enrichment.VisibilityMode);
            containerBuilder.SetBackgroundWidthHeight();
            // These explicit casts throw InvalidCastException if the container's enrichment does
            // not implement IGraphicalProps or IContainerProps.
            containerBuilder.SetBackgroundColor(((IGraphicalProps)containerCreationObject.Enrichment).BackgroundColor);
            containerBuilder.Translate(containerCreationObject.Enrichment.Position);
            containerBuilder.Rotate(containerCreationObject.Enrichment.Orientation);
            containerBuilder.SetSubContainerOrientation(((IContainerProps)containerCreationObject.Enrichment).ChildRotationAngle);

            // Only minimized containers with at least one child get a minimize button; its icon
            // follows the type of the first child.
            if (containerCreationObject.Enrichment.VisibilityMode == VisibilityMode.Minimized)
            {
                var containerEnrichment = Singleton<Experience>.Instance.GetEnrichment(containerId) as ContainerEnrichment;
                if (containerEnrichment != null)
                {
                    if (containerEnrichment.ContainedEnrichments.Count > 0)
                    {
                        var enrichment = Singleton<Experience>.Instance.GetEnrichment(containerEnrichment.ContainedEnrichments[0]);
                        ArrangeMinimizeButton(containerCreationObject, containerBuilder, enrichment);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one enrichment by media type. Picture, audio and video get a permanent player tied to
    /// the room. Connectors also register a view model, and types not listed leave builder null and
    /// build nothing. Each built enrichment is then parented, bound to the room's state machine,
    /// and given its visibility.
    /// </summary>
    private void ArrangeEnrichment(Guid roomId, Guid enrichmentId, GameObject parent)
    {
        CreationObject creationObject = null;
        var enrichmentModel = Singleton<Experience>.Instance.GetEnrichment(enrichmentId);
        if (enrichmentModel != null)
        {
            Builder builder = null;
            switch (enrichmentModel.Type)
            {
                case MediaType.Picture: // picture
                    creationObject = Singleton<EnrichmentFactory>.Instance.CreateWithPermanentPlayer(roomId, enrichmentId, "PictureEnrichment", "PermanentPlayer");
                    builder = new PictureBuilder(creationObject);
                    builder.Scale(enrichmentModel.Scale);
                    ((PictureBuilder)builder).SetMaterial();
                    ((PictureBuilder)builder).SetTransparency();
                    // Pictures and texts with a URL click action get a ClickAction controls
                    // manager; videos get a Video manager only when ShowPlayerControls is set.
                    if (enrichmentModel.ClickAction == ClickAction.URL)
                    {
                        ArrangeEnrichmentControlsManager(creationObject, EnrichmentControlsManager.ManagerType.ClickAction, enrichmentModel.Type);
                    }
                    break;
                case MediaType.RoomConnector: // room connector
                    creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "RoomConnector");
                    builder = new RoomConnectorBuilder(creationObject);
                    builder.Scale(enrichmentModel.Scale);
                    var connectorViewModel = new RoomConnectorViewModel(enrichmentId);
                    // StartOpenNewRoom takes a target room and a connector id, and a non-empty
                    // connector id makes the transition type come from that connector's props.
                    connectorViewModel.AddOnClickListener(StartOpenNewRoom);
                    this._roomConnectorsViewModels.Add(connectorViewModel);
                    connectorViewModel.UpdateDefaultColor(((IRoomConnectorProps)enrichmentModel).Color);
                    ((RoomConnectorBuilder)builder).SetColor(((IRoomConnectorProps)enrichmentModel).Color);
                    ((RoomConnectorBuilder)builder).SetTransparency();
                    break;
                case MediaType.Text: // text
                    creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "TextEnrichment");
                    builder = new TextBuilder(creationObject);
                    ((TextBuilder)builder).SetText(((ITextProps)enrichmentModel).Content);
                    ((TextBuilder)builder).SetTextAlignment(TextAnchor.MiddleCenter);
                    ((TextBuilder)builder).SetColor(((ITextProps)enrichmentModel).Color);
                    builder.SetWidthAndHeight(enrichmentModel.Width, enrichmentModel.Height);

                    if (enrichmentModel.ClickAction == ClickAction.URL)
                    {
                        ArrangeEnrichmentControlsManager(creationObject, EnrichmentControlsManager.ManagerType.ClickAction, enrichmentModel.Type);
                    }
                    break;
                case MediaType.Audio: // audio
                    creationObject = Singleton<EnrichmentFactory>.Instance.CreateWithPermanentPlayer(roomId, enrichmentId, "AudioEnrichment", "PermanentPlayer");
                    builder = new AudioBuilder(creationObject);
                    ((AudioBuilder)builder).SetAudioSource();
                    ((AudioBuilder)builder).SetInitialVolume();
                    break;
                case MediaType.Video: // video
                    creationObject = Singleton<EnrichmentFactory>.Instance.CreateWithPermanentPlayer(roomId, enrichmentId, "VideoEnrichment", "PermanentPlayer");
                    builder = new VideoBuilder(creationObject);
                    builder.Scale(enrichmentModel.Scale);
                    ((VideoBuilder)builder).SetMaterial();
                    ((VideoBuilder)builder).SetInitialVolume();
                    ((VideoBuilder)builder).SetTransparency();

                    if (enrichmentModel.ShowPlayerControls)
                    {
                        ArrangeEnrichmentControlsManager(creationObject, EnrichmentControlsManager.ManagerType.Video, enrichmentModel.Type);
                    }

                    break;
            }

            if (builder != null)
            {
                builder.SetParent(parent);
                builder.SetStateMachine(roomId);
                builder.SetVisibility(enrichmentModel.VisibilityMode);
            }
        }
    }

    private void LayerCullingShow(Camera cam, int layerMask)
    {
        // ORs the mask in to make a layer visible. For example, a culling mask of 0b1000 with
        // layer bit 0b0010 becomes 0b1010.
        cam.cullingMask |= layerMask;
    }

    private void LayerCullingHide(Camera cam, int layerMask)
    {
        // ANDs with the inverted mask to drop a layer. For example, 0b1010 minus bit 0b0010
        // becomes 0b1000.
        cam.cullingMask &= ~layerMask;
    }

    private void LayerCullingHide(GameObject game, string layer)
    {
        if (game != null)
        {
            Camera cam = game.GetComponent<Camera>();
            if (cam != null)
            {
                // LayerMask.NameToLayer returns -1 for an unknown name. C# masks an int shift
                // count to its low five bits, so 1 << -1 sets bit 31.
                LayerCullingHide(cam, 1 << LayerMask.NameToLayer(layer));
            }
        }
    }

    private void LayerCullingShow(GameObject game, string layer)
    {
        if (game != null)
        {
            Camera cam = game.GetComponent<Camera>();
            if (cam != null)
            {
                LayerCullingShow(cam, 1 << LayerMask.NameToLayer(layer));
            }
        }
    }


    /// <summary>
    /// A VRS background becomes the rotating enrichment parent. Picture and video backgrounds are
    /// built as spheres or cubes, in mono or stereo, and the eye cameras' culling masks are set to
    /// match.
    /// </summary>
    private void ArrangeBackgroundEnrichment(Guid roomId, Guid enrichmentId, GameObject parent)
    {
        CreationObject creationObject = null;
        var backgroundEnrichment = Singleton<Experience>.Instance.GetEnrichment(enrichmentId);
        if (backgroundEnrichment != null && backgroundEnrichment.Type == MediaType.Vrs)
        {
            // arrange vrs
            creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "EnrichmentVRS");
            var vrsBuilder = new VRSBuilder(creationObject);

            // we need to spin the parent, not the sphere!
            var player = creationObject.EnrichmentPlayer as Player_Vrs;
            this._currentRoomEnrichmentParent = player.VRSObject;
            vrsBuilder.Rotate(creationObject.Enrichment.Orientation);
        }
        else if (backgroundEnrichment != null)
        {
            // show both cameras
            var camLeft = GameObject.Find("Main Camera (Left)");
            var camRight = GameObject.Find("Main Camera (Right)");

            // Both cameras first show both eye layers, which is the right state for mono media and
            // clears any stereo split left by an earlier room.
            LayerCullingShow(camLeft, "Right");
            LayerCullingShow(camRight, "Left");

            LayerCullingShow(camRight, "Right");
            LayerCullingShow(camLeft, "Left");

            // arrange window media
            if (backgroundEnrichment.Type == MediaType.Picture)
            {
                var picture = Singleton<Experience>.Instance.GetEnrichment(enrichmentId) as PictureEnrichment;
                // A picture counts as stereoscopic only when both the left and the right cube
                // faces exist and each has a non-empty Front entry.
                var stereoscopic = (picture != null) && (picture.LeftCubeFaces != null) && !String.IsNullOrEmpty(picture.LeftCubeFaces.Front) && (picture.RightCubeFaces != null) && !String.IsNullOrEmpty(picture.RightCubeFaces.Front);

                if (stereoscopic)
                {
                    // For stereo, each camera drops the other eye's layer, so the left camera sees
                    // only Left and the right camera sees only Right.
                    LayerCullingHide(camLeft, "Right");
                    LayerCullingHide(camRight, "Left");

                    LayerCullingShow(camRight, "Right");
                    LayerCullingShow(camLeft, "Left");

                    if (picture != null && picture.IsCubeMapped)
                    {
                        // Cube-mapped stereo pictures use the six-face cube prefab; other stereo
                        // pictures use the stereoscopic sphere flipped on Z.
                        creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "360Cube6S3D");
                        var builder = new PictureBuilder(creationObject);
                        builder.SetParent(parent);
                        builder.SetStateMachine(roomId);
                    }
                    else
                    {
                        creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "EnrichmentPictureStereoscopic");
                        var builder = new StereoscopicPictureBuilder(creationObject);
                        builder.SetParent(parent);
                        builder.SetStateMachine(roomId);
                        builder.SetMaterial();
                        builder.FlipAxis(MPMPScaleFlip.Axis.Z);
                        builder.Rotate(creationObject.Enrichment.Orientation);
                    }
                }
                else
                {
                    // Mono pictures use the six-face cube when cube-mapped. Otherwise they use the
                    // 360 sphere, flipped on X and Z and rotated to the enrichment's orientation.
                    if (picture != null && picture.IsCubeMapped)
                    {
                        creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "360Cube6S");
                        var builder = new CubePictureBuilder(creationObject);
                        builder.SetParent(parent);
                        builder.SetStateMachine(roomId);
                    }
                    else
                    {
                        creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "360Sphere");
                        var builder = new PictureBuilder(creationObject);
                        builder.SetParent(parent);
                        builder.SetStateMachine(roomId);
                        builder.SetMaterial();
                        builder.FlipAxis(MPMPScaleFlip.Axis.X);
                        builder.FlipAxis(MPMPScaleFlip.Axis.Z);
                        builder.Rotate(creationObject.Enrichment.Orientation);
                    }
                }
            }
            else if (backgroundEnrichment.Type == MediaType.Video)
            {
                // For video, stereo is decided by a TopBottom or SideBySide camera mode, and the
                // culling set above is left showing both layers.
                var mediaDisplayMode = Singleton<Experience>.Instance.GetEnrichment(enrichmentId) as IMediaDisplayMode;
                var stereoscopic = (mediaDisplayMode != null && (mediaDisplayMode.CameraMode == MediaCameraMode.TopBottom || mediaDisplayMode.CameraMode == MediaCameraMode.SideBySide));

                if (stereoscopic)
                {
                    creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "EnrichmentVideoStereoscopic");
                    var builder = new StereoscopicVideoBuilder(creationObject);
                    builder.SetParent(parent);
                    builder.SetStateMachine(roomId);
                    builder.SetMaterial();
                    builder.FlipAxis(MPMPScaleFlip.Axis.Z);
                    builder.FlipAxis(MPMPScaleFlip.Axis.Y);
                    builder.Rotate(creationObject.Enrichment.Orientation);
                    builder.SetInitialVolume();
                }
                else
                {
                    // Mono video uses the same 360 sphere prefab as mono pictures but is flipped
                    // on all three axes.
                    creationObject = Singleton<EnrichmentFactory>.Instance.Create(enrichmentId, "360Sphere");
                    var builder = new VideoBuilder(creationObject);
                    builder.SetParent(parent);
                    builder.SetStateMachine(roomId);
                    builder.SetMaterial();
                    builder.FlipAxis(MPMPScaleFlip.Axis.Y);
                    builder.FlipAxis(MPMPScaleFlip.Axis.X);
                    builder.FlipAxis(MPMPScaleFlip.Axis.Z);
                    builder.Rotate(creationObject.Enrichment.Orientation);
                    builder.SetInitialVolume();
                }
            }
        }
    }

    /// <summary>
    /// Creates a minimize button under the room's enrichment parent and links it to the container
    /// with an icon for the first child's type. Its activated state mirrors the container's
    /// visibility, with Visible inactive and Minimized active. It is placed near the container's
    /// lower-left corner.
    /// </summary>
    private void ArrangeMinimizeButton(CreationObject containerCreationObject, EnrichmentContainerBuilder containerBuilder, IEnrichmentProps enrichment)
    {
        var minimizeButtonPrefab = Singleton<PrefabFactory>.Instance.Create("EnrichmentMinimizeBtn");
        var mzBtn = MinimizeButton.GetMinimizeButtonFromGameObject(minimizeButtonPrefab.EnrichmentGameObject);

        if (mzBtn != null)
        {
            mzBtn.SetParent(this._currentRoomEnrichmentParent);
            mzBtn.AffectedObject = containerCreationObject;
            mzBtn.MinimizeButtonGameObject = minimizeButtonPrefab.EnrichmentGameObject;
            mzBtn.SetIcon(GetMinimizeIconForContainer(containerCreationObject), Colors.DefaultIconColor);

            if (containerCreationObject.Enrichment.VisibilityMode == VisibilityMode.Visible)
            {
                mzBtn.IsActivated = false;
            }
            else if (containerCreationObject.Enrichment.VisibilityMode == VisibilityMode.Minimized)
            {
                mzBtn.IsActivated = true;

            }
            containerBuilder.SetVisibility(containerCreationObject.Enrichment.VisibilityMode);
            mzBtn.AddButtonClickEvent();
            mzBtn.Translate(containerCreationObject.Enrichment.Position);
            mzBtn.Rotate(containerCreationObject.Enrichment.Orientation);

            var childCont = Singleton<GUIHelper>.Instance.GetChildFromGameObject(containerCreationObject.EnrichmentGameObject, "ChildContainer");
            // For example, a computed position of (-300, -400, 0) is scaled by 0.001 to (-0.3,
            // -0.4, 0) and then shifted by 0.01 to (-0.31, -0.41, 0).
            var mzPos = CalcMinimizeBtnPosition(childCont);

            float pointFactor = 0.001f;

            // add some offset from point factor calculation
            float offset = 10 * pointFactor;

            // transform minimize btn according to point factor calc
            mzPos *= (pointFactor);

            mzPos.x -= offset;
            mzPos.y -= offset;

            mzBtn.SetLocalPosition(mzPos);
        }
    }

    /// <summary>
    /// Returns null when no creation object is given, when it is not a container, or when the
    /// container is empty. Picture, text and video map to icon names, and other types pass an empty
    /// name to GetIcon.
    /// </summary>
    private Texture2D GetMinimizeIconForContainer(CreationObject creationObject)
    {
        Texture2D icon = null;
        if (creationObject == null)
        {
            return icon;
        }

        var containerEnrichment = creationObject.Enrichment as ContainerEnrichment;
        if (containerEnrichment != null)
        {
            var containedEnrichments = containerEnrichment.EnumerateEnrichments(MediaType.All);
            if (containedEnrichments != null)
            {
                if (containedEnrichments.Count > 0)
                {
                    var enrichment = Singleton<Experience>.Instance.GetEnrichment(containedEnrichments[0]);

                    if (enrichment != null)
                    {
                        var iconStr = string.Empty;
                        switch (enrichment.Type)
                        {
                            case MediaType.Picture:
                                iconStr = "ic_image";
                                break;
                            case MediaType.Text:
                                iconStr = "ic_text";
                                break;
                            case MediaType.Video:
                                iconStr = "ic_video";
                                break;
                        }

                        icon = Singleton<ControllerManager>.Instance.GetIcon(iconStr);
                    }
                }
            }
        }

        return icon;
    }

    /// <summary>
    /// Reuses an existing Ctrls_EnrichmentInteraction child that has a manager; otherwise it
    /// instantiates the prefab and parents it. Text gets scale 4 and rotation (180, 180, 0); other
    /// types get scale 1 and rotation (270, 180, 0).
    /// </summary>
    private void ArrangeEnrichmentControlsManager(CreationObject creationObject, EnrichmentControlsManager.ManagerType managerType, MediaType mediaType)
    {
        if (creationObject == null)
        {
            return;
        }

        var enrichment = Singleton<Experience>.Instance.GetEnrichment(creationObject.EnrichmentId);
        if (enrichment == null)
        {
            return;
        }

        var ctrlsEnrichment = Singleton<GUIHelper>.Instance.GetChildFromGameObject(creationObject.EnrichmentGameObject, "Ctrls_EnrichmentInteraction");
        var manager = EnrichmentControlsManager.GetManagerFromGameObject(ctrlsEnrichment);
        if (manager == null)
        {
            var prefab = Singleton<PrefabFactory>.Instance.Create("Ctrls_EnrichmentInteraction");
            manager = EnrichmentControlsManager.GetManagerFromGameObject(prefab.EnrichmentGameObject);

            if (manager != null)
            {
                manager.SetParent(creationObject.EnrichmentGameObject);
                manager.SetLocalPosition(new Vector3(0.0f, 0.0f, 0.0f));
                if (mediaType == MediaType.Text)
                {
                    manager.SetLocalScale(new Vector3(4.0f, 4.0f, 1.0f));
                    manager.SetLocalRotation(new Vector3(180.0f, 180.0f, 0));
                }
                else
                {
                    manager.SetLocalScale(new Vector3(1.0f, 1.0f, 1.0f));
                    manager.SetLocalRotation(new Vector3(270.0f, 180.0f, 0));
                }
            }
        }

        if (manager != null)
        {
            // For text, the size is the object's size times its local scale plus 10 on each axis,
            // e.g. 200×100 at scale 1 gives 210×110. For other types it is 150 times scale x and
            // z, so scale (2, 1, 0.5) gives 300×75. The manager's inverse scale (0.5, 2, 1)
            // offsets the parent's scaling. A zero or negative x or z scale leaves the size at
            // 0×0.
            var controlsSize = new Vector2();
            if (mediaType == MediaType.Text)
            {
                // get space for buttons                    
                controlsSize = Singleton<GUIHelper>.Instance.GetSizesFromGameObject(creationObject.EnrichmentGameObject);
                controlsSize *= (Vector2)creationObject.EnrichmentGameObject.transform.localScale;
                controlsSize.x += 10f;
                controlsSize.y += 10f;
            }
            else
            {
                if (creationObject.EnrichmentGameObject != null)
                {
                    if (creationObject.EnrichmentGameObject.transform.localScale.x > 0.0f && creationObject.EnrichmentGameObject.transform.localScale.z > 0.0f)
                    {
                        controlsSize.x = 150f * creationObject.EnrichmentGameObject.transform.localScale.x;
                        controlsSize.y = 150f * creationObject.EnrichmentGameObject.transform.localScale.z;
                        manager.SetLocalScale(new Vector3(1.0f / creationObject.EnrichmentGameObject.transform.localScale.x, 1.0f / creationObject.EnrichmentGameObject.transform.localScale.z, 1.0f));
                    }
                }
            }

            manager.SetWidthAndHeight(controlsSize.x, controlsSize.y);
            manager.Type = managerType;
            manager.Activate();

            // Video managers get the enrichment's player as an IVideoPlayer and its autoplay flag;
            // click-action managers get the enrichment's URL.
            if (managerType == EnrichmentControlsManager.ManagerType.Video)
            {
                var videoplayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(creationObject.EnrichmentId) as IVideoPlayer;
                if (enrichment == null)
                {
                    return;
                }

                manager.VideoPlayer = videoplayer;
                manager.IsAutoplay = enrichment.IsAutoplay;
            }
            else if (managerType == EnrichmentControlsManager.ManagerType.ClickAction)
            {
                manager.Link = creationObject.Enrichment.ClickActionURL;
            }
        }
    }

    /// <summary>
    /// The list holds only connectors built during the latest ArrangeRoom, and clearing it keeps
    /// the next room's refresh from touching them again.
    /// </summary>
    private void ArrangeRoomConnectors()
    {
        // update viewmodel
        foreach (var connector in this._roomConnectorsViewModels)
        {
            connector.UpdateRoomName();
            connector.UpdateRoomPreview();
        }

        // clear list again because this method is called again after we change the current room
        this._roomConnectorsViewModels.Clear();
    }

    private void FreePicEnrichmentTexture(GameObject enrichment)
    {
        // Frees the media texture of the first Player_Picture found on the object or its children.
        var player = enrichment.GetComponentInChildren<Player_Picture>();
        if (player != null)
        {
            var media = player.MediaFile;
            if (media != null)
            {
                media.FreeTexture();
            }
        }
    }

    /// <summary>
    /// Works only while a switch is pending. It shows the target room's GameObject from the map,
    /// asks Experience to load the room, and returns true.
    /// </summary>
    private bool LoadNewRoom()
    {
        var newRoomLoaded = false;
        if (this._newRoomId != Guid.Empty)
        {
            GameObject roomGameObject = null;
            this._roomGameObjectList.TryGetValue(_newRoomId, out roomGameObject);
            Singleton<GUIHelper>.Instance.ShowGameObject(roomGameObject);

            newRoomLoaded = true;

            LoadRoomFromExperience(this._newRoomId);
        }

        return newRoomLoaded;
    }

    private void LoadRoomFromExperience(Guid roomId)
    {
        // In host or client mode, Experience is given the networking mode for this room before
        // every load.
        if (this._networkingMode != PlaySceneManager.NetworkingMode.Normal)
        {
            Singleton<Experience>.Instance.SetNetworkMode(roomId, this._networkingMode);
        }

        Singleton<Experience>.Instance.Load(roomId);
    }

    /// <summary>
    /// Runs on every loaded event but acts only while a switch is pending. The target becomes
    /// current, camera, buttons and icon are refreshed, and the transition resumes. The pending id
    /// is then cleared, so the initial load of the first room passes through with no effect.
    /// </summary>
    private void InitRoom()
    {
        if (this._newRoomId != Guid.Empty)
        {
            this._currentRoomId = this._newRoomId;
            SetCameraMode();
            SetNextAndLastRoomButtons();
            SetPlaySceneControllerIcon();

            if (this._currentTransition != null)
            {
                // continue to second part of the transition
                this._currentTransition.ContinueTransition();
            }

            this._newRoomId = Guid.Empty;
        }
    }

    /// <summary>
    /// PlayOrPausePlayer toggles, so it is used only when stopped. When the flag is already set,
    /// Play is called directly so the toggle cannot pause the room. OnLoadedEvent calls this only
    /// with the flag set.
    /// </summary>
    private void PlayRoom()
    {
        if (!this._isPlaying)
        {
            PlayOrPausePlayer();
        }
        else
        {
            Singleton<Experience>.Instance.Play(this._currentRoomId);
        }
    }

    /// <summary>
    /// For the current room, a picture or video background in TopBottom or SideBySide mode sets up
    /// the stereo split on the background object and the cameras for the input mode; other
    /// backgrounds reset both viewports.
    /// </summary>
    private void SetCameraMode()
    {    
        var roomEnrichmentModel = Singleton<Experience>.Instance.GetEnrichment(this._currentRoomId) as IRoomProps;
        GameObject roomGameObject = null;
        this._roomGameObjectList.TryGetValue(_currentRoomId, out roomGameObject);

        // When the room has no props or is not in the map, the viewports are reset and nothing
        // else changes.
        if (roomEnrichmentModel == null || roomGameObject == null)
        {
            ResetCameraMode();
            return;
        }

        var backgroundEnrichmentId = roomEnrichmentModel.BackgroundMediaID;
        var creationObject = new CreationObject(backgroundEnrichmentId);
        // When the creation object has no GameObject of its own, the child of the room named after
        // the background id is used instead.
        if (creationObject.EnrichmentGameObject == null)
        {
            var backgroundEnrichmentGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(roomGameObject, backgroundEnrichmentId.ToString());
            creationObject.EnrichmentGameObject = backgroundEnrichmentGameObject;
        }

        var backgroundEnrichment = Singleton<Experience>.Instance.GetEnrichment(backgroundEnrichmentId);
        var mediaDisplayMode = Singleton<Experience>.Instance.GetEnrichment(backgroundEnrichmentId) as IMediaDisplayMode;
        // A missing background or a background without a display mode leaves the cameras as they
        // are, without a reset.
        if (backgroundEnrichment != null && mediaDisplayMode != null)
        {
            if (backgroundEnrichment.Type == MediaType.Picture && (mediaDisplayMode.CameraMode == MediaCameraMode.TopBottom || mediaDisplayMode.CameraMode == MediaCameraMode.SideBySide))
            {
                var stereoscopic = new StereoscopicPictureBuilder(creationObject);
                if (mediaDisplayMode.CameraMode == MediaCameraMode.TopBottom)
                {
                    // TopBottom splits the frame into TOP and BOTTOM halves, and SideBySide into
                    // LEFT and RIGHT.
                    stereoscopic.SwitchMpmpVrSetup(VRVideoMode.TOP, VRVideoMode.BOTTOM);
                }
                else
                {
                    stereoscopic.SwitchMpmpVrSetup(VRVideoMode.LEFT, VRVideoMode.RIGHT);
                }

                SetCamerasByInputMode();
            }
            else if (backgroundEnrichment.Type == MediaType.Video && (mediaDisplayMode.CameraMode == MediaCameraMode.TopBottom || mediaDisplayMode.CameraMode == MediaCameraMode.SideBySide))
            {
                var stereoscopic = new StereoscopicVideoBuilder(creationObject);
                if (mediaDisplayMode.CameraMode == MediaCameraMode.TopBottom)
                {
                    stereoscopic.SwitchMpmpVrSetup(VRVideoMode.TOP, VRVideoMode.BOTTOM);
                }
                else
                {
                    stereoscopic.SwitchMpmpVrSetup(VRVideoMode.LEFT, VRVideoMode.RIGHT);
                }

                SetCamerasByInputMode();
            }
            else
            {
                ResetCameraMode();
            }
        }
    }

    private void SetCamerasByInputMode()
    {
        // VR controller and mobile touch modes hide the left camera and the left full player and
        // reset the right camera's viewport so it renders alone. Other modes only show the left
        // camera again.
        if ((Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.VRControllerMode) || (Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.MobileTouchMode))
        {
            Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.MainCameraLeftName]);
            Singleton<GUIHelper>.Instance.HideGameObject(_guiComponents[PlaySceneManager.FullPlayerLeftName]);
            Singleton<GUIHelper>.Instance.ResetCameraViewportRect(_guiComponents[PlaySceneManager.MainCameraRightName]);
        }
        else
        {
            Singleton<GUIHelper>.Instance.ShowGameObject(_guiComponents[PlaySceneManager.MainCameraLeftName]);
        }
    }

    private void ResetCameraMode()
    {
        // Resets the viewport rects of both eye cameras.
        Singleton<GUIHelper>.Instance.ResetCameraViewportRect(_guiComponents[PlaySceneManager.MainCameraLeftName]);
        Singleton<GUIHelper>.Instance.ResetCameraViewportRect(_guiComponents[PlaySceneManager.MainCameraRightName]);
    }

    private void SeekToPosition(double seekToPosition, PlayMachine.PlayState actionToBeExecutedAfter = PlayMachine.PlayState.Undefined)
    {
        // The target is stored in the base field before the seek is sent for the current room,
        // together with the state to apply afterwards, e.g. Playing for a loop.
        this._seekToPosition = seekToPosition;
        Singleton<Experience>.Instance.Seek(this._currentRoomId, this._seekToPosition, actionToBeExecutedAfter);
    }

    /// <summary>
    /// True when the room's props exist and name a non-empty next room.
    /// </summary>
    private bool HasNextRoom(Guid roomId)
    {
        var nextRoomAvailable = false;

        var roomEnrichment = Singleton<Experience>.Instance.GetEnrichment(roomId) as IRoomProps;
        if (roomEnrichment != null)
        {
            var nextRoomId = roomEnrichment.NextRoomID;
            if (nextRoomId != Guid.Empty)
            {
                nextRoomAvailable = true;
            }
        }

        return nextRoomAvailable;
    }

    /// <summary>
    /// Four cases, only while the Play menu is current. No next room in the first room, or client
    /// mode, hides both buttons. The first room with a next room shows next only. A later room with
    /// no next shows previous only. Otherwise both show. Any room other than the first is taken to
    /// have a previous room, and a one-room experience hides both. Quick navigation is set up in
    /// every case.
    /// </summary>
    private void SetNextAndLastRoomButtons()
    {
        // In the main menu, sub-button 3 opens the next room and sub-button 6 the previous one.
        if (PlaySceneController.CurrentMenu == PlaySceneControl.ControllerMenu.Play)
        {
            var nextRoomAvailable = HasNextRoom(this._currentRoomId);

            if ((!nextRoomAvailable && (this._currentRoomId == this._firstRoomId)) || this._networkingMode == PlaySceneManager.NetworkingMode.Client) // room has no next or last sibling or we are on live presentation client
            {
                PlaySceneController.HideSubButton(3);
                PlaySceneController.HideSubButton(6);
            }
            else if (this._currentRoomId == this._firstRoomId)
            {
                // room has no sibling before
                PlaySceneController.AddPlaySceneSubButton(3);
                // Each call loads the icon from Resources and binds the button to OnOpenNextRoom.
                PlaySceneController.ChangeSubButton(3, Resources.Load("Drawable/Controller/ic_quaderen_end") as Texture2D, OnOpenNextRoom);
                PlaySceneController.HideSubButton(6);
            }
            else if (!nextRoomAvailable)
            {
                // room has no sibling after
                PlaySceneController.HideSubButton(3);
                PlaySceneController.AddPlaySceneSubButton(6);
                PlaySceneController.ChangeSubButton(6, Resources.Load("Drawable/Controller/ic_quaderen_start") as Texture2D, OnOpenLastRoom);
            }
            else
            {
                PlaySceneController.AddPlaySceneSubButton(3);
                PlaySceneController.ChangeSubButton(3, Resources.Load("Drawable/Controller/ic_quaderen_end") as Texture2D, OnOpenNextRoom);
                PlaySceneController.AddPlaySceneSubButton(6);
                PlaySceneController.ChangeSubButton(6, Resources.Load("Drawable/Controller/ic_quaderen_start") as Texture2D, OnOpenLastRoom);
            }
        }

        PlaySceneController.InitQuickNavigations(_currentRoomId, this);
    }

    private void OnOpenNextRoom()
    {
        OpenNextRoom();
    }

    private void OnOpenLastRoom()
    {
        OpenLastRoom();
    }

    private void HideCurrentRoomEnrichments()
    {
        // Deactivates each of the old room's enrichments that GameObject.Find can locate by its
        // id, which covers only active objects.
        var elementIds = Singleton<Experience>.Instance.EnumerateEnrichments(this._oldRoomId, MediaType.All);
        foreach (Guid elementId in elementIds)
        {
            GameObject enrichmentObject = GameObject.Find(elementId.ToString());
            if (enrichmentObject)
            {
                enrichmentObject.SetActive(false);
            }
        }
    }

    private void RemoveOldRoom()
    {
        // Finds the old room's root by its id, hides it and destroys it; Unity completes the
        // Destroy after the current update. The map entry is removed as well.
        GameObject roomGameObject = GameObject.Find(this._oldRoomId.ToString());
        if (roomGameObject != null)
        {
            Singleton<GUIHelper>.Instance.HideGameObject(roomGameObject);
            GameObject.Destroy(roomGameObject);
        }

        if (this._roomGameObjectList.ContainsKey(this._oldRoomId))
        {
            this._roomGameObjectList.Remove(this._oldRoomId);
        }
    }

    /// <summary>
    /// Returns null when the NetworkManager child cannot be found. The Networking root must be
    /// active for GameObject.Find to locate it, while the child may start inactive.
    /// </summary>
    private NetworkManager ActivateNetworkManager()
    {
        NetworkManager networkManager = null;

        var networkingRootObject = GameObject.Find("Networking");
        var networkManagerObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(networkingRootObject, "NetworkManager");
        if (networkManagerObject != null)
        {
            networkManagerObject.SetActive(true); // activate network manager but keep the prefab inactive in the scene for performace
            networkManager = networkManagerObject.GetComponent<NetworkManager>();
        }
        return networkManager;
    }

    private void OnConnected(NetworkMessage networkMessage)
    {

        // The room is loaded only once connected; the client is then marked ready and adds a
        // player with controller id 0.
        LoadRoomFromExperience(this._currentRoomId);
        ClientScene.Ready(this._networkClient.connection);
        ClientScene.AddPlayer(0);
    }

    private void OnDisconnected(NetworkMessage networkMessage)
    {
        // Losing the connection sends the user back to the welcome scene.
        Singleton<PlaySceneManager>.Instance.LoadWelcomeScene();
    }

    private void OnTextQuickNavigationElementClicked(Guid elementId)
    {
        // The clicked element's id is used as the target room, with no connector, so the room's
        // own transition type applies.
        PlaySceneController.Close();
        PlaySceneController.Deactivate();

        StartOpenNewRoom(elementId, Guid.Empty);
    }

    /// <summary>
    /// Returns false for the current room or an empty id. It arranges the target, frees picture
    /// textures on all active Enrichment-tagged objects, and, when both rooms' enrichments are
    /// RoomEnrichments, records the pending id and swaps their visibility. Host mode also pauses
    /// and notifies the network state machine. Outside client mode the old room stops before the
    /// load. It returns true even when the room lookups fail and nothing loads.
    /// </summary>
    private bool OpenNewRoom(Guid newRoomId)
    {
        if (newRoomId == this._currentRoomId || newRoomId == Guid.Empty)
        {
            return false;
        }

        ArrangeRoom(newRoomId);

        GameObject[] enrichments = GameObject.FindGameObjectsWithTag("Enrichment");
        foreach (GameObject enrichment in enrichments)
        {
            FreePicEnrichmentTexture(enrichment);
        }

        var newRoomEnrichment = Singleton<Experience>.Instance.GetEnrichment(newRoomId) as RoomEnrichment;
        var currentRoomEnrichment = Singleton<Experience>.Instance.GetEnrichment(this._currentRoomId) as RoomEnrichment;
        if (newRoomEnrichment != null && currentRoomEnrichment != null)
        {
            this._newRoomId = newRoomId;

            newRoomEnrichment.VisibilityMode = VisibilityMode.Visible;
            currentRoomEnrichment.VisibilityMode = VisibilityMode.Disabled;
            if (this._networkingMode != PlaySceneManager.NetworkingMode.Client)
            {
                if (this._networkingMode == PlaySceneManager.NetworkingMode.Host)
                {
                    this._isPlaying = false; // on live presentation room is always paused after opening
                    NetworkStateMachine networkStateMachine = NetworkStateMachine.GetNetworkStateMachine();
                    if (networkStateMachine != null)
                    {
                        networkStateMachine.ResetClientIconColors();
                        networkStateMachine.OpenRoom(newRoomId.ToString());
                    }
                }
                Singleton<Experience>.Instance.Stop(this._currentRoomId);
            }

            LoadNewRoom();
        }

        return true;
    }

    private Vector3 CalcMinimizeBtnPosition(GameObject childsContainerGameObject)
    {
        var minimizeBtnEndPos = Vector3.zero;

        if (childsContainerGameObject != null)
        {
            if (childsContainerGameObject.GetComponentInChildren<MeshFilter>())
            {
                var mesh = childsContainerGameObject.GetComponentInChildren<MeshFilter>();
                            
                // The extents are half the mesh bounds' size, e.g. a 4×2×1 mesh gives (2, 1, 0.5)
                // and a start point of (-2, -1, 0.5).
                var meshMaxExtents = mesh.mesh.bounds.extents;

                Vector3 minimizeBtnStartPos = Vector3.zero;
                minimizeBtnStartPos.x -= Math.Abs(meshMaxExtents.x);
                minimizeBtnStartPos.y -= Math.Abs(meshMaxExtents.y);
                minimizeBtnStartPos.z += Math.Abs(meshMaxExtents.z);

                var worldCorrectPos = mesh.transform.TransformPoint(minimizeBtnStartPos);
                
                
                // The corner goes from mesh space to world and back into the container's space.
                // There x and y are forced non-positive, so the button ends up to the lower left
                // of the container's origin.
                var meshOrigin = childsContainerGameObject.transform.InverseTransformPoint(worldCorrectPos);
                
                if (meshOrigin.x > 0.0f)
                {
                    meshOrigin.x = -1.0f * meshOrigin.x;
                }

                if (meshOrigin.y > 0.0f)
                {
                    meshOrigin.y = -1.0f * meshOrigin.y;
                }

                minimizeBtnEndPos = childsContainerGameObject.transform.TransformPoint(meshOrigin);
            }
            else
            {
                // prevent error if picture is empty
                Text pictureText = childsContainerGameObject.GetComponentInChildren<Text>();

                if (pictureText != null)
                {
                    var rt = pictureText.GetComponent<RectTransform>();
                    if (rt)
                    {
                        Vector3[] v = new Vector3[4];
                        // GetWorldCorners fills the array starting with the bottom-left corner,
                        // which is then moved 10 units left and down.
                        rt.GetWorldCorners(v);
                        minimizeBtnEndPos = v[0] - new Vector3(10f, 10f, 0);
                    }
                }
                else
                {
                    minimizeBtnEndPos = childsContainerGameObject.transform.position;
                }
            }
        }

        // Only the direction is kept and it is stretched to ContainerDistance; a zero vector
        // normalizes to zero, so a missing container gives the origin.
        return minimizeBtnEndPos.normalized*Experience.ContainerDistance;
    }
    #endregion
}
