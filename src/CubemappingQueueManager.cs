/*
 * Queues rooms whose background pictures still need converting to cube maps and processes them one
 * at a time on a BackgroundWorker. Rooms enter through AddRoomToList, and StartCubemapping walks a
 * snapshot of the queue. For each room it hands the picture path to Update on the main thread,
 * which creates and wires a CubeMapper component. The worker then starts the calculation and polls
 * _cubemappingRunning until the CubeMapper callbacks clear it, and OnFinishCubeMapping writes the
 * face paths into the picture enrichment. Update also shows the progress wait state and destroys
 * the CubeMapper once the worker requests cleanup.
 */
using AssemblyCSharp;
using System.ComponentModel;
using System;
using UnityEngine;

public class CubemappingQueueManager : MonoBehaviour
{
    /// <summary>
    /// Pairs a queued room with a mapping state; the constructor starts it at Idle.
    /// </summary>
    private struct sCubemapperListItem
    {
        public IRoomProps Room;
        public eCubemappingState State;

        public sCubemapperListItem(IRoomProps Room)
        {
            this.Room = Room;
            this.State = eCubemappingState.Idle;
        }
    };
#pragma warning disable 0693


    private enum eCubemappingState
    {
        Working,
        Finished,
        Waiting,
        Idle
    }
#pragma warning restore 0693

    /// <summary>
    /// Set by the CubeMapper start callback and cleared by the finish, cancel and error callbacks;
    /// the worker sleeps while it is true, so it gates moving on to the next room.
    /// </summary>
    private bool _cubemappingRunning = false;
    /// <summary>
    /// Raised by OnFinishCubeMapping so that Update closes the wait state once, then resets it.
    /// </summary>
    private bool _cubemappingDone = false;
    private BackgroundWorker _queueWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
    private CubeMapper _cubeMapper = null;
    private string _cubeMapperText = string.Empty;
    private string _cubeMapperMultiText = string.Empty;

    /// <summary>
    /// Keyed by room ID, so a room is queued at most once; AddRoomToList checks ContainsKey before
    /// adding.
    /// </summary>
    private BlockingDictionary <Guid, CubemappingQueueManager.sCubemapperListItem> _cubemappingList = new BlockingDictionary<Guid, CubemappingQueueManager.sCubemapperListItem>();

    /// <summary>
    /// The background picture being mapped, or Guid.Empty when none; RemoveRoomFromList compares
    /// against it to cancel the running calculation, and OnFinishCubeMapping uses it to find the
    /// picture to update.
    /// </summary>
    private Guid _actualEnrichmentGuid;
    private Guid _actualRoomGuid;
    private float _currentRoomProgress = 0f;
    /// <summary>
    /// Hand-off to the main thread: the worker sets the path and this request, and Update calls
    /// InitCubemapper, which clears the request once the CubeMapper is ready.
    /// </summary>
    volatile private bool _initCubemapperRequest = false;
    volatile private bool _cleanupRequested = false;
    volatile private string _currentEquirectPath = string.Empty;

    /// <summary>
    /// Gets the amount of cubemappings in queue.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public int Count
    {
        get
        {
            return (_cubemappingList != null ? _cubemappingList.Count : 0);
        }
    }

    public bool Running
    {
        get { return _queueWorker.IsBusy; }
    }

    /// <summary>
    /// Starts the cubemapping process.
    /// </summary>
    public void StartCubemapping()
    {
        _actualEnrichmentGuid = Guid.Empty;
        _queueWorker.CancelAsync();
        _queueWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
        _queueWorker.DoWork += (object o, DoWorkEventArgs a) =>
        {
            // Iterates over a copy of the keys, since rooms are removed from the dictionary inside
            // this loop and by other callers.
            Guid[] RoomKeys = _cubemappingList.GetKeysArray();
            foreach (Guid CurrentRoomGuid in RoomKeys)
            {
                _actualRoomGuid = CurrentRoomGuid;
                bool mapped = false;
                CubemappingQueueManager.sCubemapperListItem item = _cubemappingList[CurrentRoomGuid];
                Guid BackgroundGuid = item.Room.BackgroundMediaID;
                PictureEnrichment picEnr = Singleton<Experience>.Instance.GetEnrichment(BackgroundGuid) as PictureEnrichment;

                // Only an unmapped picture background is processed; a room with no picture
                // background, or with one already mapped, is dropped from the queue at once.
                if ((picEnr != null) && (!picEnr.IsCubeMapped))
                {
                    if (!string.IsNullOrEmpty(picEnr.MediaPath))
                    {
                        _actualEnrichmentGuid = BackgroundGuid;
                        _currentEquirectPath = picEnr.MediaPath;
                        _initCubemapperRequest = true;

                        // Waits in 10 ms steps until Update has run InitCubemapper, which creates
                        // the CubeMapper used on the next lines.
                        while (_initCubemapperRequest)
                        {
                            System.Threading.Thread.Sleep(10);
                        }
                        bool stereo = false;
                        // Side-by-side and top-bottom camera modes carry two eye images, so they
                        // are mapped as stereo; any other mode is mono.
                        if ((picEnr.CameraMode == MediaCameraMode.SideBySide) || (picEnr.CameraMode == MediaCameraMode.TopBottom))
                        {
                            stereo = true;
                        }
                            
                        _cubeMapper.StartCubeMapCalculation(picEnr.CameraMode, stereo);
                        mapped = true;
                }
                }
                else
                {
                    _cubemappingList.Remove(CurrentRoomGuid);
                }

                // Blocks in 50 ms steps while the CubeMapper callbacks report a running
                // calculation.
                while (_cubemappingRunning)
                {
                    System.Threading.Thread.Sleep(50);
                }

                // The room is looked up again because it may have been deleted while the
                // conversion ran. A skipped room keeps its preview.
                IRoomProps RoomProps = Singleton<Experience>.Instance.GetEnrichment(CurrentRoomGuid) as IRoomProps;

                if (mapped && RoomProps != null)
                {
                    RoomProps.PreviewTextureString = _cubeMapper.PreviewImageString;
                    RoomProps.PreviewWidth = _cubeMapper.PreviewWidth;
                    RoomProps.PreviewHeight = _cubeMapper.PreviewHeight;
                }

                // Removes the room from the queue whether or not it was mapped; if
                // _actualEnrichmentGuid still names its background, as after a cancel or error,
                // the calculation is cancelled as well.
                RemoveRoomFromList(CurrentRoomGuid);
            }

            _cubemappingList.Clear();
            // No CubeMapper was made when every room was skipped or the queue was empty.
            if (_cubeMapper != null)
            {
                _cubeMapper.CancelCalculation();
                _cubeMapper.Cleanup();
            }
            // The CubeMapper component itself is destroyed by Update, on the main thread, when it
            // sees this flag.
            _cleanupRequested = true;
            return;
        };

        _queueWorker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs a) =>
        {
            return;
        };

        _queueWorker.RunWorkerAsync("CubemapQueueWorker");
    }

    /// <summary>
    /// Stops the active cubemapping and cleans up the CubeMapper.
    /// </summary>
    public void StopCubemapping()
    {
        // Cancels and cleans up the current CubeMapper but leaves the queue and the worker as they
        // are; does nothing when no CubeMapper exists.
        if (_cubeMapper != null)
        {
            _cubeMapper.CancelCalculation();
            _cubeMapper.Cleanup();

        }
    }

    /// <summary>
    /// Adds a new room to the FIFO queue for cubemapping.
    /// </summary>
    /// <param name="RoomGuid">The room unique identifier.</param>
    /// <param name="Room">The room.</param>
    public bool AddRoomToList(Guid RoomGuid, IRoomProps Room)
    {
        // Room must not be null. Returns true only when the room's background is an unmapped
        // PictureEnrichment and the room is not yet queued; otherwise the queue is unchanged.
        Guid   BackgroundGuid = Room.BackgroundMediaID;
        PictureEnrichment picEnr = Singleton<Experience>.Instance.GetEnrichment(BackgroundGuid) as PictureEnrichment;

        if ((picEnr != null) && (!picEnr.IsCubeMapped) && !_cubemappingList.ContainsKey(RoomGuid))
        {
            _cubemappingList.Add(RoomGuid, new CubemappingQueueManager.sCubemapperListItem(Room));
            return true;
        }
       
        return false;
    }

    /// <summary>
    /// Removes the given room from cubemapping queue and aborts cubemapping process if necessary.
    /// </summary>
    /// <param name="RoomGuid">The room unique identifier.</param>
    public void RemoveRoomFromList(Guid RoomGuid)
    {
        if (_cubemappingList != null && _cubemappingList.ContainsKey(RoomGuid))
        {
            // A room that no longer resolves in the Experience stays in the queue until the
            // worker's final Clear.
            IRoomProps room = Singleton<Experience>.Instance.GetEnrichment(RoomGuid) as IRoomProps;
            if (room != null)
            {
                // Cancels the calculation only when this room's background is the picture
                // currently being mapped.
                if(room.BackgroundMediaID == _actualEnrichmentGuid)
                {
                    _cubeMapper.CancelCalculation();
                }
                
                _cubemappingList.Remove(RoomGuid);
            }
        }
    }

    void OnDestroy()
    {
        if (_cubemappingList != null)
        {
            // Empties the queue key by key from a snapshot of the keys, then releases the
            // CubeMapper.
            Guid[] RoomKeys = _cubemappingList.GetKeysArray();
            foreach (Guid CurrentRoomGuid in RoomKeys)
            {
                _cubemappingList.Remove(CurrentRoomGuid);
            }
        }

        if (_cubeMapper != null)
        {
            _cubeMapper.Cleanup();
            _cubeMapper = null;
        }
    }

    private void OnStartCubeMapping()
    {
        _cubemappingRunning = true;
    }

    /// <summary>
    /// Cancel and error both clear the running flag so that the worker's wait loop moves on to the
    /// next room, without setting _cubemappingDone.
    /// </summary>
    private void OnCancelCubeMapping()
    {
        _cubemappingRunning = false;
    }

    private void OnFinishCubeMapping()
    {
        // Copies the generated face paths into the picture that was being mapped: one set for the
        // mono cube and one for each eye.
        if (_actualEnrichmentGuid != Guid.Empty)
        {
            PictureEnrichment pictureEnrichment = Singleton<Experience>.Instance.GetEnrichment(_actualEnrichmentGuid) as PictureEnrichment;

            if( pictureEnrichment != null)
            {
                pictureEnrichment.IsCubeMapped = true;

                pictureEnrichment.CubeFaces.Left = _cubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Left);
                pictureEnrichment.CubeFaces.Front = _cubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Front);
                pictureEnrichment.CubeFaces.Right = _cubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Right);
                pictureEnrichment.CubeFaces.Top = _cubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Top);
                pictureEnrichment.CubeFaces.Back = _cubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Back);
                pictureEnrichment.CubeFaces.Bottom = _cubeMapper.CubemapperData.GetImagePath(CubeMapper.eFace.Bottom);
                pictureEnrichment.LeftCubeFaces.Left = _cubeMapper.CubemapperData.GetLeftImagePath(CubeMapper.eFace.Left);
                pictureEnrichment.LeftCubeFaces.Front = _cubeMapper.CubemapperData.GetLeftImagePath(CubeMapper.eFace.Front);
                pictureEnrichment.LeftCubeFaces.Right = _cubeMapper.CubemapperData.GetLeftImagePath(CubeMapper.eFace.Right);
                pictureEnrichment.LeftCubeFaces.Top = _cubeMapper.CubemapperData.GetLeftImagePath(CubeMapper.eFace.Top);
                pictureEnrichment.LeftCubeFaces.Back = _cubeMapper.CubemapperData.GetLeftImagePath(CubeMapper.eFace.Back);
                pictureEnrichment.LeftCubeFaces.Bottom = _cubeMapper.CubemapperData.GetLeftImagePath(CubeMapper.eFace.Bottom);
                pictureEnrichment.RightCubeFaces.Left = _cubeMapper.CubemapperData.GetRightImagePath(CubeMapper.eFace.Left);
                pictureEnrichment.RightCubeFaces.Front = _cubeMapper.CubemapperData.GetRightImagePath(CubeMapper.eFace.Front);
                pictureEnrichment.RightCubeFaces.Right = _cubeMapper.CubemapperData.GetRightImagePath(CubeMapper.eFace.Right);
                pictureEnrichment.RightCubeFaces.Top = _cubeMapper.CubemapperData.GetRightImagePath(CubeMapper.eFace.Top);
                pictureEnrichment.RightCubeFaces.Back = _cubeMapper.CubemapperData.GetRightImagePath(CubeMapper.eFace.Back);
                pictureEnrichment.RightCubeFaces.Bottom = _cubeMapper.CubemapperData.GetRightImagePath(CubeMapper.eFace.Bottom);
                // The equirect media path is cleared once the cube faces replace it; IsCubeMapped
                // keeps the picture out of later queue runs.
                pictureEnrichment.MediaPath = String.Empty;
            }
        }
        _actualEnrichmentGuid = Guid.Empty;
        _cubemappingRunning = false;
        _cubemappingDone = true;
    }

    private void OnError()
    {
        _cubemappingRunning = false;
    }

    private void OnPreviewGenerated()
    {
    }

    /// <summary>
    /// Stores the progress for Update to display; it returns 1 on every call.
    /// </summary>
    private int ProgressCallbackFunction(float currentProgress)
    {
        if (_currentRoomProgress != currentProgress)
        {
            _currentRoomProgress = currentProgress;
        }
        return 1;
    }

    // executed as soon as the object is active
    private void Awake()
    {
        _actualEnrichmentGuid = Guid.Empty;
    }

    private void InitCubemapper(string MediaPath)
    {
        // if there would be a cubemapper in use, it has to be cleaned up first
        if (_cubeMapper != null)
        {
            // Any previous CubeMapper is cleaned up and destroyed before a new one is added to
            // this GameObject.
            _cubeMapper.Cleanup();
            GameObject.Destroy(_cubeMapper);
        }

        _cubeMapper = gameObject.AddComponent<CubeMapper>();

        if (_cubeMapper != null)
        {

            // Wires the callbacks that drive _cubemappingRunning, _cubemappingDone and
            // _currentRoomProgress.
            _cubeMapper.StartAction = OnStartCubeMapping;
            _cubeMapper.CancelAction = OnCancelCubeMapping;
            _cubeMapper.FinishAction = OnFinishCubeMapping;
            _cubeMapper.ErrorAction = OnError;
            _cubeMapper.PreviewGeneratedAction = OnPreviewGenerated;
            _cubeMapper.ProgressCallbackDelegate = ProgressCallbackFunction;
            _cubeMapper.MediafilePath = MediaPath;
        }
        // Cleared last, after the CubeMapper is set up, because clearing it releases the waiting
        // worker to call StartCubeMapCalculation.
        _initCubemapperRequest = false;
    }

    // Use this for initialization of all variables
	void Start() 
    {
        // Format strings for the wait state: the single text is formatted with the progress, and
        // the multi text with the progress and the queue count.
        _cubeMapperText = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_FX_HQCubemap_PROGRESS", string.Empty);
        _cubeMapperMultiText = Singleton<LocalizationManager>.Instance.GetString("TT_RoomEdit_CT_FX_HQCubemap_multi_PROGRESS", string.Empty);
    }

    // Major Loop with check for used boolean variables and cleanup requests
	void Update()
    {
        if (_initCubemapperRequest)
        {
            InitCubemapper(_currentEquirectPath);
        }

        if (_cubemappingRunning)
        {
            // Example: progress 42.37 with three rooms queued shows the multi text with "42.4" and
            // 3; with one room queued, only the progress is shown.
            if (_cubemappingList.Count > 1)
            {
                Singleton<InputManager>.Instance.ActivateWaitState(true, string.Format(_cubeMapperMultiText, _currentRoomProgress.ToString("0.0"), _cubemappingList.Count), false);
            }
            else
            {
                Singleton<InputManager>.Instance.ActivateWaitState(true, string.Format(_cubeMapperText, _currentRoomProgress.ToString("0.0")), false);
            }
        }
        else
        {
            if (_cubemappingDone)
            {
                _cubemappingDone = false;
                Singleton<InputManager>.Instance.ActivateWaitState(false, string.Format(_cubeMapperText, _currentRoomProgress.ToString("0.0")), false);
            }
        }

        if (_cleanupRequested)
        {
            if (_cubeMapper != null)
            {
                // Destroying the component here keeps the Unity call on the main thread; the
                // worker only raises the request.
                GameObject.Destroy(_cubeMapper);
                _cubeMapper = null;
            }
            _cleanupRequested = false;
        }
    }
}
