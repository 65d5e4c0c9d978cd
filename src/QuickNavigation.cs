/*
 * Shows a strip of room shortcuts in a scene with more than one room: up to four rooms before the
 * current one on the left and four after it on the right. Start builds eight items and the two
 * arrow buttons. Init stores the player manager, play scene control and current room, then
 * ResetRooms turns the room chain into a list. ShowItems fills the items from a window around
 * _currentMid. If Init runs before Start, it only stores its arguments, and Start calls it again
 * once the items exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuickNavigation : MonoBehaviour
{
    /// <summary>
    /// Number of items on each side. Start builds twice this many, so eight in all.
    /// </summary>
    private const int _maxItemCount = 4;
    /// <summary>
    /// Index in _allRooms of the first room after the current one. The window shown runs from
    /// _currentMid - 4 to _currentMid + 3.
    /// </summary>
    private int _currentMid = 0;
    private List<QuickNavigationItem> _quickNavigationItems = new List<QuickNavigationItem>();

    /// <summary>
    /// Rooms in NextRoomID chain order, starting at the first room and leaving out the current
    /// room.
    /// </summary>
    private List<Guid> _allRooms = new List<Guid>();
    private Guid _currentRoomId = Guid.Empty;
    private VRXPlayerManager _vrxPlayerManager;
    private PlaySceneControl _playSceneControl;
    /// <summary>
    /// Set when Init arrives before Start has built the items, so that Start replays Init.
    /// </summary>
    private bool _initNeeded;

    private InputItem _btnLeft;
    private InputItem _btnRight;

    /// <summary>
    /// The window moves one room per call with no clamping here. ShowItems skips the item refresh
    /// when _currentMid leaves the range 0 to _allRooms.Count.
    /// </summary>
    public void MoveLeft()
    {
        _currentMid--;
        ShowItems();
    }

    public void MoveRight()
    {
        _currentMid++;
        ShowItems();
    }

    /// <summary>
    /// True while the last input raycast hit a navigation item or either arrow button. It is false
    /// whenever the panel is inactive.
    /// </summary>
    public bool IsHover()
    {
        if (gameObject.activeSelf)
        {
            Collider hitCollider = Singleton<InputManager>.Instance.GetLastRaycastHit().collider;

            foreach (QuickNavigationItem item in _quickNavigationItems)
            {
                if (hitCollider == item.GetCollider())
                {
                    return true;
                }
            }

            return hitCollider == _btnLeft.gameObject.GetComponent<Collider>() || hitCollider == _btnRight.gameObject.GetComponent<Collider>();
        }

        return false;
    }

    /// <summary>
    /// Follows NextRoomID links from the first room until a room has no enrichment or an empty next
    /// ID. For the chain A, B, C, D with current room B: B is removed when reached, _currentMid
    /// becomes 1, and the list ends as A, C, D.
    /// </summary>
    private void ResetRooms()
    {
        _currentMid = 0;
        _allRooms.Clear();
        _allRooms.Add(Singleton<Experience>.Instance.GetFirstRoomID());

        Guid guid = Guid.Empty;

        // Each pass reads the props of the last room added and appends its successor.
        do
        {
            guid = Guid.Empty;
            IRoomProps roomProps = Singleton<Experience>.Instance.GetEnrichment(_allRooms[_allRooms.Count - 1]) as IRoomProps;

            if (roomProps != null)
            {
                // The current room's props are read before it is removed, so its NextRoomID still
                // extends the chain.
                if(_allRooms[_allRooms.Count -1] == _currentRoomId )
                {
                    _currentMid = _allRooms.Count - 1;
                    _allRooms.Remove(_currentRoomId);
                }

                guid = roomProps.NextRoomID;
                if (guid != Guid.Empty)
                {
                    _allRooms.Add(guid);
                }
            }
        } while (guid != Guid.Empty);

        if(_currentMid > _allRooms.Count)
        {
            _currentMid--;
        }
    }

    /// <summary>
    /// Does nothing when the scene has one room or none.
    /// </summary>
    public void Init(Guid roomId, VRXPlayerManager vrxPlayerManager, PlaySceneControl playSceneControl) 
    {
        if (Singleton<Experience>.Instance.ContainedRooms.Count <= 1)
            return;

        _vrxPlayerManager = vrxPlayerManager;
        _currentRoomId = roomId;
        _playSceneControl = playSceneControl;


        // No items means Start has not run yet. The arguments are stored above so that Start can
        // replay this call.
        if (_quickNavigationItems.Count == 0)
        {
            _initNeeded = true;
            return;
        }
        _initNeeded = false;


        // Listeners are cleared first so that calling Init again does not add duplicate handlers.
        foreach (QuickNavigationItem item in _quickNavigationItems)
        {
            item.OnQuickNavigationItemClick.RemoveAllListeners();
            item.OnQuickNavigationItemClick.AddListener(ClickOnItem);

            item.OnQuickNavigationItemLeave.RemoveAllListeners();
            item.OnQuickNavigationItemLeave.AddListener(LeaveItem);
        }

        // Points the panel's forward axis along the vector from the world origin to the panel's
        // position.
        gameObject.transform.rotation = Quaternion.LookRotation(gameObject.transform.position);

        ResetRooms();

        ShowItems();
    }


    /// <summary>
    /// The arrow buttons copy the controller's rotation on every call, even when the item refresh
    /// is skipped.
    /// </summary>
    private void ShowItems()
    {
        if(_btnLeft != null)
        {
            _btnLeft.gameObject.transform.rotation = Singleton<ControllerManager>.Instance.GetControllerGameObject().transform.rotation;
        }

        if (_btnRight != null)
        {
            _btnRight.gameObject.transform.rotation = Singleton<ControllerManager>.Instance.GetControllerGameObject().transform.rotation;
        }

        // Both buttons start hidden. The checks below show only the buttons that have a page edge
        // on their side.
        if (_currentMid<0 || _currentMid > _allRooms.Count)
            return;

        if (_btnRight != null)
        {
            _btnRight.gameObject.SetActive(false);
        }
        if(_btnLeft != null)
        {
            _btnLeft.gameObject.SetActive(false);
        }

        for(int i = 0; i <_maxItemCount * 2 && i < _quickNavigationItems.Count;i++)
        {
            // With _currentMid = 2: item 0 maps to index -2 and is left empty, item 3 maps to
            // index 1 (the room before the current one), and item 4 maps to index 2.
            int roomIndex = _currentMid -_maxItemCount + i;
            if(roomIndex >=0 && roomIndex < _allRooms.Count)
            {
                _quickNavigationItems[i].Init(_allRooms[roomIndex]);
            }
            else
            {
                _quickNavigationItems[i].Init(Guid.Empty);
            }
        }

        // The right button is visible once the right items reach the end of the list. It is only
        // interactable while rooms remain beyond item 7. For example, with a Count of 6 and
        // _currentMid of 2, the button shows but is disabled.
        if(_currentMid + _maxItemCount <= _allRooms.Count)
        {
            if(_currentMid + _maxItemCount < _allRooms.Count)
            {
                _btnRight.gameObject.SetActive(true);
                _btnRight.SetInteractable(true, false);
            }
            else
            {
                _btnRight.gameObject.SetActive(true);
                _btnRight.SetInteractable(false, false);
            }
        }

        // Mirrors the right button. With _currentMid of 4, item 0 shows room 0, so the left button
        // shows but is disabled.
        if(_currentMid - _maxItemCount >= 0)
        {
            _btnLeft.gameObject.SetActive(true);
            if(_currentMid - _maxItemCount > 0)
            {
                _btnLeft.gameObject.SetActive(true);
                _btnLeft.SetInteractable(true, false);
            }
            else
            {
                _btnLeft.gameObject.SetActive(true);
                _btnLeft.SetInteractable(false, false);
            }
        }
    }


    /// <summary>
    /// Closes the play scene control only when the pointer has left every navigation element.
    /// Moving from one item to another keeps it open.
    /// </summary>
    public void LeaveItem()
    {
        if (!IsHover())
        {
            _playSceneControl.Close();
        }
    }

    /// <summary>
    /// The panel is deactivated before LeaveItem runs, so IsHover returns false and Close is always
    /// reached after a click.
    /// </summary>
    public void ClickOnItem(Guid newRoomId)
    {
        _vrxPlayerManager.StartOpenNewRoom(newRoomId, Guid.Empty);
        Deactivate();
        _playSceneControl.Deactivate();
        LeaveItem();
    }


    public void Activate()
    {
        if (Singleton<Experience>.Instance.ContainedRooms.Count > 1)
        {
            this.gameObject.SetActive(true);
            ShowItems();
        }
    }

    public void Deactivate()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Items are plain objects made with new, owned by this component and parented to its
    /// GameObject.
    /// </summary>
    void Start() 
    {
        _quickNavigationItems.Clear();
        if (Singleton<Experience>.Instance.ContainedRooms.Count <= 1)
            return; 

        for (int i = 0; i < _maxItemCount *2 ; i++)
        {
            _quickNavigationItems.Add(new QuickNavigationItem(this.gameObject));
            if(i < _maxItemCount)
            {
                // Left items sit at x = -2.75, -2.15, -1.55, -0.95 and right items at 0.95 through
                // 2.75. This leaves a gap from -0.95 to 0.95 in the middle, and the buttons at
                // ±3.25 sit just outside the items.
                _quickNavigationItems[i].SetPosition(new Vector3(-0.95f-(_maxItemCount-i-1) * 0.6f, 0, 0));
            }
            else
            {
                _quickNavigationItems[i].SetPosition(new Vector3(0.95f + (i-_maxItemCount) * 0.6f, 0, 0));
            }
        }

       
        GameObject btnLeft = Singleton<GUIHelper>.Instance.FindInactiveObject(this.gameObject, "BtnLeft", false);
        if (btnLeft != null)
        {
            _btnLeft = btnLeft.GetComponent<InputItem>();
            _btnLeft.SendOnLeaveEvenIfDisabled = true;
            btnLeft.transform.localPosition = new Vector3(-3.25f,0, 0);
        }

        GameObject btnRight = Singleton<GUIHelper>.Instance.FindInactiveObject(this.gameObject, "BtnRight", false);
        if (btnRight != null)
        {
            _btnRight = btnRight.GetComponent<InputItem>();
            _btnRight.SendOnLeaveEvenIfDisabled = true;
            btnRight.transform.localPosition = new Vector3(3.25f, 0, 0);
            btnRight.transform.rotation = Quaternion.LookRotation(btnRight.transform.position);
        }


        // Every item starts blank until ShowItems assigns rooms.
        foreach(QuickNavigationItem item in _quickNavigationItems)
        {
            item.Init(Guid.Empty);
        }

        if (_initNeeded)
        {
            Init(_currentRoomId, _vrxPlayerManager, _playSceneControl);
        }
    }

    /// <summary>
    /// Items get their per-frame update only through this method.
    /// </summary>
    void Update() 
    {
        foreach (QuickNavigationItem item in _quickNavigationItems)
        {
            item.Update();
        }
    }
}
