/*
 * Drives one room's sphere button in a world-edit view: it shows the room's name and preview
 * thumbnail, offers edit, connect, add and remove sub buttons, and passes their clicks on as
 * UnityEvents. Init binds the control to a room id. It runs again to restore the normal menu after
 * a removal confirmation is cancelled or abandoned, so its listeners are removed before they are
 * re-added. SwitchConnectMode sets up connect mode: the main room hands out ring slots through
 * GetConnectedPosition, and each connected room follows it every frame in Update, drawing a line
 * back to it. Reset and the _refreshRoom flag make Update reload the preview texture until one is
 * stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RoomControl : SphereButton
{
	private bool _isInitialized;

	private Guid _roomId = Guid.Empty;

	public UnityEvent OnSubEditClick = new UnityEvent();

	public UnityEvent OnSubConnectClick = new UnityEvent();

	public UnityEvent OnSubAddRoomClick = new UnityEvent();

	public UnityEvent OnSubRemoveClick = new UnityEvent();

	public UnityEvent OnActivated = new UnityEvent();

	public UnityEvent OnDeactivated = new UnityEvent();

	public UnityEvent OnMoved = new UnityEvent();

	public UnityEvent OnConnect = new UnityEvent();

	public UnityEvent OnDisconnect = new UnityEvent();

	/// <summary>
	/// Asks Update to rebuild the inner sphere texture; it stays set while the room has no stored
	/// preview string.
	/// </summary>
	private bool _refreshRoom;
	private Texture2D _blankPreview;

	/// <summary>
	/// Set while the OK and cancel removal buttons replace the normal sub buttons.
	/// </summary>
	private bool _isRoomDeleteMode;

	/// <summary>
	/// Flips on each connect sub button click; while true the name stays hidden after the pointer
	/// leaves.
	/// </summary>
	private bool _isSubMenuOpen;

	/// <summary>
	/// A point in the connected object's local space, taken from that object's
	/// GetConnectedPosition.
	/// </summary>
	private Vector3 _relativeConnectedPosition = Vector3.zero;

	private IRoomProps _roomEnrichment;

	private IEnrichmentProps _enrichment;

	private GameObject _btnConnect;

	private GameObject _btnDisconnect;

	private GameObject _connectedObject;

	/// <summary>
	/// Number of ring slots this room has handed out through GetConnectedPosition since
	/// SwitchConnectMode last reset it.
	/// </summary>
	private int _connectedObjects;

	private GameObject _connectLine;

	private bool _connectMode;

	private InputField _roomNameField;

	private bool _showText = true;

	/// <summary>
	/// Finds the inactive "ConnectLine" child on first use and caches it.
	/// </summary>
	private GameObject ConnectLine
	{
		get
		{
			if (_connectLine == null)
			{
				_connectLine = Singleton<GUIHelper>.Instance.FindInactiveObject(base.gameObject, "ConnectLine", false);
			}
			return _connectLine;
		}
	}

	public RoomControl()
	{
		_type = ControllerItem.ItemType.Room;
	}

	public bool IsConnectMode()
	{
		return _connectMode;
	}

	private void InternalOnActivated()
	{
		_roomNameField.gameObject.SetActive(true);
		// While active the control moves from the Controller sorting layer to Top; deactivation
		// resets it.
		Singleton<SortingManager>.Instance.SetElementToLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller, SortingManagerElement.SortingLayers.Top);
		OnActivated.Invoke();
	}

	private void InternalOnDeactivated(Guid RoomId)
	{
		_roomNameField.gameObject.SetActive(false);
		Singleton<SortingManager>.Instance.ResetElementLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller);
		// Deactivating while the removal confirmation is shown abandons it: Init rebuilds the
		// normal sub buttons and clears delete mode.
		if (_isRoomDeleteMode)
		{
			HideAllSubButtons();
			Init(RoomId);
		}
		OnDeactivated.Invoke();
	}

	protected void InternalOnSubEditClick()
	{
		Deactivate();
		OnSubEditClick.Invoke();
	}

	protected void InternalOnSubConnectClick()
	{
		OnSubConnectClick.Invoke();
		_isSubMenuOpen = !_isSubMenuOpen;
	}

	protected void InternalOnSubAddRoomClick()
	{
		Deactivate();
		OnSubAddRoomClick.Invoke();
	}

	protected void InternalOnSubRemoveClick(Guid RoomId)
	{
		HideAllSubButtons();
		// OK takes slot 0 and cancel takes slot 1, the slots that edit and add room use in the
		// normal menu.
		AddSubButton("WorldEdit_CT_RoomRemove_Ok", 0, Singleton<ControllerManager>.Instance.GetIcon("ic_okay"), InternalOnRoomDeleteClick);
		AddSubButton("WorldEdit_CT_RoomRemove_Cancel", 1, Singleton<ControllerManager>.Instance.GetIcon("ic_cancel"), delegate
		{
			InternalOnRoomRemoveCancelClick(RoomId);
		});
		// Hover tooltips show the removal text until Init swaps the listeners back.
		base.OnHover.RemoveListener(OnHoverRoomControl);
		base.OnHover.AddListener(OnHoverRoomRemove);
		_isRoomDeleteMode = true;
	}

	private void InternalOnRoomRemoveCancelClick(Guid roomId)
	{
		HideAllSubButtons();
		Init(roomId);
	}

	private void InternalOnRoomDeleteClick()
	{
		if (OnSubRemoveClick != null)
		{
			// Delete mode is cleared before the event, so a deactivation that follows doesn't
			// rebuild the normal menu.
			_isRoomDeleteMode = false;
			OnSubRemoveClick.Invoke();
		}
	}

	protected void InternalOnMoved()
	{
		OnMoved.Invoke();
	}

	private void InternalOnBtnConnectClick()
	{
		OnConnect.Invoke();
	}

	private void InternalOnBtnDisconnectClick()
	{
		OnDisconnect.Invoke();
	}

	protected override void InternalOnEnter()
	{
		base.InternalOnEnter();
		// The name is hidden while the pointer is over the control; the position text set by
		// RefreshText stays.
		_showText = false;
		RefreshText();
	}

	protected override void InternalOnLeave()
	{
		base.InternalOnLeave();
		// While the connect sub menu is open the name stays hidden after leave.
		if (!_isSubMenuOpen)
		{
			_showText = true;
			RefreshText();
		}
	}

	public Vector3 GetConnectedPosition()
	{
		// Slots fill rings of seven. ring = floor(n/7), and the radius grows by 200 per ring from
		// 750. Slot k = n % 7 sits at angle π − π/8·(k+1), running from 7π/8 down to π/8 over the
		// upper half circle. Odd rings are turned by π/16 so they interleave with even ones. For n
		// = 0: radius 750, angle 7π/8, x ≈ −692.9, y ≈ 287.0. For n = 7: ring 1, radius 950, angle
		// 15π/16, x ≈ −931.7, y ≈ 185.3.
		float ring = (float)Math.Floor((float)_connectedObjects / 7f);
		float radius = 750f + 200f * ring;
		double angle = Math.PI - (0.39269908169872414 + 0.39269908169872414 * (double)(_connectedObjects % 7));
		if (ring > 0f && ring % 2f == 1f)
		{
			angle += 0.19634954084936207;
		}
		Vector3 result;
		result.x = radius * (float)Math.Cos(angle);
		// z is a fixed 200 in the connected object's local space, which Update maps through that
		// object's transform.
		result.z = 200f;
		result.y = radius * (float)Math.Sin(angle);
		// Each call uses up a slot, so calling it twice for one room hands out two different
		// positions.
		_connectedObjects++;
		return result;
	}

	public void SwitchConnectMode(bool Activate, Guid mainRoom, bool isConnected)
	{
		// Both border buttons are hidden first; the branches below show at most one of them again.
		if (_btnDisconnect != null)
		{
			_btnDisconnect.SetActive(false);
		}
		if (_btnConnect != null)
		{
			_btnConnect.SetActive(false);
		}
		if (Activate)
		{
			Singleton<ControllerManager>.Instance.HideHeadline();
			SetDragable(false);
			_connectMode = true;
			// The main room holds its connect sub button, restarts slot numbering at 0 and leaves
			// the layout. Rooms that call GetConnectedPosition after this reset get slots starting
			// at the first ring.
			if (mainRoom == _roomId)
			{
				_connectedObjects = 0;
				HoldSubButton("WorldEdit_CT_RoomConnect");
				IgnoreForLayout = true;
				if (ConnectLine != null)
				{
					ConnectLine.SetActive(false);
				}
			}
			else
			{
				// Other rooms can't be clicked in connect mode; they offer only the connect or the
				// disconnect border button.
				GetComponent<InputItem>().Interactable = false;
				if (isConnected)
				{
					_connectedObject = Singleton<ControllerManager>.Instance.GetItem(mainRoom.ToString()).gameObject;
					if (_connectedObject.GetComponent<RoomControl>() != null)
					{
						// A connected room claims the next slot around the main room and leaves
						// the layout, because Update places it every frame.
						_relativeConnectedPosition = _connectedObject.GetComponent<RoomControl>().GetConnectedPosition();
					}
					if (_btnDisconnect != null)
					{
						_btnDisconnect.SetActive(true);
					}
					if (ConnectLine != null)
					{
						ConnectLine.SetActive(true);
					}
					IgnoreForLayout = true;
				}
				else
				{
					// An unconnected room returns to its layout position and stays in the layout.
					Singleton<ControllerManager>.Instance.ResetPosition(Id, false);
					if (_btnConnect != null)
					{
						_btnConnect.SetActive(true);
					}
					_connectedObject = null;
					if (ConnectLine != null)
					{
						ConnectLine.SetActive(false);
					}
					IgnoreForLayout = false;
				}
			}
		}
		else
		{
			Singleton<ControllerManager>.Instance.ShowHeadline();
			// _connectMode must be false before Reset, which does nothing while connect mode is
			// on.
			_connectMode = false;
			SetDragable(true);
			Reset();
			if (ConnectLine != null)
			{
				ConnectLine.SetActive(false);
			}
		}
	}

	public override void Reset()
	{
		// In connect mode the state set by SwitchConnectMode is kept untouched.
		if (!_connectMode)
		{
			UnHoldSubButton();
			// Makes the next Update reload the preview texture.
			_refreshRoom = true;
			_connectedObject = null;
			GetComponent<InputItem>().Interactable = true;
			if (_btnConnect != null)
			{
				_btnConnect.SetActive(false);
			}
			if (_btnDisconnect != null)
			{
				_btnDisconnect.SetActive(false);
			}
			IgnoreForLayout = false;
			if (ConnectLine != null)
			{
				ConnectLine.SetActive(false);
			}
		}
	}

	public void Init(Guid roomid)
	{
		_roomId = roomid;
		_roomEnrichment = (Singleton<Experience>.Instance.GetEnrichment(_roomId) as IRoomProps);
		_enrichment = Singleton<Experience>.Instance.GetEnrichment(_roomId);
		// Clearing delete mode and rebuilding the normal menu here is how a cancelled or abandoned
		// removal is undone.
		_isRoomDeleteMode = false;
		// An empty name is replaced in the enrichment itself with the localized unnamed label, or
		// "-" if no string is found.
		if (_enrichment != null && string.IsNullOrEmpty(_enrichment.Name))
		{
			_enrichment.Name = Singleton<LocalizationManager>.Instance.GetString("Room_Unnamed", "-");
		}
		RefreshText();
		InitSpheres(true);
		// Slots used by the menu: edit 0, add room 1, remove 2, connect 7.
		AddSubButton("WorldEdit_CT_RoomEdit", 0, Singleton<ControllerManager>.Instance.GetIcon("SubRoomEdit"), InternalOnSubEditClick);
		AddSubButton("WorldEdit_CT_RoomConnect", 7, Singleton<ControllerManager>.Instance.GetIcon("SubRoomConnect"), InternalOnSubConnectClick);
		AddSubButton("WorldEdit_CT_AddRoom", 1, Singleton<ControllerManager>.Instance.GetIcon("SubRoomAdd"), InternalOnSubAddRoomClick);
		// The remove handler reads _roomId at click time, so it uses the room that Init set last.
		AddSubButton("WorldEdit_CT_RemoveRoom", 2, Singleton<ControllerManager>.Instance.GetIcon("SubRoomRemove"), delegate
		{
			InternalOnSubRemoveClick(_roomId);
		});
		_btnConnect = Singleton<GUIHelper>.Instance.FindInactiveObject(base.gameObject, "BorderBtnConnect", false);
		if (_btnConnect != null)
		{
			_btnConnect.SetActive(false);
			// Clicks are cleared before adding, so repeated Init calls don't stack click handlers.
			_btnConnect.GetComponent<StaticButton>().Init(null);
			_btnConnect.GetComponent<StaticButton>().OnClick.RemoveAllListeners();
			_btnConnect.GetComponent<StaticButton>().OnClick.AddListener(InternalOnBtnConnectClick);
		}
		_btnDisconnect = Singleton<GUIHelper>.Instance.FindInactiveObject(base.gameObject, "BorderBtnDisconnect", false);
		if (_btnDisconnect != null)
		{
			_btnDisconnect.SetActive(false);
			_btnDisconnect.GetComponent<StaticButton>().Init(null);
			_btnDisconnect.GetComponent<StaticButton>().OnClick.RemoveAllListeners();
			_btnDisconnect.GetComponent<StaticButton>().OnClick.AddListener(InternalOnBtnDisconnectClick);
		}
		GameObject subDescription = Singleton<GUIHelper>.Instance.FindInactiveObject(base.gameObject, "ButtonSubDescription", false);
		if (subDescription != null)
		{
			_roomNameField = Singleton<GUIHelper>.Instance.FindInactiveObject(subDescription, "NameEdit", false).GetComponent<InputField>();
			if (_roomNameField != null)
			{
				_roomNameField.text = _enrichment.Name;
				_roomNameField.onEndEdit.RemoveAllListeners();
				_roomNameField.onEndEdit.AddListener(delegate
				{
					UpdateRoomName();
				});
				InputItem nameInputItem = _roomNameField.GetComponent<InputItem>();
				if (nameInputItem != null)
				{
					// Init runs again after a cancelled removal, so each listener below is removed
					// before it is added.
					nameInputItem.OnEnter.RemoveListener(InternalOnEnter);
					nameInputItem.OnEnter.AddListener(InternalOnEnter);
				}
			}
		}
		base.OnSphereButtonActivated.RemoveListener(InternalOnActivated);
		base.OnSphereButtonActivated.AddListener(InternalOnActivated);
		// This listener is a lambda capturing roomid, and a new lambda won't match it for
		// RemoveListener, so all listeners are cleared instead.
		base.OnSphereButtonDeactivated.RemoveAllListeners();
		base.OnSphereButtonDeactivated.AddListener(delegate
		{
			InternalOnDeactivated(roomid);
		});
		base.OnDragEnd.RemoveListener(InternalOnMoved);
		base.OnDragEnd.AddListener(InternalOnMoved);
		_defaultTextOverrideSortung = true;
		_colorTextActive = Colors.HoverBGColor;
		base.OnHoverSubButton.RemoveListener(OnHoverSubButtons);
		base.OnHoverSubButton.AddListener(OnHoverSubButtons);
		// Both hover handlers are removed first, so the removal tooltip never survives Init.
		base.OnHover.RemoveListener(OnHoverRoomRemove);
		base.OnHover.RemoveListener(OnHoverRoomControl);
		base.OnHover.AddListener(OnHoverRoomControl);
		base.ButtonActiveMovementZ = 10f;
		// In VR controller mode a plain click on the sphere opens room edit.
		if (Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.VRControllerMode)
		{
			base.OnClick.RemoveListener(InternalOnSubEditClick);
			base.OnClick.AddListener(InternalOnSubEditClick);
		}
		// Only room data enables the preview refresh in Update.
		_isInitialized = (_roomEnrichment != null);
		_refreshRoom = _isInitialized;
		SetSortingOrders();
	}

	public override void SetPosition(Vector3 newPos, bool HardReset)
	{
		base.SetPosition(newPos, HardReset);
		RefreshText();
	}

	public void RefreshText()
	{
		// Nothing changes when the room's enrichment isn't room data.
		if (_roomEnrichment != null)
		{
			if (_enrichment != null && _showText)
			{
				// The first text is the room position from Experience as a string; the name is
				// added only while _showText is true.
				SetText(Singleton<Experience>.Instance.GetRoomPosition(_roomId).ToString(), _enrichment.Name);
			}
			else
			{
				SetText(Singleton<Experience>.Instance.GetRoomPosition(_roomId).ToString(), string.Empty);
			}
		}
	}

	private void OnHoverRoomControl()
	{
		if (!IsConnectMode())
		{
			// A missing string falls back to a single space, which Trim turns into an empty
			// tooltip line.
			string headerText = Singleton<LocalizationManager>.Instance.GetString("TT_WorldEdit_CT_HEADER", " ");
			headerText = headerText.Trim();
			string bodyText = Singleton<LocalizationManager>.Instance.GetString("TT_WorldEdit_CT_TEXT", " ");
			bodyText = bodyText.Trim();
			SetToolTippText(headerText, bodyText);
		}
	}

	private void OnHoverRoomRemove()
	{
		string headerText = Singleton<LocalizationManager>.Instance.GetString("TT_WorldEdit_CT_RemoveRoom_HEADER", string.Empty);
		string bodyText = Singleton<LocalizationManager>.Instance.GetString("TT_WorldEdit_CT_RemoveRoom_TEXT", string.Empty);
		headerText = headerText.Trim();
		bodyText = bodyText.Trim();
		SetToolTippText(headerText, bodyText);
	}

	private void OnHoverSubButtons(string id)
	{
		// Keys are built from the sub button id, so "WorldEdit_CT_RoomEdit" gives
		// "TT_WorldEdit_CT_RoomEdit_HEADER".
		string headerText = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_HEADER", " ");
		headerText = headerText.Trim();
		string bodyText = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_TEXT", " ");
		bodyText = bodyText.Trim();
		SetToolTippText(headerText, bodyText);
	}

	public void UpdateRoomName()
	{
		if (_enrichment != null)
		{
			// Connectors leading to this room that still carry its old name are renamed with it; a
			// connector given its own name keeps that name.
			string oldName = _enrichment.Name;
			_enrichment.Name = _roomNameField.text;
			List<Guid> connectorIds = Singleton<Experience>.Instance.EnumerateAllEnrichments(MediaType.RoomConnector);
			foreach (Guid connectorId in connectorIds)
			{
				if ((Singleton<Experience>.Instance.GetEnrichment(connectorId) as IRoomConnectorProps).ConnectedRoomId == _roomId)
				{
					RoomConnectorEnrichment roomConnectorEnrichment = Singleton<Experience>.Instance.GetEnrichment(connectorId) as RoomConnectorEnrichment;
					if (roomConnectorEnrichment.Name == oldName)
					{
						roomConnectorEnrichment.Name = _roomNameField.text;
					}
				}
			}
		}
	}

	private Texture2D GetPreviewThumb()
	{
		// Without a stored preview, the result is a 10×10 blank texture unless the background
		// media file yields a thumbnail.
		if (string.IsNullOrEmpty(_roomEnrichment.PreviewTextureString))
		{
			// Update asks again each frame until a thumbnail is there, so the blank texture is
			// made once.
			if (_blankPreview == null)
				_blankPreview = new Texture2D(10, 10);
			Texture2D result = _blankPreview;
			IMediaLoaderProps mediaLoaderProps = Singleton<Experience>.Instance.GetEnrichment(_roomEnrichment.BackgroundMediaID) as IMediaLoaderProps;
			if (mediaLoaderProps != null)
			{
				VRMediaFile mediaFile = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(mediaLoaderProps.MediaPath);
				if (mediaFile != null)
				{
					result = mediaFile.GetThumb(true);
					// Once the media file has a real thumbnail, its size and a base64 JPG are
					// stored in the enrichment. Later calls decode that string, and Update stops
					// asking.
					if (mediaFile.HasThumb())
					{
						_roomEnrichment.PreviewHeight = result.height;
						_roomEnrichment.PreviewWidth = result.width;
						_roomEnrichment.PreviewTextureString = Convert.ToBase64String(result.EncodeToJPG());
					}
				}
			}
			return result;
		}
		// The decoded image sets the final texture size; the stored size only creates the texture.
		Texture2D previewTexture = new Texture2D(_roomEnrichment.PreviewWidth, _roomEnrichment.PreviewHeight);
		ImageConversion.LoadImage(previewTexture, Convert.FromBase64String(_roomEnrichment.PreviewTextureString));
		return previewTexture;
	}

	private void SetSortingOrders()
	{
		// Each named child is paired with an order number under _sortingManagerId, from the
		// connect line at 0 up to the two descriptions at 7; the tooltip parts are numbered from 0
		// again.
		SortingManagerElement sortingManagerElement = new SortingManagerElement();
		sortingManagerElement.ElementId = _sortingManagerId;
		sortingManagerElement.ElementGameObject = base.gameObject;
		UnityEngine.GameObject toolTipBackground = Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "ToolTippBackground");
		UnityEngine.GameObject connectButton = Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "BorderBtnConnect");
		UnityEngine.GameObject disconnectButton = Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "BorderBtnDisconnect");
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "ConnectLine"), 0));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "ActiveSphere"), 1));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "ActiveSphereButtonBackground"), 2));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "BorderSphere"), 3));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "InnerSphere"), 4));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(toolTipBackground, 0));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(toolTipBackground, "TTSubText"), 1));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(toolTipBackground, "TTText"), 1));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(connectButton, 5));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(disconnectButton, 5));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(connectButton, "Sphere"), 5));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(disconnectButton, "Sphere"), 5));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(connectButton, "Icon"), 6));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(disconnectButton, "Icon"), 6));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "ButtonDescription"), 7));
		sortingManagerElement.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(base.gameObject, "ButtonSubDescription"), 7));
		Singleton<SortingManager>.Instance.AddControllerSortingElement(sortingManagerElement);
	}

	private void Start()
	{
	}

	private void Update()
	{
		// The thumbnail is applied again each frame until a preview string is stored, then the
		// refresh stops.
		if (_isInitialized && _refreshRoom && _roomEnrichment != null)
		{
			Texture2D previewThumb = GetPreviewThumb();
			SetInnerSphereTexture(previewThumb);
			_refreshRoom = string.IsNullOrEmpty(_roomEnrichment.PreviewTextureString);
		}
		if (_connectedObject != null)
		{
			// A connected room follows the main room every frame at its slot, mapped from the main
			// room's local space into world space.
			Vector3 newPos = _connectedObject.transform.TransformPoint(_relativeConnectedPosition);
			SetPosition(newPos, false);
			if (ConnectLine != null)
			{
				Vector3 direction = _connectedObject.transform.position - _btnDisconnect.transform.position;
				float index = 0f;
				// GetComponentsInChildren includes ConnectLine's own transform and skips inactive
				// children. With 5 transforms the points sit at 0, 1/7, 2/7, 3/7 and 4/7 of the
				// way from the disconnect button toward the main room, stopping short of it.
				float count = ConnectLine.GetComponentsInChildren<Transform>().Length;
				Transform[] linePoints = ConnectLine.GetComponentsInChildren<Transform>();
				foreach (Transform point in linePoints)
				{
					point.position = _btnDisconnect.transform.position + direction * index / (count + 2f);
					index += 1f;
				}
			}
		}
		// The base update runs after this frame's position has been set.
		base.Update();
	}
}
