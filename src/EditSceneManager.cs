/*
 * Builds and tears down the room-editing scene, where one room's background media and its
 * containers of enrichments become scene objects and players. Awake hooks Init to scene loading;
 * when the "Edit" scene loads, InitializeCurrentRoom reads the room from the Experience singleton,
 * creates the background through InitializeCurrentRoomBackgroundMedia, and walks each container
 * down to its enrichments through CreateAndInitEnrichmentPlayer. The shared state is
 * CurrentRoomID, the room's state machine, the read-only flag and the enrichment sphere that
 * containers are parented to. Replacing the background, following a room connector or leaving with
 * the back button all destroy objects by tag before anything is rebuilt or the scene changes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// Singleton MonoBehaviour that owns the edit scene for whichever room CurrentRoomID names. The
/// scene objects it creates are found again by the "Enrichment" and "BackgroundEnrichment" tags, so
/// every object that must be cleaned up later has to carry one of them.
/// </summary>
public class EditSceneManager : Singleton<EditSceneManager> {
    /// <summary>
    /// Single sphere or cube that shows the background. It is replaced in
    /// CreateBackgroundEnrichmentGameObject and is the first choice in GetActiveSphere and
    /// SetMediaSpheres.
    /// </summary>
    private GameObject _backgroundEnrichment;
    /// <summary>
    /// The left-eye and right-eye spheres are used only as a pair, and only when
    /// _backgroundEnrichment is null. A single one set on its own is ignored.
    /// </summary>
    private GameObject _leftEyeBackgroundEnrichment;
    private GameObject _rightEyeBackgroundEnrichment;
    private GameObject _vrsBackground;
    /// <summary>
    /// Parent transform for new container objects. Init finds it by the "EnrichmentSphere" tag, and
    /// InitVRSMode replaces it with the VRS object.
    /// </summary>
    private GameObject _EnrichmentSphere;
    /// <summary>
    /// Tag for containers and enrichment widgets. OnBtnBack and CleanCurrentRoom destroy everything
    /// that carries it.
    /// </summary>
    private string _enrichmentTag = "Enrichment";
    /// <summary>
    /// Tag for background players and spheres. ReplaceBackgroundMedia, OnBtnBack and
    /// CleanCurrentRoom search for this tag to destroy the old background.
    /// </summary>
    private string _backgroundEnrichmentTag = "BackgroundEnrichment";
    /// <summary>
    /// Added lazily as a component on this object the first time a picture background is submitted,
    /// then reused for later submissions.
    /// </summary>
    private CubemappingQueueManager _cubemappingQueueManager;
    /// <summary>
    /// Room whose data drives every Experience lookup in this class. Guid.Empty until a room is
    /// chosen.
    /// </summary>
    private System.Guid _currentRoomID = System.Guid.Empty;
    private ControllerItem _roomEditControl;
    /// <summary>
    /// Cached on first lookup by the "MainCanvas" tag in HideEnrichmentGUI or ShowEnrichmentGUI.
    /// </summary>
    private GameObject _mainCanvas;
    /// <summary>
    /// Reset to false at the start of each InitializeCurrentRoom, then set from the room's ReadOnly
    /// flag. It decides whether enrichment controls are kept and where the Back button leads.
    /// </summary>
    private bool _isReadOnly;

    /// <summary>
    /// State machine taken from the room player built in InitializeCurrentRoom. It stays null when
    /// the room has no contained enrichments, and every helper that uses it checks for null first.
    /// </summary>
    private StateMachine _stateMachine;

    /// <summary>
    /// Plain accessor: setting it rebuilds nothing. LoadConnectedRoom sets it before it calls
    /// CleanCurrentRoom and InitializeCurrentRoom, because both read the new value.
    /// </summary>
    public System.Guid CurrentRoomID {
        get {
            return _currentRoomID;
        }
        set {
            _currentRoomID = value;
        }
    }

    /// <summary>
    /// Swaps the current room's background for a new video or picture enrichment built from file
    /// and returns its guid. When the room is missing, nothing happens and Guid.Empty is returned.
    /// A cameraMode of None means the file's own camera mode is used; any other value overrides it.
    /// For example, passing TopBottom for a file marked SideBySide stores TopBottom.
    /// </summary>
    public System.Guid ReplaceBackgroundMedia(VRMediaFile file, MediaCameraMode cameraMode = MediaCameraMode.None) {
        System.Guid enrichmentGuid = System.Guid.Empty;
        IRoomProps room = Singleton<Experience>.Instance.GetEnrichment(CurrentRoomID) as IRoomProps;
        if (room != null) {
            // The old background player is detached from the state machine before its enrichment
            // is removed from the Experience.
            RemoveStateMachineBackgroundPlayer();

            Singleton<Experience>.Instance.RemoveEnrichment(CurrentRoomID, room.BackgroundMediaID);

            // Resets the orientation marker's viewport so it no longer reflects the old
            // background.
            EnrichmentControl marker = GetOrientationMarkerCtrl();
            if (marker != null)
            {
                marker.ResetViewPort();
            }

            // Destroys every scene object tagged as background, which covers both the sphere and
            // the player object of the old media.
            GameObject[] backgroundEnrichmentObjects = GameObject.FindGameObjectsWithTag(_backgroundEnrichmentTag);
            foreach (GameObject enrichmentObject in backgroundEnrichmentObjects) {
                Destroy (enrichmentObject);
            }
            
            // A null file leaves the room with its old background already removed and returns
            // Guid.Empty without assigning a new one.
            if (file == null) {
                return System.Guid.Empty;
            } else {
                IEnrichmentProps graphicalEnrichment = null;
                IMediaDisplayMode graphicalEnrichmentDisplayMode = null;
                // Only video and picture files create an enrichment. Any other media type leaves
                // enrichmentGuid as Guid.Empty, so the room's BackgroundMediaID becomes Guid.Empty
                // further down.
                if (file.MediaType == MediaType.Video)
                {
                    graphicalEnrichment = new MPMPVideoPlayerEnrichment();
                    (graphicalEnrichment as MPMPVideoPlayerEnrichment).MediaPath = file.FullPath;
                    graphicalEnrichmentDisplayMode = graphicalEnrichment as IMediaDisplayMode;
                    enrichmentGuid = Singleton<Experience>.Instance.AddEnrichmentToRoom(CurrentRoomID, graphicalEnrichment, Guid.Empty);
                }
                else if (file.MediaType == MediaType.Picture) {
                    graphicalEnrichment = new PictureEnrichment();
                    (graphicalEnrichment as PictureEnrichment).MediaPath = file.FullPath;
                    graphicalEnrichmentDisplayMode = graphicalEnrichment as IMediaDisplayMode;
                    enrichmentGuid = Singleton<Experience>.Instance.AddEnrichmentToRoom (CurrentRoomID, graphicalEnrichment, Guid.Empty);
                } 
                // Display modes are copied onto the enrichment after it has been added to the
                // room. The reference held here is the same object that was added.
                if (graphicalEnrichment != null) {
                    if (graphicalEnrichmentDisplayMode != null) {
                        if (cameraMode == MediaCameraMode.None) {
                            graphicalEnrichmentDisplayMode.CameraMode = file.MediaCameraMode;
                        } else {
                            graphicalEnrichmentDisplayMode.CameraMode = cameraMode;
                        }
                        graphicalEnrichmentDisplayMode.CanvasMode = file.MediaCanvasMode;
                    }
                    graphicalEnrichment.IsBackgroundMedia = true;
                }
                // The preview string is emptied first because SetPreviewTextureString only
                // regenerates it when it is empty.
                room.BackgroundMediaID = enrichmentGuid;
                room.PreviewTextureString = string.Empty;
                SetPreviewTextureString(room);
                
                // Builds the new background's scene objects at once. With an empty guid,
                // InitializeCurrentRoomBackgroundMedia finds no enrichment and does nothing.
                InitializeCurrentRoomBackgroundMedia (enrichmentGuid);
            }
        }

        return enrichmentGuid;
    }

    /// <summary>
    /// Fills the room's preview from the background media file's thumbnail as a Base64 JPEG. It
    /// does nothing when a preview already exists, when the background is not a media-loader
    /// enrichment, when the path resolves to no file, or when the file reports no thumbnail.
    /// </summary>
    private void SetPreviewTextureString(IRoomProps room) {
        if (string.IsNullOrEmpty(room.PreviewTextureString)) {
            Texture2D thumb = new Texture2D(10, 10);
            IMediaLoaderProps graphicalEnrichmentProps = Singleton<Experience>.Instance.GetEnrichment(room.BackgroundMediaID) as IMediaLoaderProps;
            if (graphicalEnrichmentProps != null) {
                VRMediaFile file = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(graphicalEnrichmentProps.MediaPath);
                if (file != null) {
                    thumb = file.GetThumb(true);
                    if (file.HasThumb()) {                        
                        // PreviewHeight takes the thumbnail height and PreviewWidth its width, so
                        // a 160x90 thumbnail is stored as height 90, width 160.
                        room.PreviewHeight = thumb.height;
                        room.PreviewWidth = thumb.width;
                        // The JPEG bytes are Base64-encoded so the preview can be kept as a string
                        // on the room props.
                        room.PreviewTextureString = System.Convert.ToBase64String(thumb.EncodeToJPG ());
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Handler for SceneManager.sceneLoaded, subscribed in Awake. Only the scene named exactly
    /// "Edit" (ordinal, case-sensitive) triggers a build. The enrichment sphere is looked up before
    /// InitializeCurrentRoom because containers are parented to it.
    /// </summary>
    private void Init (Scene scene, LoadSceneMode loadMode) {
        if(scene.name.Equals("Edit", StringComparison.InvariantCulture)) {         
            _EnrichmentSphere = GameObject.FindGameObjectWithTag ("EnrichmentSphere");
            InitializeCurrentRoom ();
        }
    }

    /// <summary>
    /// Assigns the chosen background material to the single sphere's Renderer. A null material or a
    /// sphere without a Renderer leaves the sphere unchanged.
    /// </summary>
    private void InitializeMediaSpheres(Material material) {
        if (material != null) {
            if ( _backgroundEnrichment != null && _backgroundEnrichment.GetComponent<Renderer>() != null)
            {
                _backgroundEnrichment.GetComponent<Renderer>().material = material;
            }
        }
    }
    
    /// <summary>
    /// Returns the sphere objects currently showing the background: the single sphere if it exists,
    /// otherwise both eye spheres if both exist, otherwise an empty list.
    /// </summary>
    public List<GameObject> GetActiveSphere(){
        List<GameObject> temp = new List<GameObject>();
        if (_backgroundEnrichment != null) {
            temp.Add (_backgroundEnrichment);
                         
        } else if (_leftEyeBackgroundEnrichment != null && _rightEyeBackgroundEnrichment != null) {
            temp.Add (_leftEyeBackgroundEnrichment);
            temp.Add (_rightEyeBackgroundEnrichment);
        }
        return temp;
    }
    
    /// <summary>
    /// Picks the background template: a cube-mapped picture gets the "360Cube6S" template, named
    /// after the enrichment guid; anything else gets "360Sphere". If the enrichment is not an
    /// IMediaDisplayMode, _backgroundEnrichment is not reassigned.
    /// </summary>
    private void CreateBackgroundEnrichmentGameObject(System.Guid backgroundEnrichmentGuid) {
        IMediaDisplayMode graphicalEnrichmentProps = Singleton<Experience>.Instance.GetEnrichment(backgroundEnrichmentGuid) as IMediaDisplayMode;
        if (graphicalEnrichmentProps != null) {
            PictureEnrichment pictureEnrichment = graphicalEnrichmentProps as PictureEnrichment;
            // Checking for PictureEnrichment decides between cube and sphere. Video backgrounds
            // always take the sphere template.
            if (pictureEnrichment != null && pictureEnrichment.IsCubeMapped) {
                _backgroundEnrichment = Singleton<TemplateFactory>.Instance.CreateTemplateInstance("360Cube6S", null);
                if (_backgroundEnrichment != null) {
                    _backgroundEnrichment.name = backgroundEnrichmentGuid.ToString ();
                }
                
            } else {
                _backgroundEnrichment = Singleton<TemplateFactory>.Instance.CreateTemplateInstance("360Sphere", null);
            }
        }
    }

    /// <summary>
    /// Hides the controller UI and the main canvas while the file browser is open. The Unity
    /// boolean check on _mainCanvas skips objects that are missing or destroyed.
    /// </summary>
    private void HideEnrichmentGUI() {
        Singleton<ControllerManager>.Instance.Hide();
        if(_mainCanvas == null) {
            _mainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
        }
        if(_mainCanvas) {
            _mainCanvas.SetActive(false);
        }
    }      
      
    private void ShowEnrichmentGUI() {
        Singleton<ControllerManager>.Instance.Show();
        if(_mainCanvas == null) {
            _mainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
        }
        
        if(_mainCanvas) {
            _mainCanvas.SetActive(true);
        }
      }      
    
    /// <summary>
    /// Rewinds the room to time 0 and pauses before the browser opens, then hides the GUI. Both
    /// file browser callbacks show the GUI again.
    /// </summary>
    private void OnBtnChangeBackground() {
        ResetStateMachine();
        HideEnrichmentGUI();
        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnMediaSubmit, FileBrowser_OnCancel, FileManager.FileBrowserType.LOAD, FileManager.FileBrowserFilter.VIDEOANDPICTURES, true, true);
    }
    
    private void FileBrowser_OnCancel() {
        ShowEnrichmentGUI();
    }
    
    /// <summary>
    /// Submit handler for the background file browser. The GUI comes back first. Then only the
    /// first item is used, and only when it is a file; folders and an empty selection change
    /// nothing.
    /// </summary>
    private void FileBrowser_OnMediaSubmit(List<VRMediaItem> items) {
        ShowEnrichmentGUI();
        if(items.Count > 0 && items[0].Type == VRMediaItem.MediaItemType.FILE) {
            Guid backgroundMediaGuid = ReplaceBackgroundMedia(items[0].FileItem);
            // Resets the room edit control registered under the key "EDIT_" plus the room guid, as
            // created in InitializeCurrentRoom.
            Singleton<ControllerManager>.Instance.GetItem("EDIT_" + CurrentRoomID.ToString()).Reset();
            
            // The cast succeeds only for a picture background, so only pictures are queued for
            // cube-mapping.
            PictureEnrichment graphicalEnrichment = Singleton<Experience>.Instance.GetEnrichment(backgroundMediaGuid) as PictureEnrichment;
            if (graphicalEnrichment != null) {
                if (_cubemappingQueueManager == null) {
                    _cubemappingQueueManager = gameObject.AddComponent<CubemappingQueueManager>();
                }
                List<System.Guid> rooms = Singleton<Experience>.Instance.GetRoomIDs();
                foreach (System.Guid roomID in rooms) {
                    IRoomProps room = Singleton<Experience>.Instance.GetEnrichment(roomID) as IRoomProps;
                    if (room != null) {
                        // Finds the room whose background is the new media and queues it. The loop
                        // stops after the first match, so at most one room is added per
                        // submission.
                        if (backgroundMediaGuid.Equals(room.BackgroundMediaID)) {
                            if (_cubemappingQueueManager != null) {
                                _cubemappingQueueManager.AddRoomToList(roomID, room);
                                break;
                            }
                        }
                    }
                }
                // Cube-mapping only starts when the queue holds at least one room.
                if (_cubemappingQueueManager != null && _cubemappingQueueManager.Count > 0) {
                    _cubemappingQueueManager.StartCubemapping();
                }
            }
        }
    }
    
    /// <summary>
    /// Leaves to the welcome scene only for a read-only project, and only when the save succeeded
    /// and its report is for the project's own file path.
    /// </summary>
    private void OnExperienceSaved(bool success, string path) {
        // The direct Invoke from OnBtnBack passes the project's own FilePath, so an unchanged
        // read-only project passes this check and leaves straight away.
        if(success && _isReadOnly && Singleton<Experience>.Instance.FilePath == path) {
            Singleton<Experience>.Instance.Clear();
            LevelManager.LoadWelcomeScene();
        }
      }
      
    /// <summary>
    /// Back button handler. It frees textures and destroys all enrichment and background objects
    /// first. For an editable room it then stores durations and returns to the world edit scene.
    /// For a read-only room it compares the in-memory project with its tar file and either saves or
    /// reports success at once. In both read-only cases OnExperienceSaved then clears the project
    /// and loads the welcome scene.
    /// </summary>
    private void OnBtnBack() {
        GameObject[] enrichments = GameObject.FindGameObjectsWithTag (_enrichmentTag);
        foreach (GameObject enrichment in enrichments) {
            FreeEnrichmentTexture(enrichment);
            Destroy (enrichment);
        }
        
        GameObject[] backgroundEnrichmentObjects = GameObject.FindGameObjectsWithTag (_backgroundEnrichmentTag);
        foreach (GameObject bakcgroundEnrichmentObject in backgroundEnrichmentObjects) {
            FreeEnrichmentTexture(bakcgroundEnrichmentObject);
            Destroy (bakcgroundEnrichmentObject);
        }
        // Sets the static flag on SphereButton to true before leaving the scene.
        SphereButton.DefineButtonFollowActiveMovementZ = true;
        
        if(_isReadOnly) {
            // Removing all listeners first leaves OnExperienceSaved as the only handler, so it
            // cannot be registered twice.
            Singleton<ExperienceManager>.Instance.OnSaved.RemoveAllListeners();
            Singleton<ExperienceManager>.Instance.OnSaved.AddListener(OnExperienceSaved);
            
            bool requestSaveExperience = false;
            string filePath = Singleton<Experience>.Instance.FilePath;
            // A project with no file path has nothing to compare against and is always saved.
            if(!string.IsNullOrEmpty(filePath)) {
                ExperienceSourceMemory sourceMemory = new ExperienceSourceMemory();
                ExperienceSourceTar sourceTar = new ExperienceSourceTar();
                
                sourceMemory.Init(Singleton<Experience>.Instance);
                sourceTar.Init(filePath);
                
                Dictionary<Guid, string> memmap = sourceMemory.GetEnrichmentRawData();
                Dictionary<Guid, string> tarmap = sourceTar.GetEnrichmentRawData();
                // The checks run from cheapest to broadest. The first one that finds a difference
                // requests a save: enrichment count, then new ids, removed ids, changed raw data,
                // metadata and finally hierarchy. For example, 12 enrichments in memory against 11
                // in the tar saves without any further comparison.
                if(memmap.Count != tarmap.Count) {
                    requestSaveExperience = true;
                } else if(ExperienceSourceTest.GetNewEnrichmentIds(memmap, tarmap).Count > 0) {
                    requestSaveExperience = true;
                } else if(ExperienceSourceTest.GetRemovedEnrichmentIDs(memmap, tarmap).Count > 0){
                    requestSaveExperience = true;
                } else if(ExperienceSourceTest.GetChangedEnrichmentIDs(memmap, tarmap).Count > 0) {
                    requestSaveExperience = true;
                } else if(ExperienceSourceTest.HasMetadataChanged(sourceMemory, sourceTar)) {
                    requestSaveExperience = true;
                } else if(ExperienceSourceTest.HasHierarchyChanged(sourceMemory, sourceTar)) {
                    requestSaveExperience = true;
                }
            } else {
                requestSaveExperience = true;
            }
            
            if(requestSaveExperience) {
                Singleton<ExperienceManager>.Instance.StartSaveExperience(Singleton<Experience>.Instance);
            } else {
                // When nothing changed, saving is skipped and the saved event is raised directly
                // with success, which reaches OnExperienceSaved.
                Singleton<ExperienceManager>.Instance.OnSaved.Invoke(true, Singleton<Experience>.Instance.FilePath);
            }
        } else {
            // Durations are written into the enrichment props before the scene changes.
            SetEnrichmentDurations();
            LevelManager.LoadWorldEditScene();
        }
    }

    /// <summary>
    /// Rebuilds the current background from its own media file with a new camera mode by passing it
    /// through ReplaceBackgroundMedia. If the path no longer resolves to a file, that call removes
    /// the background and leaves none.
    /// </summary>
    public void ReInitCurrentRoomBackgroundEnrichment(MediaCameraMode cameraMode) {
        IRoomProps currentRoom = Singleton<Experience>.Instance.GetEnrichment (CurrentRoomID) as IRoomProps;
        if (currentRoom != null) {
            IMediaLoaderProps currentSphere = Singleton<Experience>.Instance.GetEnrichment (currentRoom.BackgroundMediaID) as IMediaLoaderProps;
            if (currentSphere != null) {
                VRMediaFile file = Singleton<FileManager>.Instance.GetVRMediaFileFromPath (currentSphere.MediaPath);
                ReplaceBackgroundMedia (file, cameraMode);                                                                
             }
        }
    }
    /// <summary>
    /// Builds the whole scene for CurrentRoomID. A missing room, or one with no contained
    /// enrichments, builds nothing and leaves _isReadOnly false. The order matters: the background
    /// is set up before the containers because a VRS background replaces _EnrichmentSphere, which
    /// containers are parented to. The Experience then loads the room, the edit UI is added, and
    /// finally an orientation marker is created if none exists.
    /// </summary>
    private void InitializeCurrentRoom() {
        _isReadOnly = false;
        IRoomProps currentRoom = Singleton<Experience>.Instance.GetEnrichment (CurrentRoomID) as IRoomProps;
        if (currentRoom == null) {
            return;
        }
        List<Guid> containedEnrichments = currentRoom.ContainedEnrichments;        
        if (containedEnrichments != null && containedEnrichments.Count > 0) {
            // Host object for the room's own enrichment player. The player supplies the state
            // machine and the load and playback events.
            GameObject temporaryObject = new GameObject ("RoomTempObject");
            IRoom roomEnrichmentPlayer = EnrichmentPlayerFactory.CreateEnrichmentPlayer (CurrentRoomID, temporaryObject) as IRoom;
            //Initialize a state machine for the room
            _stateMachine = roomEnrichmentPlayer.StateMachine;
            if (_stateMachine != null) {
                _stateMachine.RoomPlayMachine = (roomEnrichmentPlayer as Player_Enrichment).GetPlayMachine ();
                ClearStateMachine ();
            }
            if (currentRoom.ReadOnly) {
                _isReadOnly = true;
            }
            
            Guid currentRoomBackground = currentRoom.BackgroundMediaID;
            InitializeCurrentRoomBackgroundMedia (currentRoomBackground);
            // Containers are created after _isReadOnly is set, because
            // CreateAndInitEnrichmentPlayer uses that flag to keep or destroy each control.
            InitializeCurrentRoomEnrichments ();
            
            // OnLoaded removes all of the room player's on-loaded listeners, so this handler runs
            // once per room player.
            roomEnrichmentPlayer.AddOnLoaded(() => OnLoaded());
            roomEnrichmentPlayer.AddOnPaused(() => OnPaused());
            roomEnrichmentPlayer.AddOnSeeked(() => OnSeeked());
            roomEnrichmentPlayer.AddOnPlaybackCompleted(() => OnPlaybackCompleted());
            
            Singleton<Experience>.Instance.Load(CurrentRoomID);

            Singleton<ControllerManager>.Instance.HideAllElements();
            Singleton<ControllerManager>.Instance.SetHeadline(string.Empty, string.Empty);
            // Read-only rooms place the controller panel at (-400, 10, 800); editable rooms place
            // it at (0, -200, 800).
            if(_isReadOnly) {
                Singleton<ControllerManager>.Instance.SetPosition(new Vector3(-400, 10, 800));            
            } else {
                Singleton<ControllerManager>.Instance.SetPosition(new Vector3(0, -200, 800));
            }

            ControllerManager.RoomEditControlCallback callback = new ControllerManager.RoomEditControlCallback();
            callback.onSubBackClick = OnBtnBack;
            callback.onSubChangeBackgroundClick = OnBtnChangeBackground;
            
            // The control key "EDIT_" plus the room guid is the same key FileBrowser_OnMediaSubmit
            // uses to reset this control.
            _roomEditControl = Singleton<ControllerManager>.Instance.AddRoomEditControl("EDIT_" + CurrentRoomID.ToString(), CurrentRoomID, callback);

            // Runs after the containers exist, because it searches the room's containers for an
            // existing orientation marker.
            AddOrientationMarkerIfNeeded();
        }
    }

    /// <summary>
    /// Builds every container listed directly under the current room. Enrichments are reached only
    /// through their containers.
    /// </summary>
    private void InitializeCurrentRoomEnrichments() {
        List<Guid> containerGuids = Singleton<Experience>.Instance.EnumerateEnrichments(CurrentRoomID, MediaType.EnrichmentContainer);
        foreach (Guid eachEnrichmentGuid in containerGuids) {
            InititalizeContainerEnrichment(eachEnrichmentGuid);
        }
    }

    /// <summary>
    /// Adds an orientation marker only when no container in the room already holds one. The search
    /// stops at the first container that has a marker.
    /// </summary>
    private void AddOrientationMarkerIfNeeded()
    {
        bool hasOrientationMarker = false;

        List<Guid> containerGuids = Singleton<Experience>.Instance.EnumerateEnrichments(CurrentRoomID, MediaType.EnrichmentContainer);
        foreach (Guid eachEnrichmentGuid in containerGuids)
        {
            List<Guid> containedElements = Singleton<Experience>.Instance.EnumerateEnrichments(eachEnrichmentGuid, MediaType.OrientationMarker);
            if (containedElements.Count > 0)
            {
                hasOrientationMarker = true;
                break;
            }
        }
        if (!hasOrientationMarker)
        {
            AddOrientationMarker();
        }
    }

    /// <summary>
    /// Creates a container's scene object under _EnrichmentSphere, attaches its player, then builds
    /// each contained enrichment inside it. Nothing is built when the guid is not a container, and
    /// contents are skipped when the room player or the container player is missing.
    /// </summary>
    private void InititalizeContainerEnrichment(Guid guid) {
        IContainerProps containerEnrichmentProps = Singleton<Experience>.Instance.GetEnrichment(guid) as IContainerProps;
        if (containerEnrichmentProps != null) {
            GameObject containerObject = Singleton<TemplateFactory>.Instance.CreateTemplateInstance(guid, _EnrichmentSphere.transform);
            IEnrichmentPlayer containerPlayer = EnrichmentPlayerFactory.CreateEnrichmentPlayer(guid, containerObject);
            IRoom currentRoom = Singleton<Experience>.Instance.GetEnrichmentPlayer (CurrentRoomID) as IRoom;
            IRoomProps currentRoomProps = Singleton<Experience>.Instance.GetEnrichment (CurrentRoomID) as IRoomProps;
            if (currentRoom != null && containerPlayer != null) {
                InitContainerObject(containerObject, guid);
                
                // Read-only rooms hide the container's "CtrlsContainer" child, found even when it
                // is inactive, so the container cannot be edited.
                if(currentRoomProps != null && currentRoomProps.ReadOnly) {                    
                    GameObject controlsObject = Singleton<GUIHelper>.Instance.FindInactiveObject(containerObject, "CtrlsContainer", false);
                    if(controlsObject != null) {
                        controlsObject.SetActive(false);
                    }
                }
                // MediaType.All lists every contained enrichment, whatever its type.
                List<Guid> containedEnrichments = containerEnrichmentProps.EnumerateEnrichments(MediaType.All);
                foreach(Guid enrichmentGuid in containedEnrichments) {
                    InititalizeEnrichment(enrichmentGuid, guid, containerObject);
                }
            }
        }
    }
    
    /// <summary>
    /// Chooses how an enrichment is built by its type. Connectors and orientation markers get their
    /// view models wired up, and any other type is built only when the Experience holds a
    /// props/player pair for it.
    /// </summary>
    private void InititalizeEnrichment(Guid guid, Guid enrichmentContainerGuid, GameObject enrichmentContainerObject) {
        IEnrichmentProps enrichmentProps = Singleton<Experience>.Instance.GetEnrichment (guid);
        if (enrichmentProps != null) {
            switch (enrichmentProps.Type) {
                case MediaType.RoomConnector:
                    InititalizeConnectorEnrichment (guid, enrichmentContainerGuid, enrichmentContainerObject);
                    break;
                case MediaType.OrientationMarker:
                    InitializeOrientationMarkerEnrichment(guid, enrichmentContainerGuid, enrichmentContainerObject);
                    break;
                default:
                    EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> enrichmentPair = Singleton<Experience>.Instance.GetEnrichmentPair(guid);
                    if (enrichmentPair != null) {
                        CreateAndInitEnrichmentPlayer (guid, enrichmentContainerObject, enrichmentContainerGuid);
                    }
                    break;
            }
        }
    }
    
    /// <summary>
    /// Builds a room connector widget and sets up its view model with the target room's name,
    /// preview and default color. Clicking it loads the connected room in place of the current one.
    /// </summary>
    private void InititalizeConnectorEnrichment(Guid guid, Guid enrichmentContainerGuid, GameObject enrichmentContainerObject) {
        IRoomConnectorProps connectorEnrichmentProps = Singleton<Experience>.Instance.GetEnrichment (guid) as IRoomConnectorProps;
        if (connectorEnrichmentProps != null) {
            IEnrichmentPlayer enrichmentPlayerObject = CreateAndInitEnrichmentPlayer(guid, enrichmentContainerObject, enrichmentContainerGuid);
            if (enrichmentPlayerObject != null) {
                RoomConnectorViewModel roomConnectorViewModel = new RoomConnectorViewModel(guid);
                roomConnectorViewModel.UpdateRoomName();
                roomConnectorViewModel.UpdateRoomPreview();
                roomConnectorViewModel.UpdateDefaultColor((Color32)connectorEnrichmentProps.Color);
                // The listener hands over the connected room id. LoadConnectedRoom ignores the
                // connector id.
                roomConnectorViewModel.AddOnClickListener((Guid connectedRoomID, Guid connectorID) => {
                    LoadConnectedRoom(connectedRoomID, connectorID);
                });
            }
        }
    }
    
    /// <summary>
    /// Builds an orientation marker widget and creates its view model once the player exists.
    /// </summary>
    private void InitializeOrientationMarkerEnrichment(Guid guid, Guid enrichmentContainerGuid, GameObject enrichmentContainerObject) {
        IOrientationMarkerProps markerProps = Singleton<Experience>.Instance.GetEnrichment (guid) as IOrientationMarkerProps;
        if (markerProps != null) {
            IEnrichmentPlayer enrichmentPlayerObject = CreateAndInitEnrichmentPlayer(guid, enrichmentContainerObject, enrichmentContainerGuid);
            if (enrichmentPlayerObject != null) {
                OrientationMarkerViewModel orientationMarkerViewModel  = new OrientationMarkerViewModel(guid);
            }
        }
    }

    /// <summary>
    /// VRS backgrounds create their own template and player. After loading, the player's VRS object
    /// becomes _EnrichmentSphere, placed at the origin, so containers created afterwards are
    /// parented to it.
    /// </summary>
    private void InitVRSMode(System.Guid VrsEnrichment) {
        _vrsBackground = Singleton<TemplateFactory>.Instance.CreateTemplateInstance(VrsEnrichment, null);

        Player_Vrs vrsPlayerObject = EnrichmentPlayerFactory.CreateEnrichmentPlayer(VrsEnrichment, _vrsBackground)as Player_Vrs;
        if (vrsPlayerObject != null) 
        {
            vrsPlayerObject.gameObject.tag = _backgroundEnrichmentTag;
            vrsPlayerObject.Load();
            _EnrichmentSphere = vrsPlayerObject.VRSObject;
            _EnrichmentSphere.transform.position = new Vector3(0, 0, 0);
        }
    }
        
    /// <summary>
    /// Creates the background for the given enrichment guid and marks it as background media. VRS
    /// media goes through InitVRSMode. Any other media must be a media loader with a type and
    /// display mode: it gets the sphere or cube, a stereo-aware material and a player tagged as
    /// background and tied to the room's state machine. An unknown guid does nothing.
    /// </summary>
    private void InitializeCurrentRoomBackgroundMedia(Guid BackgroundEnrichment) {
        string backgroundMediaPath = string.Empty;
        IEnrichmentProps backgroundMedia = Singleton<Experience>.Instance.GetEnrichment (BackgroundEnrichment);
        if (backgroundMedia != null) {
            backgroundMedia.IsBackgroundMedia = true;
            IMediaLoaderProps enrichmentContent = backgroundMedia as IMediaLoaderProps;
            IMediaType mediaType = backgroundMedia as IMediaType;
            IMediaDisplayMode mediaDisplayMode = backgroundMedia as IMediaDisplayMode;
            if (mediaType != null && mediaType.Type == MediaType.Vrs) {
                InitVRSMode(BackgroundEnrichment);
            } else {
                if (enrichmentContent != null && mediaType != null && backgroundMedia != null && mediaDisplayMode != null) {
                    backgroundMediaPath = enrichmentContent.MediaPath;
                    CreateBackgroundEnrichmentGameObject (BackgroundEnrichment);
                    
                    // A flat canvas cannot be the room background, so Flat is stored as Sphere.
                    // AddNewRoomFromFile applies the same rule.
                    if(mediaDisplayMode.CanvasMode == MediaCanvasMode.Flat) {
                        mediaDisplayMode.CanvasMode = MediaCanvasMode.Sphere;
                    }

                    Material material = null;
                    IEnrichmentPlayer mediaObject = null;
                    // The camera mode picks the material: SideBySide uses the SBS stereo material,
                    // TopBottom uses the TB material, and everything else uses the mono 360
                    // material. The picture branch below makes the same choice.
                    if (mediaType.Type == MediaType.Video)
                    {
                        if (mediaDisplayMode.CameraMode == MediaCameraMode.SideBySide)
                        {
                            material = Resources.Load("Materials/Panoramic360_3D-SBS") as Material;
                            mediaObject = CreateAndInitPermanentEnrichmentPlayer(BackgroundEnrichment, _backgroundEnrichmentTag);
                        }
                        else if (mediaDisplayMode.CameraMode == MediaCameraMode.TopBottom)
                        {
                            material = Resources.Load("Materials/Panoramic360_3D-TB") as Material;
                            mediaObject = CreateAndInitPermanentEnrichmentPlayer(BackgroundEnrichment, _backgroundEnrichmentTag);
                        }
                        else
                        {
                            material = Resources.Load("Materials/PanoramicPlayerVideo360") as Material;
                            mediaObject = CreateAndInitPermanentEnrichmentPlayer(BackgroundEnrichment, _backgroundEnrichmentTag);
                        }
                        if (mediaObject != null)
                        {
                            Player_Room room = Singleton<Experience>.Instance.GetEnrichmentPlayer(CurrentRoomID) as Player_Room;
                            Player_Enrichment enrichmentPlayer = mediaObject as Player_Enrichment;
                            // The video's play machine duration is taken from the background's end
                            // marker position.
                            enrichmentPlayer.GetPlayMachine().Duration = backgroundMedia.EndMarkerPosition;
                            var videoPlayer = mediaObject as Player_MPMPVideoPlayer;
                            // The player shares the room's state machine, so room playback drives
                            // the background video.
                            SetStateMachineToEnrichmentPlayer(videoPlayer);
                            videoPlayer.gameObject.tag = _backgroundEnrichmentTag;
                            videoPlayer.MPMPEnrichmentProps.MediaPath = backgroundMediaPath;
                            videoPlayer.Material = material;
                            videoPlayer.Load();
                        }
                    }
                    else if (mediaType.Type == MediaType.Picture)
                    {
                        if (mediaDisplayMode.CameraMode == MediaCameraMode.SideBySide)
                        {
                            material = Resources.Load("Materials/Panoramic360_3D-SBS") as Material;
                            mediaObject = CreateAndInitPermanentEnrichmentPlayer(BackgroundEnrichment, _backgroundEnrichmentTag);
                        }
                        else if (mediaDisplayMode.CameraMode == MediaCameraMode.TopBottom)
                        {
                            material = Resources.Load("Materials/Panoramic360_3D-TB") as Material;
                            mediaObject = CreateAndInitPermanentEnrichmentPlayer(BackgroundEnrichment, _backgroundEnrichmentTag);
                        }
                        else
                        {
                            material = Resources.Load("Materials/PanoramicPlayerVideo360") as Material;
                            mediaObject = CreateAndInitPermanentEnrichmentPlayer(BackgroundEnrichment, _backgroundEnrichmentTag);
                        }
                        if (mediaObject != null)
                        {
                            Player_Room room = Singleton<Experience>.Instance.GetEnrichmentPlayer(CurrentRoomID) as Player_Room;
                            Player_Enrichment ene = mediaObject as Player_Enrichment;
                            // A picture has no duration of its own, so its clip is built from the
                            // room player's end marker position and 0.
                            backgroundMedia.Clip = new Clip(room.GetEndMarkerPosition(),0);
                            var pictureObject = mediaObject as Player_Picture;
                            SetStateMachineToEnrichmentPlayer(pictureObject);
                            pictureObject.gameObject.tag = _backgroundEnrichmentTag;
                            pictureObject.PictureEnrichmentProps.MediaPath = backgroundMediaPath;
                            pictureObject.Material = material;
                            pictureObject.Load();
                        }
                    }
                    // The material and the flips are applied after the player is loaded. With
                    // neither video nor picture type the material stays null and the sphere keeps
                    // its material.
                    InitializeMediaSpheres(material);
                    SetMediaSpheres(backgroundMedia);
                }
            }
        }
    }
    
    /// <summary>
    /// Shows the background sphere and orients its texture through MPMPScaleFlip. Video flips the Y
    /// axis. Every picture or video that is not a cube-mapped picture also flips X and Z.
    /// Background media then gets the background tag, so later cleanup finds the sphere.
    /// </summary>
    private void SetMediaSpheres(IEnrichmentProps GraphicalEnrichment) {
        IMediaDisplayMode GraphicalEnrichmentMode = GraphicalEnrichment as IMediaDisplayMode;
        IMediaType GraphicalEnrichmentType = GraphicalEnrichment as IMediaType;
        if (GraphicalEnrichmentMode != null && GraphicalEnrichmentType != null) {
            Singleton<GUIHelper>.Instance.ShowGameObject(_backgroundEnrichment);
            if (GraphicalEnrichmentType.Type == MediaType.Picture || GraphicalEnrichmentType.Type == MediaType.Video) {
                if (_backgroundEnrichment != null) {
                    // A new flip component is created with FlipOnStart off, so the only flips are
                    // the explicit ones below.
                    monoflow.MPMPScaleFlip scaleFlipObject = _backgroundEnrichment.GetComponent<monoflow.MPMPScaleFlip> ();    
                    if (scaleFlipObject == null) {
                        scaleFlipObject = _backgroundEnrichment.AddComponent<monoflow.MPMPScaleFlip>();
                        scaleFlipObject.FlipOnStart = false;
                    }
                    if (scaleFlipObject != null) {
                        if (GraphicalEnrichmentType.Type == MediaType.Video) {
                            FlipY (scaleFlipObject);
                        } 
                        // Cube-mapped pictures already come from the cube template, so they skip
                        // the X and Z flips.
                        PictureEnrichment pictureEnrichment = GraphicalEnrichment as PictureEnrichment;        
                        
                        // Cubemapping case.
                        if(pictureEnrichment != null && pictureEnrichment.IsCubeMapped) {
                        } else {
                            FlipX (scaleFlipObject);
                            FlipZ (scaleFlipObject);
                        }
                    }   
                } else if (_leftEyeBackgroundEnrichment != null && _rightEyeBackgroundEnrichment != null) {
                    // Stereo pair path: each eye gets its own flip component, and only video
                    // receives the Y flip.
                    monoflow.MPMPScaleFlip scaleFlipLeftObject = _leftEyeBackgroundEnrichment.GetComponent<monoflow.MPMPScaleFlip> ();    
                    monoflow.MPMPScaleFlip scaleFlipRightObject = _rightEyeBackgroundEnrichment.GetComponent<monoflow.MPMPScaleFlip> ();
                    
                    if (scaleFlipLeftObject == null) {
                        scaleFlipLeftObject = _leftEyeBackgroundEnrichment.AddComponent<monoflow.MPMPScaleFlip> ();
                    }
                    if (scaleFlipRightObject == null) {
                        scaleFlipRightObject = _rightEyeBackgroundEnrichment.AddComponent<monoflow.MPMPScaleFlip> ();
                    }
                    if (scaleFlipLeftObject != null && scaleFlipRightObject != null && GraphicalEnrichmentType.Type == MediaType.Video) {
                        FlipY (scaleFlipLeftObject);
                        FlipY (scaleFlipRightObject);
                    }
                }
            }
            // Tagging makes the sphere part of what ReplaceBackgroundMedia, OnBtnBack and
            // CleanCurrentRoom destroy.
            if (GraphicalEnrichment.IsBackgroundMedia) {
                if (_backgroundEnrichment != null) {
                    _backgroundEnrichment.tag = _backgroundEnrichmentTag;
                } else if (_leftEyeBackgroundEnrichment != null && _rightEyeBackgroundEnrichment != null) {
                    _leftEyeBackgroundEnrichment.tag = _backgroundEnrichmentTag;
                    _rightEyeBackgroundEnrichment.tag = _backgroundEnrichmentTag;   
                }
            }    
        }
    }

    /// <summary>
    /// Each flip helper turns off FlipOnStart, sets one axis and flips immediately. Calling two
    /// helpers flips two axes in sequence.
    /// </summary>
    private static void FlipZ(monoflow.MPMPScaleFlip ScaleFlip) {
        ScaleFlip.FlipOnStart = false;
        ScaleFlip.axisMode = monoflow.MPMPScaleFlip.Axis.Z;
        ScaleFlip.DoFlip ();
    }

    private static void FlipY(monoflow.MPMPScaleFlip ScaleFlip) {
        ScaleFlip.FlipOnStart = false;
        ScaleFlip.axisMode = monoflow.MPMPScaleFlip.Axis.Y;
        ScaleFlip.DoFlip ();
    }

    private static void FlipX(monoflow.MPMPScaleFlip ScaleFlip) {
        ScaleFlip.FlipOnStart = false;
        ScaleFlip.axisMode = monoflow.MPMPScaleFlip.Axis.X;
        ScaleFlip.DoFlip ();
    }
    
    /// <summary>
    /// Clears the scene before another room is built: it frees textures and destroys all enrichment
    /// and background objects by tag, then destroys every video player object, whatever its tag.
    /// </summary>
    private void CleanCurrentRoom() {
        GameObject[] enrichments = GameObject.FindGameObjectsWithTag (_enrichmentTag);
        foreach (GameObject enrichment in enrichments) {
            FreeEnrichmentTexture(enrichment);
            Destroy (enrichment);
        }
        
        GameObject[] backgroundEnrichmentObjects = GameObject.FindGameObjectsWithTag (_backgroundEnrichmentTag);
        foreach (GameObject bakcgroundEnrichmentObject in backgroundEnrichmentObjects) {
            FreeEnrichmentTexture(bakcgroundEnrichmentObject);
            Destroy (bakcgroundEnrichmentObject);
        }
        
        Player_MPMPVideoPlayer[] videoPlayers = FindObjectsOfType<Player_MPMPVideoPlayer>();
        
        foreach (Player_MPMPVideoPlayer videoPlayer in videoPlayers)
        {
            Destroy(videoPlayer.gameObject);
        }
    }

    /// <summary>
    /// Frees the texture of the media file behind an enrichment player. Objects without a
    /// Player_Enrichment component, or whose player has no media file, are skipped.
    /// </summary>
    private void FreeEnrichmentTexture(GameObject enrichment) 
    {
        Player_Enrichment enrichmentComponent = enrichment.GetComponent<Player_Enrichment>();
        if(enrichmentComponent != null) 
        {
            VRMediaFile mediaFile = enrichmentComponent.MediaFile;
            if(mediaFile != null)
            {
                mediaFile.FreeTexture();
            }
        }
    }

    /// <summary>
    /// Switches the scene to another room. The id is set first because CleanCurrentRoom leaves
    /// state that InitializeCurrentRoom rebuilds from CurrentRoomID, and durations are recomputed
    /// once the new room exists.
    /// </summary>
    private void LoadConnectedRoom(Guid connectedRoomID, Guid connectorID) {
        CurrentRoomID = connectedRoomID;
        CleanCurrentRoom ();
        InitializeCurrentRoom ();
        SetEnrichmentDurations ();
    }

    /// <summary>
    /// Adds an empty container to the current room, builds its scene object under _EnrichmentSphere
    /// with a player, and returns the object. The new guid comes back through the out parameter.
    /// </summary>
    public GameObject AddContainerToScene(out Guid NewContainerGuid)
	{
        ContainerEnrichment newContainer = new ContainerEnrichment ();
        NewContainerGuid = Singleton<Experience>.Instance.AddEnrichmentToRoom (CurrentRoomID, newContainer, Guid.Empty);
        
        GameObject EnrichmentContainerObject = Singleton<TemplateFactory>.Instance.CreateTemplateInstance (NewContainerGuid, _EnrichmentSphere.transform);
        EnrichmentPlayerFactory.CreateEnrichmentPlayer(NewContainerGuid, EnrichmentContainerObject);
        InitContainerObject(EnrichmentContainerObject, NewContainerGuid);
        
        return EnrichmentContainerObject;
    }
    
    /// <summary>
    /// Each Add…InContainer method creates a default enrichment of one kind inside its own new
    /// container.
    /// </summary>
    public void AddTextInContainer() {
        TextEnrichment textEnrichment = new TextEnrichment ();
        CreateContainerWithEnrichment (textEnrichment);
    }

    public void AddPictureInContainer() {
        PictureEnrichment photoEnrichment = new PictureEnrichment ();
        CreateContainerWithEnrichment (photoEnrichment);
    }

    public void AddAudioInContainer() {
        AudioEnrichment audioEnrichment = new AudioEnrichment ();
        CreateContainerWithEnrichment (audioEnrichment);
    }

    public void AddVideoInContainer() {
        var videoEnrichment = new MPMPVideoPlayerEnrichment();
        CreateContainerWithEnrichment(videoEnrichment);
    }


    /// <summary>
    /// Returns the EnrichmentControl under the first container that holds an orientation marker and
    /// has a container player, or null when there is none.
    /// </summary>
    private EnrichmentControl GetOrientationMarkerCtrl() {
        List<Guid> containerGuids = Singleton<Experience>.Instance.EnumerateEnrichments(CurrentRoomID, MediaType.EnrichmentContainer);
        foreach (Guid containerGuid in containerGuids) {
            IContainerProps container = Singleton<Experience>.Instance.GetEnrichment(containerGuid) as IContainerProps;
            if(container != null) {
                List<Guid> containedElements = container.EnumerateEnrichments(MediaType.OrientationMarker);
                if (containedElements.Count > 0) {
                    Player_EnrichmentContainer containerPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(containerGuid) as Player_EnrichmentContainer;
                    if (containerPlayer != null)
                    {
                        return containerPlayer.gameObject.GetComponentInChildren<EnrichmentControl>();
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Creates an orientation marker in a new container, then moves the container to the room's
    /// stored marker position and rotation in local space. The attributes manager, when present, is
    /// told the position changed.
    /// </summary>
    private void AddOrientationMarker() {
        OrientationMarkerEnrichment markerEnrichment = new OrientationMarkerEnrichment();
        Guid guid = CreateContainerWithEnrichment(markerEnrichment);
        if(guid != Guid.Empty) {
            IEnrichmentProps currentRoom = Singleton<Experience>.Instance.GetEnrichment(CurrentRoomID);
            IRoomProps room = currentRoom as IRoomProps;
            Player_EnrichmentContainer containerPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(guid) as Player_EnrichmentContainer;

            if(containerPlayer != null && room != null) {
                containerPlayer.transform.localPosition = room.OrientationMarkerPosition;
                containerPlayer.transform.localRotation = room.OrientationMarkerRotation;
                if (containerPlayer.gameObject.GetComponent<EnrichmentAttributesManager>() != null)
                {
                    containerPlayer.gameObject.GetComponent<EnrichmentAttributesManager>().UpdatePosition();
                }
            }
        }
    }

    /// <summary>
    /// Creates a container, adds the given enrichment to it and builds the enrichment's widget and
    /// player, returning the container guid. The widget is built only when the container object and
    /// both guids are valid.
    /// </summary>
    private Guid CreateContainerWithEnrichment(IEnrichmentProps enrichment) {
        Singleton<UATracker>.Instance.Track_Project_AddEnrichment(enrichment.Type);
        Guid containerGuid = System.Guid.Empty;
        GameObject EnrichmentContainerObject = AddContainerToScene (out containerGuid);
        Guid enrichmentGuid = Singleton<Experience>.Instance.AddEnrichmentToContainer (containerGuid, enrichment, Guid.Empty);
        if (EnrichmentContainerObject != null && containerGuid != System.Guid.Empty && enrichmentGuid != System.Guid.Empty) {
            // Text enrichments get a white container background at 0.6 alpha, with a background
            // transparency of 0.6.
            if(Singleton<Experience>.Instance.GetEnrichment(enrichmentGuid) is TextEnrichment) {
                InitBackgroundColor(containerGuid, new Color(1f, 1f, 1f, 0.6f), 0.6f);
            }
            CreateAndInitEnrichmentPlayer(enrichmentGuid, EnrichmentContainerObject, containerGuid);
        }
            
        return containerGuid;
    }

    /// <summary>
    /// Creates a standalone, uniquely named GameObject ("&lt;guid&gt;_Player") with the given tag
    /// and attaches the enrichment's player to it, separate from any widget.
    /// </summary>
    private IEnrichmentPlayer CreateAndInitPermanentEnrichmentPlayer (Guid guid, string tag)
    {
        GameObject enrichmentPlayerObject = new GameObject ();
        enrichmentPlayerObject.name = guid.ToString()+"_Player";
        enrichmentPlayerObject.tag = tag;
        return EnrichmentPlayerFactory.CreateEnrichmentPlayer (guid, enrichmentPlayerObject);
    }

    /// <summary>
    /// Builds the visible widget for an enrichment under ObjectToAttachTo and makes sure it has a
    /// player. Audio and video get standalone tagged player objects; other types get the player on
    /// the widget itself. It then adds the attributes manager for the type, keeps or destroys the
    /// edit control depending on _isReadOnly, and sets the enrichment's duration.
    /// </summary>
    private IEnrichmentPlayer CreateAndInitEnrichmentPlayer(Guid guid, GameObject ObjectToAttachTo, Guid containerID) {
        IEnrichmentPlayer playerObject = null;
        // Creation of the player
        IEnrichmentProps enrichment = Singleton<Experience>.Instance.GetEnrichment (guid);
        if (enrichment != null) {

            // Audio and video players live on their own objects, so the check below skips creating
            // a second player on the widget.
            switch (enrichment.Type) {
                case MediaType.Audio:
                    playerObject = CreateAndInitPermanentEnrichmentPlayer (guid, _enrichmentTag);
				break;
				case MediaType.Video:
                    playerObject = CreateAndInitPermanentEnrichmentPlayer (guid, _enrichmentTag);
                    break;
            }
        }
        
        //initialise the wiget
        GameObject wigetControled = Singleton<TemplateFactory>.Instance.CreateTemplateInstance (guid, ObjectToAttachTo.transform);
        // The widget is activated, named after the guid and tagged, so cleanup by tag removes it.
        if (wigetControled != null) {
            wigetControled.SetActive(true);
            wigetControled.name = guid.ToString();
            wigetControled.tag = _enrichmentTag;
            
            // Creation of the player engine only if it was not already created.
            if (playerObject == null) {
                playerObject = EnrichmentPlayerFactory.CreateEnrichmentPlayer (guid, wigetControled);
            }

            // A manager already on the template is kept. Otherwise one matching the type is added,
            // and orientation markers get none.
            EnrichmentAttributesManager editAttributesManager = wigetControled.GetComponent<EnrichmentAttributesManager> ();
            if (enrichment != null) {
				switch(enrichment.Type) {
				case MediaType.Text:
					if(editAttributesManager == null) {
						editAttributesManager = wigetControled.AddComponent<TextEnrichmentAttributesManager>();
					}
					break;
				case MediaType.Video:
					if(editAttributesManager == null) {
						editAttributesManager = wigetControled.AddComponent<VideoEnrichmentAttributesManager>();
					}
					break;
				case MediaType.Audio:
					if(editAttributesManager == null) {
						editAttributesManager = wigetControled.AddComponent<AudioEnrichmentAttributesManager>();
					}
					break;
				case MediaType.Picture:
					if(editAttributesManager == null) {
						editAttributesManager = wigetControled.AddComponent<PictureEnrichmentAttributesManager>();
					}
					break;
				case MediaType.RoomConnector:
					if(editAttributesManager == null) {
						editAttributesManager = wigetControled.AddComponent<RoomConnectorEnrichmentAttributesManager>();
					}
					break;
                    case MediaType.OrientationMarker:
                        break;
				}
            }
            
            // The manager reads the enrichment's stored attributes for this room.
            if (editAttributesManager != null) {
                editAttributesManager.InitFromEnrichment(CurrentRoomID, guid);
            }
        }

        // In read-only mode controls are not needed.
        if(!_isReadOnly) {
            // The control under the container is initialised with the enrichment and container
            // ids, so editing actions target both.
            ObjectToAttachTo.GetComponentInChildren<EnrichmentControl>().Init(guid, containerID);    
        } else {
            // Read-only rooms drop the control's whole GameObject instead of only disabling it.
            Destroy(ObjectToAttachTo.GetComponentInChildren<EnrichmentControl>().gameObject);
        }

        // Runs whether or not a widget was created. A null enrichment is ignored by
        // SetEnrichmentDuration.
        SetEnrichmentDuration (enrichment);
        
        return playerObject;
    }

    /// <summary>
    /// Activates and tags a container object, then attaches a position updater for its guid and an
    /// attributes manager bound to the current room. It adds components on every call, so each
    /// container object should pass through it only once.
    /// </summary>
    private void InitContainerObject(GameObject EnrichmentContainerObject, Guid NewContainerGuid) {
        EnrichmentContainerObject.SetActive (true);
        EnrichmentContainerObject.tag = _enrichmentTag;
        EnrichmentContainerObject.AddComponent<EnrichmentPositionUpdater>().EnrichmentID = NewContainerGuid;

        EnrichmentContainerObject.AddComponent<EnrichmentAttributesManager> ().RoomID = CurrentRoomID;
        EnrichmentContainerObject.GetComponent<EnrichmentAttributesManager> ().InitFromEnrichment(CurrentRoomID, NewContainerGuid);
    }
    
    /// <summary>
    /// Sets the background color and transparency only when the guid resolves to a
    /// ContainerEnrichment.
    /// </summary>
    private void InitBackgroundColor(Guid containerGuid, Color color, float transparency) {
        ContainerEnrichment containerEnrichmentProps = Singleton<Experience>.Instance.GetEnrichment(containerGuid) as ContainerEnrichment;
        if(containerEnrichmentProps != null) {
            containerEnrichmentProps.BackgroundTransparency = transparency;
            containerEnrichmentProps.BackgroundColor = color;
        }
        
    }

    /// <summary>
    /// Creates a new room whose background is the given video or picture file and makes it the
    /// current room id, without building any scene objects. A null file returns Guid.Empty. Other
    /// media types still create the room, but give it no background. The room is named after the
    /// file, so "…/beach.mp4" becomes "beach".
    /// </summary>
    public Guid AddNewRoomFromFile(VRMediaFile file) {
        if (file == null) {
            return Guid.Empty;
        } else {
            Guid backgroundRoom = Singleton<Experience>.Instance.CreateNewRoom (Guid.Empty);
            System.Guid enrichmentGuid = Guid.Empty;
            IEnrichmentProps graphicalEnrichment = null;
            IMediaDisplayMode graphicalEnrichmentDisplayMode = null;
            if (file.MediaType == MediaType.Video)
            {
                graphicalEnrichment = new MPMPVideoPlayerEnrichment();
                (graphicalEnrichment as MPMPVideoPlayerEnrichment).MediaPath = file.FullPath;
                enrichmentGuid = Singleton<Experience>.Instance.AddEnrichmentToRoom(backgroundRoom, graphicalEnrichment, Guid.Empty);
            }
            else if (file.MediaType == MediaType.Picture) {
                graphicalEnrichment = new PictureEnrichment();
                (graphicalEnrichment as PictureEnrichment).MediaPath = file.FullPath;
                enrichmentGuid = Singleton<Experience>.Instance.AddEnrichmentToRoom(backgroundRoom, graphicalEnrichment, Guid.Empty);
            }
            if (graphicalEnrichment != null) {
                graphicalEnrichmentDisplayMode = graphicalEnrichment as IMediaDisplayMode;
                if(graphicalEnrichmentDisplayMode != null) {
                    graphicalEnrichmentDisplayMode.CameraMode = file.MediaCameraMode;
                    graphicalEnrichmentDisplayMode.CanvasMode = file.MediaCanvasMode;
                    // Flat canvases become spheres here too, matching
                    // InitializeCurrentRoomBackgroundMedia.
                    if (graphicalEnrichmentDisplayMode.CanvasMode == MediaCanvasMode.Flat) {
                        graphicalEnrichmentDisplayMode.CanvasMode = MediaCanvasMode.Sphere;
                    }
                }
                
                graphicalEnrichment.IsBackgroundMedia = true;

                // Assigned through the field, with the same effect as the CurrentRoomID setter,
                // before the room props are updated.
                _currentRoomID = backgroundRoom;
                
                IRoomProps currentRoom = Singleton<Experience>.Instance.GetEnrichment(backgroundRoom) as IRoomProps;
                if(currentRoom != null) {
                    currentRoom.BackgroundMediaID = enrichmentGuid;  
                    currentRoom.PreviewTextureString = string.Empty;

                    IEnrichmentProps room = Singleton<Experience>.Instance.GetEnrichment(backgroundRoom);
                    if(room != null) {
                        room.Name = Path.GetFileNameWithoutExtension(file.FullPath);
                    }
                }
            }    

            return backgroundRoom;
        }
    }
    
    /// <summary>
    /// Runs once the room player has loaded. It removes its own listeners so it runs only once,
    /// starts playback unless the background is a picture, and fills in the room end marker.
    /// </summary>
    public void OnLoaded() {
        Player_Room currentRoomPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer (CurrentRoomID) as Player_Room;
        if (currentRoomPlayer != null)
        {
            currentRoomPlayer.RemoveAllOnLoadedEventListener();
            
        }
        

        IRoomProps currentRoomProps = Singleton<Experience>.Instance.GetEnrichment (CurrentRoomID) as IRoomProps;
        if (currentRoomProps != null) {
            IEnrichmentProps backgroundSphereProps = Singleton<Experience>.Instance.GetEnrichment (currentRoomProps.BackgroundMediaID);
            if (backgroundSphereProps != null && backgroundSphereProps.Type != MediaType.Picture) {
                Singleton<Experience>.Instance.Play(CurrentRoomID);
            }
            // The end marker is set whether or not playback started.
            SetRoomEndMarker();
        }
    }
    
    /// <summary>
    /// OnPaused and OnSeeked are registered with the room player but take no action.
    /// </summary>
    public void OnPaused() {
    }
    
    public void OnSeeked() {
    }
    
    /// <summary>
    /// At the end of playback the room rewinds to 0 and pauses, ready to play again.
    /// </summary>
    public void OnPlaybackCompleted() {
        ResetStateMachine();
    }

    /// <summary>
    /// Hands the current room player's state machine to a background player. Nothing happens when
    /// the room player is missing.
    /// </summary>
    private void SetStateMachineToEnrichmentPlayer(IEnrichmentPlayer enrichmentPlayer)
    {
        IRoom currentRoom = Singleton<Experience>.Instance.GetEnrichmentPlayer(CurrentRoomID) as IRoom;
        if (currentRoom != null)
        {
            StateMachine roomSM = currentRoom.StateMachine;
            enrichmentPlayer.SetStateMachine(roomSM);
        }
    }

    private void ClearStateMachine()
    {
        if (_stateMachine != null)
        {
            _stateMachine.ClearPlayer();
        }
    }

    private void RemoveStateMachineBackgroundPlayer()
    {
        if (_stateMachine != null)
        {
            _stateMachine.RemoveBackgroundPlayer();
        }
    }

    private void ResetStateMachine()
    {
        if (_stateMachine != null)
        {
            // Seeks to time 0 and leaves the machine in the Pausing state.
            _stateMachine.Seek(0, PlayMachine.PlayState.Pausing);
        }
    }

    /// <summary>
    /// Sets one enrichment's end marker. Looping enrichments end at their clip's source duration.
    /// Non-looping, non-background enrichments end at the room's end marker. Non-looping background
    /// media keeps its own marker. For example, with a room marker of 30, a looping 12-second clip
    /// gets 12 and a text enrichment gets 30.
    /// </summary>
    public void SetEnrichmentDuration(IEnrichmentProps enrichment) {
        if(enrichment != null) {
            IEnrichmentProps roomProps = Singleton<Experience>.Instance.GetEnrichment(_currentRoomID);
            if (enrichment.IsLoop)
            {
                enrichment.EndMarkerPosition = enrichment.Clip.SourceDuration;
            }
            else if (enrichment.IsBackgroundMedia == false)
            {
                enrichment.EndMarkerPosition = roomProps.EndMarkerPosition;
            }
        }
    }

    private void SetRoomEndMarker()
    {
        IRoomProps room = Singleton<Experience>.Instance.GetEnrichment(_currentRoomID) as IRoomProps;
        IEnrichmentProps roomProps = room as IEnrichmentProps;
        // Only a room end marker of zero or less is filled, by copying the background's. For
        // example, a room at 0 with a 45-second background becomes 45.
        if (roomProps.EndMarkerPosition <= 0.0)
        {
            IEnrichmentProps bg = Singleton<Experience>.Instance.GetEnrichment(room.BackgroundMediaID);
            roomProps.EndMarkerPosition = bg.EndMarkerPosition;
        }
    }
    /// <summary>
    /// Sets the durations of the enrichments held in the containers of the current room
    /// </summary>
    public void SetEnrichmentDurations() {
        // Walks only one level: each container listed under the room, then each enrichment in that
        // container. Room entries that are not containers are skipped.
        IRoomProps room = Singleton<Experience>.Instance.GetEnrichment(_currentRoomID) as IRoomProps;
        IEnrichmentProps roomProps = room as IEnrichmentProps;
        foreach (Guid eId in room.ContainedEnrichments) {
            IContainerProps container = Singleton<Experience>.Instance.GetEnrichment(eId) as IContainerProps;
            if (container != null)
            {
                foreach (Guid enrichmentId in container.ContainedEnrichments)
                {
                    IEnrichmentProps e = Singleton<Experience>.Instance.GetEnrichment(enrichmentId);
                    SetEnrichmentDuration(e);
                }
            }
        }
    }
    #region Unity
    /// <summary>
    /// Subscribes Init to scene loading, so the edit scene is built whenever a scene named "Edit"
    /// loads after this object wakes.
    /// </summary>
    void Awake() {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += Init;
    }
    
    /// <summary>
    /// Start and Update take no action.
    /// </summary>
    void Start() {
    }
    
    void Update() {
    }
    #endregion
}
