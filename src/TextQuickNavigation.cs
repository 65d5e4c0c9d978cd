/*
 * Builds the room list lazily and reports its clicks and the moment the pointer leaves it. The
 * list follows the experience's chain of rooms, from the first room through each NextRoomID. Each
 * entry is a Text with a collider and an InputItem, placed one row below the one before it. Update
 * checks the hover state each frame against the InputManager's last raycast hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The play controller's text list of the experience's rooms, in room order: clicking a room's
/// name hands its id to OnElementClicked. The entries are made under the "MiddleArea" child the
/// first time the list is counted or shown, and CleanUp removes them again.
/// </summary>
public class TextQuickNavigation : MonoBehaviour
{
    /// <summary>
    /// Spacing between entries: entry n is placed at y = -30·n, so the third entry (n = 2) sits at
    /// -60.
    /// </summary>
    private const float ElementHeight = 30f;

    public UnityAction<Guid> OnElementClicked;

    /// <summary>
    /// Raised when the pointer leaves the list.
    /// </summary>
    public event UnityAction OnLeave;

    private readonly List<GameObject> _elements = new List<GameObject>();
    /// <summary>
    /// Set before the entries are made, so a second call while building does not create them twice;
    /// CleanUp sets it back to false.
    /// </summary>
    private bool _isBuilt;
    /// <summary>
    /// Hover state from the previous frame, so OnLeave fires only on the frame when the hover
    /// stops.
    /// </summary>
    private bool _wasHover;

    public int CountElements(bool onlyActive)
    {
        BuildElements();
        // Counts entries that are active themselves (activeSelf), whatever the state of the list
        // around them.
        return onlyActive ? _elements.FindAll(element => element.activeSelf).Count : _elements.Count;
    }

    public void SwitchActiveState()
    {
        // Builds the entries first, so the list already has its rooms the first time it is shown.
        BuildElements();
        gameObject.SetActive(!gameObject.activeSelf);
    }

    public void HideTextQuickNavigation()
    {
        gameObject.SetActive(false);
    }

    public bool IsHover()
    {
        if (!gameObject.activeSelf)
            return false;
        Collider hitCollider = Singleton<InputManager>.Instance.GetLastRaycastHit().collider;
        // Only the entries' colliders count as the list; a hit on the list's own object does not.
        return hitCollider != null && _elements.Exists(element => element.GetComponent<Collider>() == hitCollider);
    }

    public void CleanUp()
    {
        foreach (GameObject element in _elements)
            Destroy(element);
        _elements.Clear();
        // The next count or toggle builds the list again from the experience as it is at that
        // time.
        _isBuilt = false;
    }

    void Update()
    {
        bool isHover = IsHover();
        if (_wasHover && !isHover && OnLeave != null)
            OnLeave();
        _wasHover = isHover;
    }

    private void BuildElements()
    {
        if (_isBuilt)
            return;
        _isBuilt = true;

        GameObject middleArea = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "MiddleArea");
        Transform parent = middleArea != null ? middleArea.transform : transform;

        Guid roomId = Singleton<Experience>.Instance.GetFirstRoomID();
        // Stops at an empty id or at an id that is not a room, so a broken chain shortens the list
        // without throwing an error.
        while (roomId != Guid.Empty)
        {
            IRoomProps room = Singleton<Experience>.Instance.GetEnrichment(roomId) as IRoomProps;
            if (room == null)
                break;
            AddElement(parent, roomId, ((IEnrichmentProps)room).Name);
            roomId = room.NextRoomID;
        }
    }

    private void AddElement(Transform parent, Guid roomId, string roomName)
    {
        GameObject element = new GameObject(roomId.ToString() + "_TextQuickNavigation");
        element.transform.SetParent(parent, false);
        element.transform.localPosition = new Vector3(0, -ElementHeight * _elements.Count, 0);
        element.AddComponent<Text>().text = roomName;
        element.AddComponent<BoxCollider>();

        InputItem inputItem = element.AddComponent<InputItem>();
        inputItem.OnClick = new UnityEvent();
        // The lambda keeps this call's roomId, so each entry reports its own room.
        inputItem.OnClick.AddListener(() =>
        {
            if (OnElementClicked != null)
                OnElementClicked(roomId);
        });
        _elements.Add(element);
    }
}
