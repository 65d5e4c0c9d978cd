/*
 * Drives the world-edit screen, which shows the rooms of the loaded Experience as a strip of at
 * most six room controls with paging, add, delete, reorder and connect actions. Rooms are chained
 * through NextRoomID/PreviousRoomID in their IRoomProps, and the visible window is defined by
 * FirstVisibleRoomId, whose setter persists each value into the Experience. Most actions change
 * the Experience or the window state and then call ShowRoomButtons, which hides all room controls,
 * shows the window again and rebuilds the layout. Connect mode takes the active room and its
 * connected rooms out of the strip's layout. Entering a room, deleting one and leaving all end
 * connect mode first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldSceneManager : MonoBehaviour
{
    /// <summary>
    /// Looked up once in Start. Rooms whose enrichment is IRoomProps are queued on it, and
    /// cubemapping is started when the queue is non-empty and the manager is not running.
    /// </summary>
    private CubemappingQueueManager _cubemappingQueueManager;
    /// <summary>
    /// Every assignment, even of an unchanged or Empty value, is saved straight to the Experience,
    /// so Start can restore the window start when the scene is entered again.
    /// </summary>
    private System.Guid FirstVisibleRoomId
    {
        get { return _firstVisibleRoomId; }
        set { _firstVisibleRoomId = value; Singleton<Experience>.Instance.SaveFirstVisibleRoomInWorldEdit(_firstVisibleRoomId); }
    }
    /// <summary>
    /// Window width: ShowRoomButtons resets at most this many unconnected rooms into view per call,
    /// and with this many rooms or fewer the window is pinned to the first room.
    /// </summary>
    private const int _numOfRoomsToShow = 6;

    private System.Guid _firstVisibleRoomId = System.Guid.Empty;
    /// <summary>
    /// Window start saved when connect mode is turned on, and restored when the same toggle turns
    /// it off.
    /// </summary>
    private System.Guid _lastFirstVisibleRoomId = System.Guid.Empty;
    /// <summary>
    /// Last room drawn by the normal (non-connect) window; FileBrowser_OnMediaSubmitLastRoom
    /// inserts new rooms after it.
    /// </summary>
    private System.Guid _lastVisibleRoomId = System.Guid.Empty;
    /// <summary>
    /// Room that follows the last one visited by the ShowRoomButtons loop; Empty means the window
    /// already reaches the end of the chain, and then OnRight does nothing.
    /// </summary>
    private System.Guid _nextRoomId = System.Guid.Empty;
    private bool _isConnectModeActive = false;
    /// <summary>
    /// Last room activated through its control. It is not cleared on deactivation because
    /// OnActivateRoom ignores Empty, so connect actions keep using it.
    /// </summary>
    private System.Guid _activeRoomId = System.Guid.Empty;
    /// <summary>
    /// Props of every room whose control was created, keyed by id. Paging and ShowRoomButtons index
    /// it with linked ids, and the indexer throws if a linked room has no entry.
    /// </summary>
    private Dictionary<System.Guid, IRoomProps> _rooms = new Dictionary<System.Guid, IRoomProps>();

    /// <summary>
    /// Active room plus the rooms connected to it. It is filled only in connect mode, and paging
    /// steps past these ids.
    /// </summary>
    private List<System.Guid> _currentConnectedRooms = new List<System.Guid>();

    private void Start()
    {
        _cubemappingQueueManager = FindObjectOfType<CubemappingQueueManager>();
        // If the experience has a single read-only room, the editor is bypassed and that room is
        // opened directly (else branch).
        if (!SkipWorldEdit())
        {
            FirstVisibleRoomId = Singleton<Experience>.Instance.GetLastFirstVisibleRoomInWorldEdit();       //render the last saved last first visible ID from experience if available
            // This must run before the _rooms.Count check below, because it is what fills _rooms.
            InitRoomButtons();
            Singleton<ControllerManager>.Instance.HideAllElements();
            string headline = Singleton<LocalizationManager>.Instance.GetString("WorldEdit_COMMON_USECASE_INFO_HEADER", "");
            // The headline is the localized format string with the experience file name, without
            // its extension, as the format argument.
            headline = string.Format(Singleton<LocalizationManager>.Instance.GetString("WorldEdit_COMMON_USECASE_INFO_HEADER", ""), System.IO.Path.GetFileNameWithoutExtension(Singleton<Experience>.Instance.FilePath));
            Singleton<ControllerManager>.Instance.DestroyAllElementsOfType(ControllerItem.ItemType.RoomEdit);
            Singleton<ControllerManager>.Instance.SetHeadline(headline, Singleton<LocalizationManager>.Instance.GetString("WorldEdit_COMMON_USECASE_INFO_TEXT", ""));
            Singleton<ControllerManager>.Instance.SetPosition(ControllerManager.GetDefaultControllerPosition_World());
            Singleton<ControllerManager>.Instance.AddButton("WorldEdit_CT_Back", "Back", OnBack);
            // With rooms, the window is drawn and every room is queued for cubemapping; with none,
            // only an add-room button is offered.
            if (_rooms.Count > 0)
            {
                ShowRoomButtons();
                if (_cubemappingQueueManager != null)
                {
                    List<System.Guid> roomIDs = Singleton<Experience>.Instance.GetRoomIDs();
                    if (roomIDs.Count > 0)
                    {
                        foreach (var id in roomIDs)
                        {
                            IRoomProps roomProps = Singleton<Experience>.Instance.GetEnrichment(id) as IRoomProps;
                            if (roomProps != null)
                            {
                                _cubemappingQueueManager.AddRoomToList(id, roomProps);
                            }
                        }
                    }
                    // Cubemapping starts only if something was queued and the manager is not
                    // already running.
                    if (_cubemappingQueueManager.Count > 0)
                    {
                        if (!_cubemappingQueueManager.Running)
                        {
                            _cubemappingQueueManager.StartCubemapping();
                        }
                    }

                }
            }
            else
            {
                Singleton<ControllerManager>.Instance.AddButton("WorldEdit_CT_AddRoom", "SubRoomAdd", OnBtnAddRoom);
                Singleton<ControllerManager>.Instance.RebuildLineLayout("WorldEdit_CT_AddRoom", true);
            }
            Singleton<UATracker>.Instance.Track_Project_Start();
        }
        else
        {
            List<System.Guid> roomIDs = Singleton<Experience>.Instance.GetRoomIDs();
            if (roomIDs.Count > 0)
            {
                // The bypass opens the first id that GetRoomIDs returns.
                EnterRoom(roomIDs[0]);
            }
        }
    }

    /// <summary>
    /// Returns true only when the experience has exactly one room whose enrichment is IRoomProps
    /// with ReadOnly set. Zero rooms, several rooms, or a writable room keep world edit.
    /// </summary>
    private bool SkipWorldEdit()
    {
        if (Singleton<Experience>.Instance.GetRoomIDs().Count == 1)
        {
            foreach (var id in Singleton<Experience>.Instance.GetRoomIDs())
            {
                IRoomProps roomProps = Singleton<Experience>.Instance.GetEnrichment(id) as IRoomProps;
                if (roomProps != null)
                {
                    if (roomProps.ReadOnly)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds _rooms from scratch from the Experience's room ids; a room whose control could not
    /// be added is left out.
    /// </summary>
    private void InitRoomButtons()
    {
        _rooms.Clear();
        foreach (System.Guid roomid in Singleton<Experience>.Instance.GetRoomIDs())
        {
            InitRoomButton(roomid);
        }
    }

    /// <summary>
    /// Creates one room control whose callbacks are all bound to this room id, and records the
    /// room's props in _rooms only if the control was created.
    /// </summary>
    private void InitRoomButton(System.Guid roomid)
    {
        ControllerManager.RoomControlCallback callbacks = new ControllerManager.RoomControlCallback();

        var staticActRoomId = roomid;

        callbacks.onSubEditClick = (() => { this.EnterRoom(staticActRoomId); });
        callbacks.onMoved = (() => { this.OnMoved(staticActRoomId); });
        callbacks.onSubConnectorClick = (() => { this.OnConnectClicked(staticActRoomId); });
        callbacks.onSubRemoveClick = (() => { this.DeleteRoom(staticActRoomId); });
        callbacks.onSubAddRoomClick = OnBtnAddRoom;
        callbacks.onActivated = (() => { this.OnActivateRoom(staticActRoomId); });
        // Deactivation passes Empty, which OnActivateRoom ignores, so the last active room stays
        // set.
        callbacks.onDeactivated = (() => { this.OnActivateRoom(System.Guid.Empty); });
        callbacks.onConnect = (() => { this.OnConnect(staticActRoomId); });
        callbacks.onDisconnect = (() => { this.OnDisconnect(staticActRoomId); });

        // _rooms.Add throws if the id is already present; InitRoomButtons clears _rooms before
        // calling this for each room.
        if (Singleton<ControllerManager>.Instance.AddRoomControl(roomid.ToString(), roomid, callbacks) != null)
        {
            _rooms.Add(roomid, Singleton<Experience>.Instance.GetEnrichment(roomid) as IRoomProps);
        }
    }

    /// <summary>
    /// Redraws the strip. It hides every room control and the left, right and add buttons, then
    /// resets into view up to six rooms, starting at FirstVisibleRoomId and following NextRoomID
    /// links. Finally it rebuilds the layout anchored at the window start.
    /// </summary>
    private void ShowRoomButtons()
    {
        // With six or fewer rooms everything fits, so the window restarts at the first room; five
        // rooms, for example, are always shown from room one whatever the saved start was.
        if (FirstVisibleRoomId == System.Guid.Empty || _rooms.Count <= _numOfRoomsToShow)
        {
            FirstVisibleRoomId = Singleton<Experience>.Instance.GetFirstRoomID();       //initialize last first visible as well, if not available (mostly at app start)
        }

        Singleton<ControllerManager>.Instance.HideElement("WorldEdit_CT_AddRoom");
        Singleton<ControllerManager>.Instance.HideElement("BTN_LEFT");
        Singleton<ControllerManager>.Instance.HideElement("BTN_RIGHT");
        Singleton<ControllerManager>.Instance.HideAllElementsOfType(ControllerItem.ItemType.Room);

        // With no rooms left, for example after deleting the last one, only the add-room button is
        // shown.
        if (Singleton<Experience>.Instance.GetRoomIDs().Count == 0)
        {
            Singleton<ControllerManager>.Instance.AddButton("WorldEdit_CT_AddRoom", "SubRoomAdd", OnBtnAddRoom);
            Singleton<ControllerManager>.Instance.RebuildLineLayout("WorldEdit_CT_AddRoom", true);
            return;
        }

        var leftControl = Singleton<ControllerManager>.Instance.AddButton("BTN_LEFT", "Left", OnLeft);
        if(leftControl != null)
        {
            InputItem leftInput = leftControl.GetComponent<InputItem>();
            if (leftInput)
            {
                leftInput.VRAutoFire = true;
            }
        }

        // Reset on every redraw. It stays empty outside connect mode, so paging there steps past
        // nothing.
        _currentConnectedRooms.Clear();

        if (_isConnectModeActive)
        {
            // The active room is appended to the connected list, so it is also shown outside the
            // strip and skipped while paging.
            _currentConnectedRooms = Singleton<Experience>.Instance.GetConnectedRooms(_activeRoomId);

            _currentConnectedRooms.Add(_activeRoomId);
            foreach (System.Guid connectedID in _currentConnectedRooms)
            {
                // Connected rooms and the active room are shown but ignored by the line layout, so
                // the strip below counts only the other rooms.
                ControllerItem roomControl = Singleton<ControllerManager>.Instance.ResetItem(connectedID.ToString());
                if (roomControl) 
                {
                    roomControl.IgnoreForLayout = true;
                }
            }

            var actID = FirstVisibleRoomId;
            // A connected room cannot open the strip, so the start is cleared and the walk
            // restarts from the first room; the loop then sets the start to the first unconnected
            // room it meets.
            if (_currentConnectedRooms.Contains(FirstVisibleRoomId))
            {
                FirstVisibleRoomId = System.Guid.Empty;
                actID = Singleton<Experience>.Instance.GetFirstRoomID();
            }
            // i grows only for unconnected rooms, so connected rooms do not use up the six slots.
            // Example: chain A(connected), B, C with the window at A shows B and C and sets the
            // start to B.
            for (int i = 1; actID != System.Guid.Empty && i <= _numOfRoomsToShow;)
            {
                if (!_currentConnectedRooms.Contains(actID))
                {
                    Singleton<ControllerManager>.Instance.ResetItem(actID.ToString());
                    if (FirstVisibleRoomId == System.Guid.Empty)
                    {
                        FirstVisibleRoomId = actID;
                    }
                    ++i;
                }
                // The walk also passes through connected rooms so it can step over them; each step
                // reads the next link from _rooms.
                _nextRoomId = _rooms[actID].NextRoomID;
                actID = _nextRoomId;
            }

            Singleton<ControllerManager>.Instance.AddButton("BTN_RIGHT", "Right", OnRight);
        }
        else
        {
            // Normal mode shows the next six rooms in link order, or fewer at the end of the
            // chain. _lastVisibleRoomId ends on the last room drawn, and _nextRoomId ends on the
            // room after it (Empty at the end).
            var actID = FirstVisibleRoomId;
            for (int i = 1; actID != System.Guid.Empty && i <= _numOfRoomsToShow; ++i)
            {
                Singleton<ControllerManager>.Instance.ResetItem(actID.ToString());
                _nextRoomId = _rooms[actID].NextRoomID;
                _lastVisibleRoomId = actID;
                actID = _nextRoomId;
            }


            var rightControl = Singleton<ControllerManager>.Instance.AddButton("BTN_RIGHT", "Right", OnRight);
            if (rightControl != null)
            {
                InputItem rightInput = rightControl.GetComponent<InputItem>();
                if (rightInput)
                {
                    rightInput.VRAutoFire = true;
                }
            }

            // In normal mode the add button inserts after the last visible room rather than after
            // the active room.
            Singleton<ControllerManager>.Instance.AddButton("WorldEdit_CT_AddRoom", "SubRoomAdd", OnBtnAddLastVisibleRoom);
        }

        // The layout is anchored on the window's first room.
        Singleton<ControllerManager>.Instance.RebuildLineLayout(FirstVisibleRoomId.ToString(), true);
    }
    /// <summary>
    /// Toggles connect mode for the clicked room, moves the controller offset, saves or restores
    /// the window start, switches the controls' modes and redraws.
    /// </summary>
    private void OnConnectClicked(System.Guid roomID)
    {
        _isConnectModeActive = !_isConnectModeActive;
        if (_isConnectModeActive)
        {
            Singleton<ControllerManager>.Instance.OffsetY = -250.0f;
            // The window start is remembered, so turning connect mode off returns to the same
            // view.
            _lastFirstVisibleRoomId = FirstVisibleRoomId;
            // The clicked room leaves the strip in connect mode, so if it opened the window the
            // window pages one room right. OnRight does nothing if the window already reaches the
            // end.
            if (FirstVisibleRoomId == roomID)
            {
                OnRight();
            }
        }
        else
        {
            Singleton<ControllerManager>.Instance.OffsetY = 0.0f;
            FirstVisibleRoomId = _lastFirstVisibleRoomId;
        }
        SwitchConnectMode(_isConnectModeActive, roomID);
        // ShowRoomButtons groups rooms around _activeRoomId, not around roomID.
        ShowRoomButtons();
        Singleton<ControllerManager>.Instance.RebuildLineLayout(FirstVisibleRoomId.ToString(), false);
    }

    /// <summary>
    /// Puts the clicked room's control and every other room control into or out of connect mode.
    /// Each other control is also told whether its room is currently connected to roomID.
    /// </summary>
    private void SwitchConnectMode(bool Activate, System.Guid roomID)
    {
        RoomControl control = Singleton<ControllerManager>.Instance.GetItem(roomID.ToString()) as RoomControl;
        if (control != null)
        {
            control.SwitchConnectMode(Activate, roomID, true);
        }
        List<ControllerItem> rooms = Singleton<ControllerManager>.Instance.GetItemsOfType(ControllerItem.ItemType.Room);
        List<System.Guid> connectedRooms = Singleton<Experience>.Instance.GetConnectedRooms(roomID);
        foreach (ControllerItem roomItem in rooms)
        {
            RoomControl rCtrl = roomItem as RoomControl;
            // The clicked room's own control was switched above, so it is excluded here; rCtrl.Id
            // is parsed back into a Guid to test for a connection.
            if (rCtrl != null && rCtrl.Id != control.Id)
            {
                rCtrl.SwitchConnectMode(Activate, roomID, connectedRooms.Contains(new System.Guid(rCtrl.Id)));
            }
        }
    }

    private void OnClickDummy()
    {
    }
    /// <summary>
    /// Empty is ignored, so deactivating a control never clears _activeRoomId.
    /// </summary>
    private void OnActivateRoom(System.Guid roomID)
    {
        if (_activeRoomId != roomID && roomID != System.Guid.Empty)
        {
            _activeRoomId = roomID;
        }
    }
    /// <summary>
    /// Links roomID with the active room in the Experience, marks the controls again relative to
    /// the active room and redraws. Nothing happens until some room has been activated.
    /// </summary>
    private void OnConnect(System.Guid roomID)
    {
        if (_activeRoomId != System.Guid.Empty)
        {
            Singleton<UATracker>.Instance.Track_Project_ConnectRooms();

            System.Guid firstRoomid;
            System.Guid secondRoomid;
            Singleton<Experience>.Instance.ConnectRooms(roomID, _activeRoomId, out firstRoomid, out secondRoomid, false);

            SwitchConnectMode(true, _activeRoomId);
            ShowRoomButtons();

            Singleton<ControllerManager>.Instance.RebuildLineLayout(FirstVisibleRoomId.ToString(), false);
        }
    }

    /// <summary>
    /// Unlinks roomID from the active room, marks the controls again and redraws; it requires an
    /// active room just as OnConnect does.
    /// </summary>
    private void OnDisconnect(System.Guid roomID)
    {
        if (_activeRoomId != System.Guid.Empty)
        {
            Singleton<Experience>.Instance.DisconnectRooms(roomID, _activeRoomId);
            SwitchConnectMode(true, _activeRoomId);

            // The disconnected room returns to the strip. If its position comes before the current
            // window start, the window starts at it so that it stays visible.
            if (Singleton<Experience>.Instance.GetRoomPosition(roomID) < Singleton<Experience>.Instance.GetRoomPosition(FirstVisibleRoomId))
            {
                FirstVisibleRoomId = roomID;
            }
            ShowRoomButtons();
            Singleton<ControllerManager>.Instance.RebuildLineLayout(FirstVisibleRoomId.ToString(), false);
        }
    }

    /// <summary>
    /// Handles a dragged room control. BringItemBackInLine returns the id of the room the control
    /// landed beside and sets nextNeighbour. A real move reorders the rooms in the Experience and
    /// shifts the window start so the view stays stable.
    /// </summary>
    private void OnMoved(System.Guid roomID)
    {
        bool nextNeighbour = false;
        // When nextNeighbour is true the room goes after targetRoomId (OrderRoomNextTo); when it
        // is false the room goes before it (OrderRoomBefore).
        var targetRoomId = new System.Guid(Singleton<ControllerManager>.Instance.BringItemBackInLine(roomID.ToString(), ref nextNeighbour));


        // Getting the room's own id back means it was dropped in its old place, so only the layout
        // is rebuilt.
        if (targetRoomId != roomID)
        {
            Singleton<UATracker>.Instance.Track_Project_ReorderRooms();
            var roomProps = Singleton<Experience>.Instance.GetEnrichment(roomID) as IRoomProps;

            if (roomProps != null)
            {
                // No reorder is done when the room already directly follows the target.
                if (nextNeighbour && roomProps.PreviousRoomID != targetRoomId)
                {
                    if (FirstVisibleRoomId == roomID && roomProps.NextRoomID != System.Guid.Empty)
                    {
                        FirstVisibleRoomId = roomProps.NextRoomID;  //if active moved to far right, then visible space moved to left 
                    }
                    OrderRoomNextTo(roomID, targetRoomId);
                }
                else if (!nextNeighbour && roomProps.NextRoomID != targetRoomId)
                {
                    if (FirstVisibleRoomId == roomID)
                    {
                        if (roomProps.NextRoomID != System.Guid.Empty)
                        {
                            FirstVisibleRoomId = roomProps.NextRoomID;       //if active moved to far left, then visible space moved to right
                        }
                    }
                    else if (targetRoomId == FirstVisibleRoomId)
                    {
                        // The room was dropped in front of the window's first room, so the moved
                        // room now opens the window.
                        FirstVisibleRoomId = roomID;
                    }
                    OrderRoomBefore(roomID, targetRoomId);
                }
            }
        }


        Singleton<ControllerManager>.Instance.RebuildLineLayout(FirstVisibleRoomId.ToString(), true);
    }


    /// <summary>
    /// Ends connect mode first, which resets the controller offset and the control modes. It then
    /// hands the room id to EditSceneManager before the Edit scene is loaded.
    /// </summary>
    private void EnterRoom(System.Guid roomID)
    {
        Singleton<UATracker>.Instance.Track_Project_EnterRoom();
        if (_isConnectModeActive)
        {
            _isConnectModeActive = false;
            Singleton<ControllerManager>.Instance.OffsetY = 0.0f;
            SwitchConnectMode(_isConnectModeActive, _activeRoomId);
        }
        Singleton<EditSceneManager>.Instance.CurrentRoomID = roomID;

        SceneManager.LoadScene("Edit");
    }

    /// <summary>
    /// Ends connect mode, removes the room from the Experience and from _rooms, picks a new window
    /// start and active room, tidies the hierarchy and redraws.
    /// </summary>
    private void DeleteRoom(System.Guid roomID)
    {
        Singleton<UATracker>.Instance.Track_Project_RemoveRoom();
        if (_isConnectModeActive)
        {
            _isConnectModeActive = false;
            Singleton<ControllerManager>.Instance.OffsetY = 0.0f;
            SwitchConnectMode(_isConnectModeActive, _activeRoomId);
        }
        // The successor is read before the room is removed from the Experience.
        if (FirstVisibleRoomId == roomID)
        {
            FirstVisibleRoomId = (Singleton<Experience>.Instance.GetEnrichment(roomID) as IRoomProps).NextRoomID;
        }
        Singleton<Experience>.Instance.RemoveRoom(roomID);
        _rooms.Remove(roomID);
        // With six or fewer rooms left, or with no valid start, the window and the active room
        // reset to the first room; for example, deleting one of seven rooms leaves six, and all of
        // them are shown.
        if (FirstVisibleRoomId == roomID 
            || FirstVisibleRoomId == System.Guid.Empty
            || _rooms.Count <= _numOfRoomsToShow)
        {
            FirstVisibleRoomId = Singleton<Experience>.Instance.GetFirstRoomID();
            _activeRoomId = FirstVisibleRoomId;
        }
        else if (_rooms.Count > _numOfRoomsToShow)
        {
            // Otherwise the window starts at the predecessor of the start last saved by the
            // FirstVisibleRoomId setter. If that predecessor is Empty, ShowRoomButtons falls back
            // to the first room.
            FirstVisibleRoomId = (Singleton<Experience>.Instance.GetEnrichment(Singleton<Experience>.Instance.GetLastFirstVisibleRoomInWorldEdit()) as IRoomProps).PreviousRoomID;
        }

        Singleton<Experience>.Instance.HierarchyManager.TidyUpHierarchy();
        ShowRoomButtons();
    }
    /// <summary>
    /// Turns connect mode off, clears the loaded Experience and returns to the welcome scene.
    /// </summary>
    private void LeaveWorldEdit()
    {
        if (_isConnectModeActive)
        {
            _isConnectModeActive = false;
            Singleton<ControllerManager>.Instance.OffsetY = 0.0f;
            SwitchConnectMode(_isConnectModeActive, _activeRoomId);
        }
        Singleton<Experience>.Instance.Clear();
        LevelManager.LoadWelcomeScene();
    }
    private void OnExperienceSaved(bool success, string path)
    {
        // The editor is left only after a successful save of the file that is currently open.
        if (success && Singleton<Experience>.Instance.FilePath == path)
        {
            LeaveWorldEdit();
        }
    }
    private void OnBack()
    {
        // check if there are any differences, if not just leave
        Singleton<UATracker>.Instance.Track_Project_End();
        bool save = false;
        Singleton<Experience>.Instance.HierarchyManager.TidyUpHierarchy();
        // The listeners are replaced so that, after the save, only OnExperienceSaved reacts and
        // leaves the editor.
        Singleton<ExperienceManager>.Instance.OnSaved.RemoveAllListeners();
        Singleton<ExperienceManager>.Instance.OnSaved.AddListener(OnExperienceSaved);
        string path = Singleton<Experience>.Instance.FilePath;
        // An experience with a path is compared with its saved archive: enrichment count, new,
        // removed and changed ids, metadata and hierarchy. A save starts only if any of these
        // differs; without a path there is nothing to compare, so a save always starts.
        if (!string.IsNullOrEmpty(path))
        {
            ExperienceSourceMemory currentEnrichmentSource = new ExperienceSourceMemory();
            ExperienceSourceTar originalSource = new ExperienceSourceTar();
            currentEnrichmentSource.Init(Singleton<Experience>.Instance);
            originalSource.Init(path);

            Dictionary<System.Guid, string> currentData = currentEnrichmentSource.GetEnrichmentRawData();
            Dictionary<System.Guid, string> originalData = originalSource.GetEnrichmentRawData();

            if (currentData.Count == originalData.Count &&
                ExperienceSourceTest.GetNewEnrichmentIds(currentData, originalData).Count == 0 &&
                ExperienceSourceTest.GetRemovedEnrichmentIDs(currentData, originalData).Count == 0 &&
                ExperienceSourceTest.GetChangedEnrichmentIDs(currentData, originalData).Count == 0 &&
                !ExperienceSourceTest.HasMetadataChanged(currentEnrichmentSource, originalSource) &&
                !ExperienceSourceTest.HasHierarchyChanged(currentEnrichmentSource, originalSource))
            {
                // falls hier wirklich nichts verändert wurde, müssten wir nix machen
            }
            else
            {
                save = true;
                Singleton<ExperienceManager>.Instance.StartSaveExperience(Singleton<Experience>.Instance, "");
            }
        }
        else
        {
            save = true;
            Singleton<ExperienceManager>.Instance.StartSaveExperience(Singleton<Experience>.Instance, "");
        }
        if (!save)
        {
            // When nothing changed, OnSaved is fired by hand with success, so the usual leave path
            // runs without writing the file.
            Singleton<ExperienceManager>.Instance.OnSaved.Invoke(true, Singleton<Experience>.Instance.FilePath);
        }
    }
    /// <summary>
    /// Moves the window start one room back, and in connect mode also past connected rooms. If
    /// there is no earlier room, the old start is put back and nothing is redrawn.
    /// </summary>
    private void OnLeft()
    {
        if (FirstVisibleRoomId == System.Guid.Empty)
        {
            return;
        }
        var oldID = FirstVisibleRoomId;
        if (_isConnectModeActive)
        {
            FirstVisibleRoomId = _rooms[FirstVisibleRoomId].PreviousRoomID;
            while (_currentConnectedRooms.Contains(FirstVisibleRoomId))
            {
                FirstVisibleRoomId = _rooms[FirstVisibleRoomId].PreviousRoomID;
            }
        }
        else
        {
            FirstVisibleRoomId = _rooms[FirstVisibleRoomId].PreviousRoomID;
        }

        // Empty means the chain ended; the setter has already saved Empty once before the old
        // start is restored.
        if (FirstVisibleRoomId == System.Guid.Empty)
        {
            FirstVisibleRoomId = oldID;
        }
        else
        {
            ShowRoomButtons();
        }
    }
    /// <summary>
    /// Moves the window start one room forward in the same way as OnLeft. It does nothing when the
    /// last redraw found no room after the window.
    /// </summary>
    private void OnRight()
    {
        if (_nextRoomId == System.Guid.Empty)
        {
            return;
        }

        var oldID = FirstVisibleRoomId;
        if (_isConnectModeActive)
        {
            FirstVisibleRoomId = _rooms[FirstVisibleRoomId].NextRoomID;
            while (_currentConnectedRooms.Contains(FirstVisibleRoomId))
            {
                FirstVisibleRoomId = _rooms[FirstVisibleRoomId].NextRoomID;
            }
        }
        else
        {
            FirstVisibleRoomId = _rooms[FirstVisibleRoomId].NextRoomID;
        }

        if (FirstVisibleRoomId == System.Guid.Empty)
        {
            FirstVisibleRoomId = oldID;
        }
        else
        {
            ShowRoomButtons();
        }
    }

    /// <summary>
    /// Hides the controller and opens the file browser for videos and pictures; on submit, the
    /// rooms are inserted after the last visible room.
    /// </summary>
    public void OnBtnAddLastVisibleRoom()
    {
        Singleton<ControllerManager>.Instance.Hide();
        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnMediaSubmitLastRoom, FileBrowser_OnCancel, FileManager.FileBrowserType.LOAD, FileManager.FileBrowserFilter.VIDEOANDPICTURES, false, true);
    }

    /// <summary>
    /// Opens the same browser, but on submit the rooms are inserted after the active room.
    /// </summary>
    public void OnBtnAddRoom()
    {
        Singleton<ControllerManager>.Instance.Hide();
        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnMediaSubmit, FileBrowser_OnCancel, FileManager.FileBrowserType.LOAD, FileManager.FileBrowserFilter.VIDEOANDPICTURES, false, true);
    }
    private void FileBrowser_OnCancel()
    {
        Singleton<ControllerManager>.Instance.Show();
    }
    private void FileBrowser_OnMediaSubmitLastRoom(List<VRMediaItem> items)
    {
        // Falls back to the active room when no room has been drawn yet or the last visible room
        // has no props.
        if(_lastVisibleRoomId != System.Guid.Empty && _rooms[_lastVisibleRoomId] != null)
        {
            AddRoomsFromMedias(items, _lastVisibleRoomId);
        }
        else
        {
            AddRoomsFromMedias(items, System.Guid.Empty);
        }
    }
    private void FileBrowser_OnMediaSubmit(List<VRMediaItem> items)
    {
        AddRoomsFromMedias(items, System.Guid.Empty);
    }

    /// <summary>
    /// Creates one room for each selected file and chains the new rooms after roomBefore in pick
    /// order: each new room becomes the anchor for the next, so picking A, B, C after X gives X, A,
    /// B, C. Each new room also gets a control, a hierarchy entry and a cubemapping slot.
    /// </summary>
    private void AddRoomsFromMedias(List<VRMediaItem> items, System.Guid roomBefore)
    {
        Singleton<ControllerManager>.Instance.Show();

        System.Guid addedRoomID = System.Guid.Empty;
        // An Empty anchor means the rooms are inserted after the active room.
        if(roomBefore == System.Guid.Empty)
        {
            roomBefore = _activeRoomId;
        }
        // A single pick may be one file or one folder. A folder contributes every file inside it,
        // and its listing is read first if it has not been read yet.
        if (items.Count == 1)
        {
            if (items[0].Type == VRMediaItem.MediaItemType.FILE)
            {
                Singleton<UATracker>.Instance.Track_Project_AddRoom(items[0].FileItem);
                addedRoomID = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(items[0].FileItem);
                OrderRoomNextTo(addedRoomID, roomBefore);
                InitRoomButton(addedRoomID);
                // When a room is inserted right after the last visible room of a full strip, the
                // window slides one room right so the new room is in view. For example, with 1–6
                // shown, adding after 6 shows 2–7.
                if (roomBefore == _lastVisibleRoomId && _rooms.Count > _numOfRoomsToShow)
                {
                    FirstVisibleRoomId = _rooms[FirstVisibleRoomId].NextRoomID;
                    _lastVisibleRoomId = addedRoomID;
                }

                IEnrichmentProps roomProps = Singleton<Experience>.Instance.GetEnrichment(addedRoomID);
                if(roomProps != null)
                {
                    // The new room is appended as an entry under the hierarchy root, which is
                    // looked up with the Empty id.
                    ExperienceHierarchyElement root = Singleton<Experience>.Instance.HierarchyManager.FindElement(System.Guid.Empty);
                    root.AddElement(new ExperienceHierarchyElement(addedRoomID, roomProps.Name, 0, ExperienceHierarchyElement.ElementType.Entry));
                }

            }
            else
            {
                if (items[0].FolderItem.Items == null)
                {
                    items[0].FolderItem.FillFiles(FileManager.FileBrowserFilter.VIDEOANDPICTURES, MediaCanvasMode.None);
                }
                foreach (VRMediaItem item in items[0].FolderItem.Items)
                {
                    if (item.Type == VRMediaItem.MediaItemType.FILE)
                    {
                        Singleton<UATracker>.Instance.Track_Project_AddRoom(item.FileItem);
                        addedRoomID = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(item.FileItem);
                        OrderRoomNextTo(addedRoomID, roomBefore);
                        InitRoomButton(addedRoomID);
                        if (roomBefore == _lastVisibleRoomId && _rooms.Count > _numOfRoomsToShow)
                        {
                            FirstVisibleRoomId = _rooms[FirstVisibleRoomId].NextRoomID;
                            _lastVisibleRoomId = addedRoomID;
                        }
                        // Later files in the folder are placed after this one, which keeps their
                        // order.
                        roomBefore = addedRoomID;
                        IEnrichmentProps roomProps = Singleton<Experience>.Instance.GetEnrichment(addedRoomID);
                        if (roomProps != null)
                        {
                            ExperienceHierarchyElement root = Singleton<Experience>.Instance.HierarchyManager.FindElement(System.Guid.Empty);
                            root.AddElement(new ExperienceHierarchyElement(addedRoomID, roomProps.Name, 0, ExperienceHierarchyElement.ElementType.Entry));
                        }
                    }
                }
            }
            if(_cubemappingQueueManager != null)
            {
                IRoomProps roomProps = Singleton<Experience>.Instance.GetEnrichment(addedRoomID) as IRoomProps;
                if (roomProps != null)
                {
                    _cubemappingQueueManager.AddRoomToList(addedRoomID, roomProps);
                }
            }
        }
        else
        {
            foreach (VRMediaItem item in items)
            {
                if (item.Type == VRMediaItem.MediaItemType.FILE)
                {
                    Singleton<UATracker>.Instance.Track_Project_AddRoom(item.FileItem);
                    addedRoomID = Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(item.FileItem);
                    OrderRoomNextTo(addedRoomID, roomBefore);
                    InitRoomButton(addedRoomID);
                    if (roomBefore == _lastVisibleRoomId && _rooms.Count > _numOfRoomsToShow)
                    {
                        FirstVisibleRoomId = _rooms[FirstVisibleRoomId].NextRoomID;
                        _lastVisibleRoomId = addedRoomID;
                    }
                    roomBefore = addedRoomID;
                    IEnrichmentProps roomProps = Singleton<Experience>.Instance.GetEnrichment(addedRoomID);
                    if (roomProps != null)
                    {
                        ExperienceHierarchyElement root = Singleton<Experience>.Instance.HierarchyManager.FindElement(System.Guid.Empty);
                        root.AddElement(new ExperienceHierarchyElement(addedRoomID, roomProps.Name, 0, ExperienceHierarchyElement.ElementType.Entry));
                    }
                    IRoomProps addedRoomProps = Singleton<Experience>.Instance.GetEnrichment(addedRoomID) as IRoomProps;
                    if (addedRoomProps != null && _cubemappingQueueManager != null)
                    {
                        _cubemappingQueueManager.AddRoomToList(addedRoomID, addedRoomProps);
                    }
                }
            }
        }
        // If the world was empty before, the window opens at the first room and that room becomes
        // active.
        if (FirstVisibleRoomId == System.Guid.Empty)
        {
            FirstVisibleRoomId = Singleton<Experience>.Instance.GetFirstRoomID();
            _activeRoomId = FirstVisibleRoomId;
        }
        ShowRoomButtons();
        // Cubemapping starts when rooms are queued and the manager is idle.
        if (_cubemappingQueueManager.Count > 0)
        {
            if(!_cubemappingQueueManager.Running)
            {
                _cubemappingQueueManager.StartCubemapping();
            }
        }
    }

    /// <summary>
    /// Places roomToReorder directly after anchorRoom by relinking it in the Experience.
    /// </summary>
    private void OrderRoomNextTo(System.Guid roomToReorder, System.Guid anchorRoom)
    {
        Singleton<Experience>.Instance.MoveRoomAfterOther(roomToReorder, anchorRoom);
    }

    /// <summary>
    /// Places roomToReorder directly before anchorRoom by relinking it in the Experience.
    /// </summary>
    private void OrderRoomBefore(System.Guid roomToReorder, System.Guid anchorRoom)
    {
        Singleton<Experience>.Instance.MoveRoomBeforeOther(roomToReorder, anchorRoom);
    }
}
