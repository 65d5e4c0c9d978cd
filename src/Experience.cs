/*
 * Keeps a singleton model of one experience: an ordered chain of rooms, their enrichments, an
 * optional background audio track, and the templates used to build scene objects. Everything
 * except the templates is held in an EnrichmentManager and looked up by Guid. Rooms form a doubly
 * linked list through PreviousRoomID and NextRoomID, and the add, move and remove methods patch
 * that list in place. A connection between rooms is a pair of connector enrichments, each wrapped
 * in a container placed in its room, and playback calls are forwarded to each room's player.
 * ReadXml only gathers room IDs into a caller-supplied list plus the background audio ID, so
 * SetListForLoadedRooms must be called first for those IDs to be kept and for Clear to stop those
 * rooms later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Holds all the media information to render in the experience scene.
/// Generates objects from the data and can create an XML file from the 
/// object graph for saving. Transport controls are provided that send messages
/// to the media objects to start & stop playback.
/// </summary>
public class Experience : Singleton<Experience>, IXmlSerializable
{
    #region Public Members

    /// <summary>
    /// Radius, in scene units, of the circle around a room's origin on which ConnectRooms places
    /// new room-connector containers.
    /// </summary>
    public static float ContainerDistance = 500f;

    /// <summary>
    /// Set false when GetFileStream_hybrid starts and true once it has finished, whether or not a
    /// reader was produced; callers can poll it and then read inStream.
    /// </summary>
    public bool hasResponse;
    /// <summary>
    /// Reader produced by the last GetFileStream_hybrid run, or null when the file could not be
    /// opened or downloaded.
    /// </summary>
    public StreamReader inStream;
    /// <summary>
    /// Download whose progress GetDownloadProgress reports; nothing in this class assigns it, so it
    /// stays null unless set from outside.
    /// </summary>
    public WWW www_downloader;

    #endregion Public Members

    #region Private Members

    /// <summary>
    /// A database of metadata describing an entire experience
    /// </summary>
    private ExperienceMetadata _metaData;

    /// <summary>
    /// Store of the experience's enrichments (rooms, containers, connectors, media) and their
    /// players, keyed by Guid; Clear replaces it with a fresh instance.
    /// </summary>
    private EnrichmentManager _mediaManager = new EnrichmentManager();
    /// <summary>
    /// Templates keyed by their GameObject name, filled by SetTemplateList and read by GetTemplate.
    /// </summary>
    private Dictionary<string, GameObject> _templates = new Dictionary<string, GameObject>();
    private bool _isEditMode = true;
    private ExperienceHierarchyManager _hierarchyManager;
    /// <summary>
    /// Guid of the background audio enrichment, or Guid.Empty when there is none.
    /// </summary>
    private Guid _backgroundAudioID = Guid.Empty;

    private string _filePath = string.Empty;

    /// <summary>
    /// Caller-owned list shared by reference through SetListForLoadedRooms; ReadXml appends room
    /// IDs to it and Clear stops each listed room. While it is null, room IDs read from XML are
    /// dropped.
    /// </summary>
    private List<Guid> _loadedRoomIds;

    /// <summary>
    /// Remembered across world-edit sessions through SaveFirstVisibleRoomInWorldEdit; Clear resets
    /// it to Guid.Empty.
    /// </summary>
    private Guid _firstVisibleRoomInWorldEdit = Guid.Empty;

    #endregion Private Members

    #region Public Methods

    public Experience()
    {
    }

    #region Accessors

    public ExperienceMetadata MetaData
    {
        get
        {
            return _metaData;
        }

        set
        {
            _metaData = value;
        }
    }

    /// <summary>
    /// Created lazily on first read, and again whenever null has been assigned, so the getter never
    /// returns null.
    /// </summary>
    public ExperienceHierarchyManager HierarchyManager
    {
        get
        {
            if (_hierarchyManager == null)
                _hierarchyManager = new ExperienceHierarchyManager();
            return _hierarchyManager;
        }
        set
        {
            _hierarchyManager = value;
        }
    }

    public void SaveFirstVisibleRoomInWorldEdit(Guid firstVisibleRoomId)
    {
        _firstVisibleRoomInWorldEdit = firstVisibleRoomId;
    }

    public Guid GetLastFirstVisibleRoomInWorldEdit()
    {
        return _firstVisibleRoomInWorldEdit;
    }

    /// <summary>
    /// True when the path contains "https:", "http:" or "file:" anywhere in it; the match is
    /// case-sensitive, so a path with "HTTP:" counts as local.
    /// </summary>
    public static bool IsWebPath(string path)
    {
        if (path.Contains("https:") || path.Contains("http:") || path.Contains("file:"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Combines a local root path or a web root with a file name.
    /// </summary>
    public static string CombinePath_hybrid(string RootPath, string Filename)
    {
        // Web roots are joined with '/' and cleaned of doubled slashes; "://" is swapped for a
        // placeholder first so the scheme separator survives the collapse.
        if (IsWebPath(RootPath))
        {
            string RootPath_combined = RootPath + "/" + Filename;

            RootPath_combined = RootPath_combined.Replace("://", "<WEBROOT_PLACEHOLDER>");
            RootPath_combined = RootPath_combined.Replace("\\", "/");

            RootPath_combined = RootPath_combined.Replace("//", "/");
            RootPath_combined = RootPath_combined.Replace("//", "/");
            RootPath_combined = RootPath_combined.Replace("<WEBROOT_PLACEHOLDER>", "://");
            return RootPath_combined;
        }
        else
        {
            // Local paths are normalised to the platform's separator (a backslash on Windows),
            // whatever separators the caller used.
            return Path.Combine(RootPath, Filename).Replace('/', Path.DirectorySeparatorChar);
        }
    }

    /// <summary>
    /// Does not probe anything: every web path counts as existing and every local path as not.
    /// </summary>
    public bool WWWFileExists(string path)
    {
        if (IsWebPath(path))
            return true;
        return false;
    }

    /// <summary>
    /// Coroutine that fills inStream and hasResponse. A local file is opened without yielding, so
    /// it completes before StartCoroutine returns; a web download yields until the request is done
    /// and fills inStream in a later frame.
    /// </summary>
    private IEnumerator GetFileStream_hybrid(string path)
    {
        // Reset first so pollers do not mistake the previous call's result for this one.
        hasResponse = false;
        inStream = null;
        if (IsWebPath(path))
        {
            Debug.Log("Send WWW=" + path);
            using (WWW www = new WWW(path))
            {
                // Only yields while the download is still in progress, so an already finished
                // request is handled in the same frame.
                if (!www.isDone || www.keepWaiting)
                    yield return www;

                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError("Receive " + path + " ERROR = " + www.error);
                    inStream = null;
                }
                else
                {
                    Debug.Log("Receive WWW=" + path);
                    // The downloaded text is re-encoded as UTF-8 and wrapped in a MemoryStream so
                    // web and local files are both read through a StreamReader.
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(www.text);
                    MemoryStream ms = new MemoryStream(data);
                    inStream = new StreamReader(ms);
                }
                hasResponse = true;
            }
        }
        else
        {
            try
            {
                inStream = File.OpenText(path);
            }
            catch (Exception e)
            {
                inStream = null;
                Debug.Log("GetFileStream: " + e);
            }
            // A failed open still sets hasResponse, so pollers stop waiting and find inStream
            // null.
            hasResponse = true;
        }
    }

    /// <summary>
    /// Returns inStream as it stands when the coroutine first yields or ends: the reader (or null)
    /// for a local path, but for a web path usually the null set at the coroutine's start, with the
    /// reader arriving in inStream later once hasResponse is true.
    /// </summary>
    public StreamReader GetFileStream(string path)
    {
        StartCoroutine(GetFileStream_hybrid(path));
        return inStream;
    }

    /// <summary>
    /// Waits for the download, then loads the received image into the texture instance the caller
    /// passed in.
    /// </summary>
    private IEnumerator GetTextureFromURLAsync(string url, Texture2D tex)
    {
        using (WWW www = new WWW(url))
        {
            yield return www;
            www.LoadImageIntoTexture(tex);
        }
    }

    /// <summary>
    /// Returns true at once; the caller's texture is filled in a later frame when the download
    /// completes.
    /// </summary>
    public bool GetTextureFromURL(string url, Texture2D tex)
    {
        StartCoroutine(GetTextureFromURLAsync(url, tex));
        return true;
    }

    public float GetDownloadProgress()
    {
        // Reports a percentage only while a download is under way; no downloader, zero progress
        // and completion all give 0. Example: progress 0.42 returns 42.
        if ((null != www_downloader) && www_downloader.progress > 0 && www_downloader.progress < 1)
            return www_downloader.progress * 100;
        return 0;
    }

    /// <summary>
    /// Resets all data to prepare to load another experience.
    /// </summary>
    public void Clear()
    {
        EnrichmentManager.Reset();
        // Rooms are stopped through the current manager before it is replaced below, since Stop
        // finds each room's player through _mediaManager.
        if (null != _loadedRoomIds)
        {
            foreach (Guid roomId in _loadedRoomIds)
            {
                Stop(roomId);
            }
        }
        _mediaManager = new EnrichmentManager();
        _backgroundAudioID = Guid.Empty;
        _loadedRoomIds = null;
        _filePath = string.Empty;
        _firstVisibleRoomInWorldEdit = Guid.Empty;
    }

    /// <summary>
    /// Writes out the media data to XML.
    /// </summary>
    public string SerializeToXml()
    {
        // XmlSerializer hands the content to WriteXml through IXmlSerializable and wraps it in a
        // root element named after the type.
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(Experience));
        StringWriter writer = new StringWriter();
        xmlSerializer.Serialize(writer, this);

        return writer.ToString();
    }

    public string SerializeToXml(Guid MediaID)
    {
        // Serialises one enrichment through the manager rather than the whole experience.
        return _mediaManager.SerializeToXml(MediaID);
    }

    #endregion Media Management

    #region Enrichments
    public string FilePath 
    { 
        get
        {
            return _filePath;
        }
        set
        {
            _filePath = value;
        }
    }

    public List<Guid> ContainedRooms
    {
        get
        {
            // Recomputed from the manager on every read.
            return GetRoomIDs();
        }
    }

    public bool IsEditMode
    {
        get
        {
            return _isEditMode;
        }

        set
        {
            _isEditMode = value;
        }
    }

    public void SetNetworkMode(Guid roomId, PlaySceneManager.NetworkingMode networkMode)
    {
        // Rooms whose player is not a Player_Room are left unchanged.
        Player_Room roomPlayer = _mediaManager.GetEnrichmentPlayer(roomId) as Player_Room;
        if (roomPlayer != null)
        {
            roomPlayer.SetNetworkMode(networkMode);
        }
    }
    
    /// <summary>
    /// Delegates to AddExistingRoom, which appends the room to the end of the chain when it has no
    /// neighbours set.
    /// </summary>
    public Guid CreateNewRoom(Guid GuidToUse)
    {
        RoomEnrichment room = new RoomEnrichment();
        return AddExistingRoom(room, GuidToUse);
    }

    /// <summary>
    /// Adds the enrichment at the manager's top level, outside any room; it does not touch
    /// _backgroundAudioID, which CreateNewBackgroundAudio sets.
    /// </summary>
    public Guid AddExistingBackgroundAudio(IEnrichmentProps EnrichmentToAdd, Guid GuidToUse)
    {
        return _mediaManager.AddEnrichment(EnrichmentToAdd, GuidToUse);
    }

    public Guid CreateNewBackgroundAudio(Guid GuidToUse)
    {
        // Removes the current background audio before adding a new one. Clearing
        // _backgroundAudioID in the body makes the loop end after one removal, so at most one
        // track is removed.
        for (Guid bkgId = GetBackgroundAudioID(); bkgId != Guid.Empty; bkgId = GetBackgroundAudioID())
        {
            _mediaManager.RemoveMedia(bkgId);
            _backgroundAudioID = Guid.Empty;
        }
        AudioEnrichment bkgAudio = new AudioEnrichment();
        // The ID the manager returns becomes the new background audio ID.
        _backgroundAudioID = AddExistingBackgroundAudio(bkgAudio, GuidToUse);
        return _backgroundAudioID;
    }

    public Guid GetBackgroundAudioID()
    {
        return _backgroundAudioID;
    }

    /// <summary>
    /// Scans rooms in manager order and returns the first whose PreviousRoomID is empty, which is
    /// the head of the chain; Guid.Empty when there are no rooms.
    /// </summary>
    public Guid GetFirstRoomID()
    {
        List<Guid> roomIds = GetRoomIDs();
        foreach (Guid roomId in roomIds)
        {
            IRoomProps room = _mediaManager.GetEnrichment(roomId) as IRoomProps;
            if (Guid.Empty == room.PreviousRoomID)
            {
                return roomId;
            }
        }
        return Guid.Empty;
    }

    /// <summary>
    /// Mirror of GetFirstRoomID: the first room in manager order with an empty NextRoomID is taken
    /// as the tail of the chain.
    /// </summary>
    public Guid GetLastRoomID()
    {
        List<Guid> roomIds = GetRoomIDs();
        foreach (Guid roomId in roomIds)
        {
            IRoomProps room = _mediaManager.GetEnrichment(roomId) as IRoomProps;
            if (Guid.Empty == room.NextRoomID)
            {
                return roomId;
            }
        }
        return Guid.Empty;
    }

    /// <summary>
    /// Relinks the chain so RoomToMove sits just before WhereToInsert: it first joins the moved
    /// room's old neighbours to each other, then links it between the target's previous room and
    /// the target. Example: with A-B-C, moving C before A sets B.Next to empty, C.Next to A, C.Prev
    /// to A's old empty Prev and A.Prev to C, giving C-A-B. Unknown IDs leave the chain untouched.
    /// </summary>
    public bool MoveRoomBeforeOther(Guid RoomToMove, Guid WhereToInsert)
    {
        bool res = false;
        IRoomProps roomToMove = _mediaManager.GetEnrichment(RoomToMove) as IRoomProps;
        IRoomProps whereToInsert = _mediaManager.GetEnrichment(WhereToInsert) as IRoomProps;
        if (null != roomToMove && null != whereToInsert)
        {
            // Inform the previous of the new next
            IRoomProps prevOfMoved = _mediaManager.GetEnrichment(roomToMove.PreviousRoomID) as IRoomProps;
            // Either old neighbour may be absent at an end of the chain; the null checks below
            // skip it.
            IRoomProps nextOfMoved = _mediaManager.GetEnrichment(roomToMove.NextRoomID) as IRoomProps;
            if (null != prevOfMoved)
            {
                prevOfMoved.NextRoomID = roomToMove.NextRoomID;
            }

            if (null != nextOfMoved)
            {
                nextOfMoved.PreviousRoomID = roomToMove.PreviousRoomID;
            }

            // When the moved room directly follows the target, the target's next link has to skip
            // over it, because the moved room is about to be placed in front of the target.
            if (RoomToMove == whereToInsert.NextRoomID)
            {
                // Inform the to be next of the previous
                whereToInsert.NextRoomID = roomToMove.NextRoomID;
            }

            // Insert it at the new position
            roomToMove.NextRoomID = WhereToInsert;
            // Takes over the target's old previous link before the next step overwrites it, so the
            // order of these assignments matters.
            roomToMove.PreviousRoomID = whereToInsert.PreviousRoomID;

            // Inform the previous
            whereToInsert.PreviousRoomID = RoomToMove;

            // Inform the previous
            if (roomToMove.PreviousRoomID != Guid.Empty)
            {
                // The room now before the moved one must point forward to it; at the head of the
                // chain there is no such room.
                IRoomProps newPrevOfMoved = _mediaManager.GetEnrichment(roomToMove.PreviousRoomID) as IRoomProps;
                newPrevOfMoved.NextRoomID = RoomToMove;
            }
        }
        return res;
    }

    /// <summary>
    /// Counterpart of MoveRoomBeforeOther that places RoomToMove just after WhereToInsert. Example:
    /// with A-B-C, moving A after C sets B.Prev to empty, A.Prev to C, A.Next to C's old empty Next
    /// and C.Next to A, giving B-C-A.
    /// </summary>
    public bool MoveRoomAfterOther(Guid RoomToMove, Guid WhereToInsert)
    {
        bool res = false;
        IRoomProps roomToMove = _mediaManager.GetEnrichment(RoomToMove) as IRoomProps;
        IRoomProps whereToInsert = _mediaManager.GetEnrichment(WhereToInsert) as IRoomProps;
        if (null != roomToMove && null != whereToInsert)
        {
            // Inform the previous of the new next
            IRoomProps prevOfMoved = _mediaManager.GetEnrichment(roomToMove.PreviousRoomID) as IRoomProps;
            IRoomProps nextOfMoved = _mediaManager.GetEnrichment(roomToMove.NextRoomID) as IRoomProps;
            if (null != prevOfMoved)
            {
                prevOfMoved.NextRoomID = roomToMove.NextRoomID;
            }

            if (null != nextOfMoved)
            {
                nextOfMoved.PreviousRoomID = roomToMove.PreviousRoomID;
            }

            // When the moved room directly precedes the target, the target's previous link has to
            // skip over it.
            if (RoomToMove == whereToInsert.PreviousRoomID)
            {
                // Inform the to be previous of the previous
                whereToInsert.PreviousRoomID = roomToMove.PreviousRoomID;
            }

            // Insert it at the new position
            roomToMove.PreviousRoomID = WhereToInsert;
            // Read before whereToInsert.NextRoomID is overwritten below.
            roomToMove.NextRoomID = whereToInsert.NextRoomID;

            // Inform the next
            whereToInsert.NextRoomID = RoomToMove;

            // Inform the next
            if (roomToMove.NextRoomID != Guid.Empty)
            {
                // The room now after the moved one must point back to it; at the tail of the chain
                // there is none.
                IRoomProps newNextOfMoved = _mediaManager.GetEnrichment(roomToMove.NextRoomID) as IRoomProps;
                newNextOfMoved.PreviousRoomID = RoomToMove;
            }
        }
        return res;
    }

    /// <summary>
    /// Adds a room to the manager and, if it carries no links, appends it after the current last
    /// room. The last room is found before the add, because afterwards the new room, whose
    /// NextRoomID is still empty, could be picked as the tail. A room that already has a link set
    /// keeps its links unchanged, and with no rooms yet the new room stays unlinked as the only
    /// one.
    /// </summary>
    public Guid AddExistingRoom(IRoomProps RoomToAdd, Guid GuidToUse)
    {
        // Always add the new room at the end of the list
        Guid lastRoomID = GetLastRoomID();
        Guid ThisRoomID = _mediaManager.AddEnrichment(RoomToAdd as IEnrichmentProps, GuidToUse);

        // If the room to add doesn't have a position, then set it at the end
        if (RoomToAdd.PreviousRoomID == Guid.Empty && RoomToAdd.NextRoomID == Guid.Empty)
        {
            IRoomProps lastRoom = _mediaManager.GetEnrichment(lastRoomID) as IRoomProps;
            if (null != lastRoom)
            {
                lastRoom.NextRoomID = ThisRoomID;
                RoomToAdd.PreviousRoomID = lastRoomID;
                RoomToAdd.NextRoomID = Guid.Empty;
            } 
        }
        return ThisRoomID;
    }

    /// <summary>
    /// Removes a room in three steps: deletes the connector containers between it and other rooms,
    /// joins its previous and next rooms around it, then drops it from the manager. Returns false
    /// when the ID is not a room or the manager removal fails; in the latter case the
    /// disconnections and the chain splice have already happened.
    /// </summary>
    public bool RemoveRoom(Guid RoomID)
    {
        // Finds the rooms holding a connector that leads into this room; DisconnectRooms then
        // removes containers in both directions.
        List<Guid> ConnectedRooms = GetConnectedRooms(RoomID);
        foreach (Guid connectedRoomId in ConnectedRooms)
        {
            DisconnectRooms(RoomID, connectedRoomId);
        }
        IRoomProps roomToRemove = _mediaManager.GetEnrichment(RoomID) as IRoomProps;
        if (null != roomToRemove)
        {
            IRoomProps prevRoom = _mediaManager.GetEnrichment(roomToRemove.PreviousRoomID) as IRoomProps;
            IRoomProps nextRoom = _mediaManager.GetEnrichment(roomToRemove.NextRoomID) as IRoomProps;

            if (null != prevRoom)
            {
                prevRoom.NextRoomID = roomToRemove.NextRoomID;
            }
            if (null != nextRoom)
            {
                nextRoom.PreviousRoomID = roomToRemove.PreviousRoomID;
            }

            if (_mediaManager.RemoveMedia(RoomID))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps a connector's ID to the room it leads to; Guid.Empty when the ID is not a room
    /// connector.
    /// </summary>
    public Guid GetConnectedRoomId(Guid ConnectorID)
    {
        Guid roomID = Guid.Empty;
        IRoomConnectorProps roomConnector = _mediaManager.GetEnrichment(ConnectorID) as IRoomConnectorProps;
        if (null != roomConnector)
        {
            roomID = roomConnector.ConnectedRoomId;
        }
        return roomID;
    }

    /// <summary>
    /// Scans every room connector in the experience and collects the containing room of each one
    /// that leads to RoomID, so the result lists rooms that have a way into RoomID. A room appears
    /// once per such connector.
    /// </summary>
    public List<Guid> GetConnectedRooms(Guid RoomID)
    {
        List<Guid> ConnectedRooms = new List<Guid>();
        IRoomProps Room = _mediaManager.GetEnrichment(RoomID) as IRoomProps;
        if (null != Room)
        {
            List<Guid> RoomConnectors = EnumerateAllEnrichments(MediaType.RoomConnector);
            foreach (Guid roomConnectorId in RoomConnectors)
            {
                IRoomConnectorProps roomConnector = _mediaManager.GetEnrichment(roomConnectorId) as IRoomConnectorProps;
                if (null != roomConnector)
                {
                    if (RoomID.Equals(roomConnector.ConnectedRoomId))
                    {
                        ConnectedRooms.Add(roomConnector.ContainingRoomId);
                    }
                }
            }
        }
        return ConnectedRooms;
    }

    /// <summary>
    /// Gives a 1-based position by walking PreviousRoomID links back to the head. Example: in
    /// A-B-C, C gives 3 (C, then B, then A with an empty Prev). Guid.Empty gives 0, and an ID that
    /// is not a room gives 1.
    /// </summary>
    public int GetRoomPosition(Guid RoomId)
    {
        if (RoomId == Guid.Empty)
        {
            return 0;
        }
        int res = 1;
        for (IRoomProps room = GetEnrichment(RoomId) as IRoomProps; room != null && room.PreviousRoomID != Guid.Empty; room = GetEnrichment(room.PreviousRoomID) as IRoomProps)
        {
            res++;
        }
        return res;
    }

    public IEnrichmentProps GetEnrichment(Guid EnrichmentID)
    {
        return _mediaManager.GetEnrichment(EnrichmentID);
    }

    public IEnrichmentPlayer GetEnrichmentPlayer(Guid EnrichmentID)
    {
        return _mediaManager.GetEnrichmentPlayer(EnrichmentID);
    }

    public EnrichmentPair<IEnrichmentProps, IEnrichmentPlayer> GetEnrichmentPair(Guid EnrichmentID)
    {
        return _mediaManager.GetEnrichmentPair(EnrichmentID);
    }

    public ExperienceHierarchyManager GetHierarchyManager()
    {
        return HierarchyManager;
    }

    /// <summary>
    /// Scales each sound enrichment from its InitialVolume, not its current Volume, so repeated
    /// calls do not compound. Example: InitialVolume 0.8 with Volume 0.5 gives 0.4 on every call.
    /// Sounds whose type is neither video nor audio keep their volume.
    /// </summary>
    public void SetVolume(float Volume)
    {
        List<Guid> mediaIDs = _mediaManager.EnumerateAllEnrichments(MediaType.All);
        foreach (Guid mediaID in mediaIDs)
        {
            ISoundProps sound = _mediaManager.GetEnrichment(mediaID) as ISoundProps;
            if (null != sound)
            {
                IEnrichmentProps media = GetEnrichment(mediaID);
                if (media.Type == MediaType.Video)
                {
                    MPMPVideoPlayerEnrichment video = media as MPMPVideoPlayerEnrichment;
                    sound.Volume = video.InitialVolume * Volume;
                }
                else if (media.Type == MediaType.Audio)
                {
                    AudioEnrichment audio = media as AudioEnrichment;
                    sound.Volume = audio.InitialVolume * Volume;
                }
            }
        }
    }

    /// <summary>
    /// True when RoomID_2 holds a connector that leads into RoomID_1.
    /// </summary>
    private bool AreRoomsConnected(Guid RoomID_1, Guid RoomID_2)
    {
        List<Guid> ConnectedRooms = GetConnectedRooms(RoomID_1);
        foreach (Guid connectedRoomId in ConnectedRooms)
        {
            if (connectedRoomId.Equals(RoomID_2))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Links two rooms by creating one RoomConnectorEnrichment in each, pointing at the other room
    /// and wrapped in its own ContainerEnrichment. Each connector goes into its container first and
    /// the container into its room second; the containers are then spread around their rooms and
    /// the connectors registered with the SortingManager under their room. Returns false if the
    /// rooms are already connected, either ID is not a room, or an add fails; if the second room
    /// rejects its container, the first room's container is removed again.
    /// </summary>
    public bool ConnectRooms(Guid RoomID_1, Guid RoomID_2, out Guid id_container_in_room1, out Guid id_container_in_room2, bool AutoPath = false)
    {
        // Out IDs are cleared first so the early return for already connected rooms leaves both as
        // Guid.Empty.
        id_container_in_room1 = Guid.Empty;
        id_container_in_room2 = Guid.Empty;

        if (AreRoomsConnected(RoomID_1, RoomID_2))
        {
            return false;
        }
        bool res = false;
        IRoomProps Room_1 = _mediaManager.GetEnrichment(RoomID_1) as IRoomProps;
        IRoomProps Room_2 = _mediaManager.GetEnrichment(RoomID_2) as IRoomProps;
        if (null != Room_1 && null != Room_2)
        {
            RoomConnectorEnrichment room_connector_1 = new RoomConnectorEnrichment();
            RoomConnectorEnrichment room_connector_2 = new RoomConnectorEnrichment();
            room_connector_1.ConnectedRoomId = RoomID_2;
            room_connector_1.ContainingRoomId = RoomID_1;
            room_connector_1.AutoPath = AutoPath;
            room_connector_2.ConnectedRoomId = RoomID_1;
            room_connector_2.ContainingRoomId = RoomID_2;
            room_connector_2.AutoPath = AutoPath;

            ContainerEnrichment container_1 = new ContainerEnrichment();
            ContainerEnrichment container_2 = new ContainerEnrichment();

            Guid room_connector_id_1 = container_1.AddEnrichment(room_connector_1, Guid.Empty);
            if (Guid.Empty != room_connector_id_1)
            {
                IEnrichmentProps room_connector = GetEnrichment(room_connector_id_1);
                if (null != room_connector)
                {
                    // Connectors sit at their container's origin with unit scale; placing them in
                    // the room is done through the container.
                    room_connector.Scale = new Vector3(1f, 1f, 1f);
                    room_connector.Position = new Vector3(0f, 0f, 0f);
                    room_connector.Orientation = new Quaternion(0f, 0f, 0f, 0f);
                }
                Guid room_connector_id_2 = container_2.AddEnrichment(room_connector_2, Guid.Empty);
                if (Guid.Empty != room_connector_id_2)
                {
                    IEnrichmentProps room_connector2 = GetEnrichment(room_connector_id_2);
                    if (null != room_connector2)
                    {
                        room_connector2.Scale = new Vector3(1f, 1f, 1f);
                        room_connector2.Position = new Vector3(0f, 0f, 0f);
                        room_connector2.Orientation = new Quaternion(0f, 0f, 0f, 0f);
                    }
                    id_container_in_room1 = Room_1.AddEnrichment(container_1, Guid.Empty);
                    if (Guid.Empty != id_container_in_room1)
                    {
                        // Rounded positions of the containers the room lists at this point;
                        // positions that round to the same whole-unit coordinates count as the
                        // same spot.
                        List<Vector3> PositionsUsed = new List<Vector3>();
                        // Get all the containers of the room
                        List<Guid> AllContainers_1 = Room_1.EnumerateEnrichments(MediaType.EnrichmentContainer);
                        foreach (Guid ContainerID_1 in AllContainers_1)
                        {
                            IEnrichmentProps Container_1 = GetEnrichment(ContainerID_1);
                            if (null != Container_1)
                            {
                                PositionsUsed.Add(new Vector3(Mathf.Round(Container_1.Position.x), Mathf.Round(Container_1.Position.y), Mathf.Round(Container_1.Position.z)));
                            }
                        }

                        IEnrichmentProps NewContainer_1 = GetEnrichment(id_container_in_room1);
                        if (null != NewContainer_1)
                        {
                            NewContainer_1.Scale = new Vector3(0.001f, 0.001f, 0.001f);
                            // The start point (0, 200, ContainerDistance) is scaled onto the
                            // sphere of radius ContainerDistance; for 500 that is about (0, 185.7,
                            // 464.2).
                            NewContainer_1.Position = new Vector3(0.0f, 200.0f, ContainerDistance);
                            NewContainer_1.Position = NewContainer_1.Position.normalized * ContainerDistance;
                            int i = 0;
                            // Steps the container 20 degrees around the vertical axis until its
                            // rounded position is free. The counter stops it after 19 steps, a
                            // little more than one full turn, keeping the position reached then
                            // even if it is taken.
                            while (PositionsUsed.Contains(new Vector3(Mathf.Round(NewContainer_1.Position.x), Mathf.Round(NewContainer_1.Position.y), Mathf.Round(NewContainer_1.Position.z))))
                            {
                                NewContainer_1.Position = Quaternion.Euler(0.0f, -20.0f, 0.0f) * NewContainer_1.Position;
                                NewContainer_1.Position = NewContainer_1.Position.normalized * ContainerDistance;
                                if (i >= 18)
                                {
                                    break;
                                }
                                i++;
                            }
                            // Faces the container outward from the room's origin, along its own
                            // position vector.
                            NewContainer_1.Orientation = Quaternion.LookRotation(NewContainer_1.Position);
                        }

                        id_container_in_room2 = Room_2.AddEnrichment(container_2, Guid.Empty);
                        if (Guid.Empty == id_container_in_room2)
                        {
                            // Failed to add the container, remove the other one in the first room
                            Room_1.RemoveEnrichment(id_container_in_room1);
                        }
                        else
                        {
                            {
                                // Same placement as for the first room's container, repeated
                                // inside the second room.
                                List<Vector3> PositionsUsed2 = new List<Vector3>();
                                // Get all the containers of the room
                                List<Guid> AllContainers_2 = Room_2.EnumerateEnrichments(MediaType.EnrichmentContainer);
                                foreach (Guid ContainerID_2 in AllContainers_2)
                                {
                                    IEnrichmentProps Container_2 = GetEnrichment(ContainerID_2);
                                    if (null != Container_2)
                                    {
                                        PositionsUsed2.Add(new Vector3(Mathf.Round(Container_2.Position.x), Mathf.Round(Container_2.Position.y), Mathf.Round(Container_2.Position.z)));
                                    }
                                }

                                IEnrichmentProps NewContainer_2 = GetEnrichment(id_container_in_room2);
                                if (null != NewContainer_2)
                                {
                                    NewContainer_2.Scale = new Vector3(0.001f, 0.001f, 0.001f);
                                    NewContainer_2.Position = new Vector3(0.0f, 200.0f, ContainerDistance);
                                    NewContainer_2.Position = NewContainer_2.Position.normalized * ContainerDistance;
                                    int i = 0;
                                    while (PositionsUsed2.Contains(new Vector3(Mathf.Round(NewContainer_2.Position.x), Mathf.Round(NewContainer_2.Position.y), Mathf.Round(NewContainer_2.Position.z))))
                                    {
                                        NewContainer_2.Position = Quaternion.Euler(0.0f, -20.0f, 0.0f) * NewContainer_2.Position;
                                        NewContainer_2.Position = NewContainer_2.Position.normalized * ContainerDistance;
                                        if (i >= 18)
                                        {
                                            break;
                                        }
                                        i++;
                                    }
                                    NewContainer_2.Orientation = Quaternion.LookRotation(NewContainer_2.Position);
                                }
                            }
                            {
                                SortingManagerElement connectorElement1 = new SortingManagerElement
                                {
                                    ElementId = room_connector_id_1,
                                    ParentId = RoomID_1
                                };
                                // Connectors are registered for sorting only once both containers
                                // are placed, each with its own room as parent.
                                Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(connectorElement1, null);
                            }
                            {
                                SortingManagerElement connectorElement2 = new SortingManagerElement
                                {
                                    ElementId = room_connector_id_2,
                                    ParentId = RoomID_2
                                };
                                Singleton<SortingManager>.Instance.AddEnrichmentSortingElement(connectorElement2, null);
                            }
                            res = true;
                        }
                    }
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Deletes every container holding a connector between the two rooms, in either direction,
    /// removing it from the room that contains it. All containers in the experience are scanned, so
    /// several such connectors are all removed. Returns true if at least one container was removed.
    /// </summary>
    public bool DisconnectRooms(Guid RoomID_1, Guid RoomID_2)
    {
        bool res = false;
        IRoomProps Room_1 = _mediaManager.GetEnrichment(RoomID_1) as IRoomProps;
        IRoomProps Room_2 = _mediaManager.GetEnrichment(RoomID_2) as IRoomProps;
        if (null == Room_1 || null == Room_2)
        {
        }
        else
        {
            List<Guid> AllContainers = EnumerateAllEnrichments(MediaType.EnrichmentContainer);
            foreach (Guid ContainerId in AllContainers)
            {
                IContainerProps container = _mediaManager.GetEnrichment(ContainerId) as IContainerProps;
                if (null != container)
                {
                    List<Guid> AllRoomConnectors = container.EnumerateEnrichments(MediaType.RoomConnector);
                    foreach (Guid RoomConnectorId in AllRoomConnectors)
                    {
                        IRoomConnectorProps RoomConnector = _mediaManager.GetEnrichment(RoomConnectorId) as IRoomConnectorProps;
                        if (null != RoomConnector)
                        {
                            if (RoomID_1.Equals(RoomConnector.ConnectedRoomId))
                            {
                                if (RoomID_2.Equals(RoomConnector.ContainingRoomId))
                                {
                                    // The whole container is removed, not just the connector, so
                                    // anything else it holds goes with it.
                                    Room_2.RemoveEnrichment(ContainerId);
                                    res = true;
                                }
                            }
                            else if (RoomID_2.Equals(RoomConnector.ConnectedRoomId) && RoomID_1.Equals(RoomConnector.ContainingRoomId))
                            {
                                Room_1.RemoveEnrichment(ContainerId);
                                res = true;
                            }
                        }
                    }
                }
            }
        }
        return res;
    }

    #endregion Enrichments

    #region Enrichment Management
    /// <summary>
    /// Returns the IDs of all rooms in the experience.
    /// </summary>
    public List<Guid> GetRoomIDs()
    {
        // Guid.Empty as the parent asks the manager for top-level enrichments of type Room.
        return _mediaManager.EnumerateEnrichments(Guid.Empty, MediaType.Room);
    }

    /// <summary>
    /// Adds an enrichment to the given room. Rooms cannot be added to a room.
    /// </summary>
    public Guid AddEnrichmentToRoom(Guid RoomID, IEnrichmentProps Enrichment, Guid GuidToUse)
    {
        Guid EnrichmentID = Guid.Empty;
        // Returns Guid.Empty when the enrichment is a room or RoomID is not a room; otherwise the
        // ID the room returns for the new entry.
        if (Enrichment.Type == MediaType.Room)
            return EnrichmentID;
        IRoomProps Room = _mediaManager.GetEnrichment(RoomID) as IRoomProps;
        if (null != Room)
        {
            EnrichmentID = Room.AddEnrichment(Enrichment, GuidToUse);
        }
        return EnrichmentID;
    }

    public Guid AddEnrichmentToContainer(Guid ContainerID, IEnrichmentProps Enrichment, Guid GuidToUse, double StartOffset = 0)
    {
        Guid EnrichmentID = Guid.Empty;
        // Containers and rooms cannot be put into a container through this method; Guid.Empty is
        // returned for them or when ContainerID is not a container.
        if (Enrichment.Type == MediaType.EnrichmentContainer || Enrichment.Type == MediaType.Room)
            return EnrichmentID;
        IContainerProps Container = _mediaManager.GetEnrichment(ContainerID) as IContainerProps;
        if (null != Container)
        {
            EnrichmentID = Container.AddEnrichment(Enrichment, GuidToUse);
        }
        return EnrichmentID;
    }

    public bool RemoveEnrichment(Guid RoomID, Guid MediaID)
    {
        bool res = false;
        // Removes only through the given room; false when RoomID is not a room or the room reports
        // failure.
        IRoomProps Room = _mediaManager.GetEnrichment(RoomID) as IRoomProps;
        if (null != Room)
        {
            res = Room.RemoveEnrichment(MediaID);
        }
        return res;
    }

    public List<Guid> EnumerateEnrichments(Guid Parent, MediaType EnrichmentMediaType = MediaType.All)
    {
        // Lists enrichments under Parent filtered by type, whereas EnumerateAllEnrichments takes
        // no parent.
        return _mediaManager.EnumerateEnrichments(Parent, EnrichmentMediaType);
    }

    public List<Guid> EnumerateAllEnrichments(MediaType EnrichmentMediaType = MediaType.All)
    {
        return _mediaManager.EnumerateAllEnrichments(EnrichmentMediaType);
    }

    #endregion Enrichment Management

    #region Playback Controls

    /// <summary>
    /// See MediaEnrichment.Load()
    /// </summary>
    public void Load(Guid RoomID)
    {
        // Each playback call forwards to the room's IRoom player and does nothing when the ID has
        // no such player.
        IRoom roomPlayer = _mediaManager.GetEnrichmentPlayer(RoomID) as IRoom;
        if (null != roomPlayer)
        {
            roomPlayer.Load();
        }
    }

    /// <summary>
    /// See MediaEnrichment.Play()
    /// </summary>
    public void Play(Guid RoomID)
    {
        IRoom roomPlayer = _mediaManager.GetEnrichmentPlayer(RoomID) as IRoom;
        if (null != roomPlayer)
        {
            roomPlayer.Play();
        }
    }

    /// <summary>
    /// See MediaEnrichment.Pause()
    /// </summary>
    public void Pause(Guid RoomID)
    {
        IRoom roomPlayer = _mediaManager.GetEnrichmentPlayer(RoomID) as IRoom;
        if (null != roomPlayer)
        {
            roomPlayer.Pause();
        }
    }

    /// <summary>
    /// See MediaEnrichment.Stop()
    /// </summary>
    public void Stop(Guid RoomID)
    {
        IRoom roomPlayer = _mediaManager.GetEnrichmentPlayer(RoomID) as IRoom;
        if (null != roomPlayer)
        {
            roomPlayer.Stop();
        }
    }

    /// <summary>
    /// See MediaEnrichment.Seek()
    /// </summary>
    public void Seek(Guid RoomID, double Position, PlayMachine.PlayState actionToBeExecutedAfter = PlayMachine.PlayState.Undefined)
    {
        IRoom roomPlayer = _mediaManager.GetEnrichmentPlayer(RoomID) as IRoom;
        if (null != roomPlayer)
        {
            // actionToBeExecutedAfter is handed to the player unchanged; Undefined is its default.
            roomPlayer.Seek(Position, actionToBeExecutedAfter);
        }
        
    }

    #endregion Playback Management

    #region Template Management

    public GameObject GetTemplate(string TemplateID)
    {
        // Returns null for an empty ID or an unregistered name; keys are the template GameObject
        // names, not the keys passed to SetTemplateList.
        if (_templates.Count == 0 || string.IsNullOrEmpty(TemplateID) || !_templates.ContainsKey(TemplateID))
        {
            return null;
        }
        GameObject TemplateGameObject = null;
        _templates.TryGetValue(TemplateID, out TemplateGameObject);
        return TemplateGameObject;
    }

    public void SetTemplateList(Dictionary<string, GameObject> Templates)
    {
        // Replaces all templates, re-keyed by each GameObject's name; two templates with the same
        // name make Dictionary.Add throw an ArgumentException, leaving the list partly filled.
        _templates.Clear();
        foreach (GameObject template in Templates.Values)
        {
            _templates.Add(template.name, template);
        }
    }

    public void SetListForLoadedRooms(ref List<Guid> loadedRoomIds)
    {
        // Stores the caller's list itself, so room IDs that ReadXml adds are visible to the caller
        // and Clear stops those rooms.
        _loadedRoomIds = loadedRoomIds;
    }

    public void ResetListForLoadedRooms()
    {
        _loadedRoomIds = null;
    }
    #endregion Template Management

    #endregion Public Methods

    #region Overrides

    #region IXmlSerializable
    public XmlSchema GetSchema()
    {
        // No schema needed
        return (null);
    }

    public void ReadXml(XmlReader reader)
    {
        // Walks the whole document and keeps two things: each room element's id attribute,
        // appended to the list from SetListForLoadedRooms, and the background_audio text. Other
        // elements are passed over.
        while (reader.Read())
        {
            // Check for the start tag
            if (reader.IsStartElement())
            {
                // Self-closing elements are skipped unless they carry attributes, which lets a
                // room element holding only an id attribute through.
                if ((!reader.IsEmptyElement) || (reader.AttributeCount > 0))
                {
                    // Get the element type
                    switch (reader.Name)
                    {
                        case "room":
                            // The Guid constructor throws if the id attribute is missing or
                            // malformed, which stops the read.
                            Guid roomId = new Guid(reader["id"]);
                            if (null != _loadedRoomIds)
                            {
                                _loadedRoomIds.Add(roomId);
                            }
                            break;
                        case "background_audio":
                            // Moves onto the element's text node so reader.Value holds the GUID
                            // string WriteXml wrote.
                            reader.Read();
                            _backgroundAudioID = new Guid(reader.Value);
                            break;
                    }
                }
            }
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        // Writes one empty room element per room with its id in hyphenated "D" form, then a
        // background_audio element only when a track is set.
        foreach (Guid RoomId in ContainedRooms)
        {
            writer.WriteStartElement("room");
            writer.WriteAttributeString("id", RoomId.ToString("D"));
            writer.WriteEndElement();
        }
        Guid backgroundAudioId = GetBackgroundAudioID();
        if (backgroundAudioId != Guid.Empty)
        {
            writer.WriteElementString("background_audio", backgroundAudioId.ToString("D"));
        }
    }

    #endregion IXmlSerializable
    #endregion Overrides
}
