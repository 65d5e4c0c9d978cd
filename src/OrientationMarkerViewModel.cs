/*
 * Connects a room connector's input item to click listeners. Init resolves the connected room for
 * the connector id and hooks the item's events. On click, every listener added through
 * AddOnClickListener receives the item's game object and the connected room id.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class OrientationMarkerViewModel {
    #region Member
    private InputItem _inputItem;
    private UnityEngine.Events.UnityEvent OnClick = new UnityEngine.Events.UnityEvent();

    private RoomEnrichment _room;
    private Guid _roomId = Guid.Empty;
    #endregion

    #region Constructors
    /// <summary>
    /// Finds the game object by using the connector id as its name; if none exists, the model has
    /// no input item and clicks are never wired.
    /// </summary>
    public OrientationMarkerViewModel(Guid connectorId) {
        GameObject roomConnectorGameObject = GameObject.Find(connectorId.ToString());
        Init(connectorId, roomConnectorGameObject);
    }

    public OrientationMarkerViewModel(Guid connectorId, GameObject roomConnectorGameObject) {
        Init(connectorId, roomConnectorGameObject);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Listeners are dropped silently when no input item was found.
    /// </summary>
    public void AddOnClickListener(OnOrientationMarkerDelegate listener) {
        if(_inputItem != null && listener != null) {
            OnClick.AddListener(() => {
                listener(_inputItem.gameObject, _roomId);
            });
        }
    }
    #endregion

    #region Private Methods
    private void Init(Guid connectorId, GameObject orientationMarkerGameObject) {
        _roomId = Singleton<Experience>.Instance.GetConnectedRoomId(connectorId);
        _room = Singleton<Experience>.Instance.GetEnrichment(_roomId) as RoomEnrichment;
        if (orientationMarkerGameObject != null) {
            _inputItem = orientationMarkerGameObject.GetComponent<InputItem>();
        }
        if (_inputItem != null) {
            _inputItem.OnEnter.AddListener(OnEnterOrientationMarker);
            _inputItem.OnLeave.AddListener(OnLeaveOrientationMarker);
            _inputItem.OnDown.AddListener(OnDownOrientationMarker);
            _inputItem.OnClick.AddListener(() => {
                OnClickOrientationMarker(_roomId);
            });
        }
    }

    /// <summary>
    /// The roomId argument isn't used; listeners get _roomId through the closure created in
    /// AddOnClickListener.
    /// </summary>
    private void OnClickOrientationMarker(Guid roomId) {
        OnLeaveOrientationMarker();
        OnClick.Invoke();
    }

    private void OnEnterOrientationMarker() {
    }

    private void OnLeaveOrientationMarker() {
    }

    private void OnDownOrientationMarker() {
    }

    #endregion

    #region Delegte
    public delegate void OnOrientationMarkerDelegate(GameObject markerContainer, Guid roomId);
    #endregion
}
