/*
 * Fills in the room edit control from the current experience's room, and keeps its look and
 * tooltips in step with it. Init must run first: it reads the room's enrichment, sets the label,
 * rebuilds the two sub buttons, hooks the activation and hover listeners, and registers the
 * sphere's parts with the SortingManager. Init or Reset sets a flag that Update reads once, on the
 * next frame, to draw the room's stored preview on the inner sphere. The two sub buttons close the
 * control and then raise OnBack or OnChangeBackground for the world editor to handle.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Sphere control of the room being edited. It shows the room's name and preview, and its sub
/// buttons go back to the world editor or change the room's background.
/// </summary>
public class RoomEditControl : SphereButton
{
	/// <summary>
	/// Set by Init; every lookup in the experience uses this id.
	/// </summary>
	private Guid _roomId = Guid.Empty;

	/// <summary>
	/// Null when the id does not belong to a room, and then the preview is never loaded.
	/// </summary>
	private IRoomProps _roomEnrichment;

	/// <summary>
	/// Set to true only when _roomEnrichment is non-null, so Update can read the room's preview
	/// string without a null check.
	/// </summary>
	private bool _refreshRoom;

	public UnityEvent OnBack = new UnityEvent();

	public UnityEvent OnChangeBackground = new UnityEvent();

	public RoomEditControl()
	{
		_type = ControllerItem.ItemType.RoomEdit;
	}

	protected void InternalOnSubBackClick()
	{
		// The control is closed before the event is raised, so a handler that opens another view
		// finds it already closed.
		Deactivate();
		OnBack.Invoke();
	}

	protected void InternalOnSubChangeBackgroundClick()
	{
		Deactivate();
		OnChangeBackground.Invoke();
	}

	private void InternalOnActivated()
	{
		// While the control is active it is drawn on the Top layer instead of the Controller
		// layer, so other controls do not hide it.
		Singleton<SortingManager>.Instance.SetElementToLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller, SortingManagerElement.SortingLayers.Top);
	}

	private void InternalOnDeactivated()
	{
		Singleton<SortingManager>.Instance.ResetElementLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller);
	}

	private void OnHoverSubButtons(string id)
	{
		// With id X the keys are "TT_X_HEADER" and "TT_X_TEXT"; when the default " " comes back,
		// Trim turns it into an empty string.
		string headerText = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_HEADER", " ");
		headerText = headerText.Trim();
		string bodyText = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_TEXT", " ");
		bodyText = bodyText.Trim();
		SetToolTippText(headerText, bodyText);
	}

	/// <summary>
	/// Runs again when the control is reused for another room, so the listeners are replaced
	/// rather than added twice.
	/// </summary>
	public void Init(Guid roomId)
	{
		_roomId = roomId;
		_roomEnrichment = Singleton<Experience>.Instance.GetEnrichment(_roomId) as IRoomProps;
		IEnrichmentProps enrichment = Singleton<Experience>.Instance.GetEnrichment(_roomId);
		if (enrichment != null)
		{
			// The room's position in the experience is the main text, and the room's name is the
			// second line.
			SetText(Singleton<Experience>.Instance.GetRoomPosition(_roomId).ToString(), enrichment.Name);
		}
		InitSpheres(false);
		HideAllSubButtons();
		AddSubButton("RoomEdit_CT_Back", 0, Singleton<ControllerManager>.Instance.GetIcon("ic_arrow_left"), InternalOnSubBackClick);
		AddSubButton("RoomEdit_CT_ChangeBackground", 1, Singleton<ControllerManager>.Instance.GetIcon("ic_panorama_white"), InternalOnSubChangeBackgroundClick);
		OnSphereButtonActivated.RemoveListener(InternalOnActivated);
		OnSphereButtonActivated.AddListener(InternalOnActivated);
		OnSphereButtonDeactivated.RemoveListener(InternalOnDeactivated);
		OnSphereButtonDeactivated.AddListener(InternalOnDeactivated);
		OnHoverSubButton.RemoveListener(OnHoverSubButtons);
		OnHoverSubButton.AddListener(OnHoverSubButtons);
		_defaultTextOverrideSortung = true;
		_colorTextActive = Colors.HoverBGColor;
		ButtonActiveMovementZ = 10f;
		// The preview is drawn by the next Update, not here.
		_refreshRoom = _roomEnrichment != null;
		SetSortingOrders();
	}

	/// <summary>
	/// Called after the background was replaced: the preview is loaded again from the room.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		// Asks for the preview to be drawn again, because the background change wrote a new one to
		// the room.
		_refreshRoom = _roomEnrichment != null;
	}

	private Texture2D GetPreviewThumb()
	{
		// The stored preview size is only a starting size; LoadImage sizes the texture to the
		// decoded image.
		Texture2D previewTexture = new Texture2D(_roomEnrichment.PreviewWidth, _roomEnrichment.PreviewHeight);
		ImageConversion.LoadImage(previewTexture, Convert.FromBase64String(_roomEnrichment.PreviewTextureString));
		return previewTexture;
	}

	private void SetSortingOrders()
	{
		SortingManagerElement element = new SortingManagerElement
		{
			ElementId = _sortingManagerId,
			ElementGameObject = gameObject
		};

		GameObject tooltipper = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "ToolTippBackground");
		// The order numbers are relative inside this element: the icon and both descriptions share
		// 4, above the spheres at 0 to 3. The tooltip texts at 1 sit above the tooltip background
		// at 0.
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "ActiveSphere"), 0));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "ActiveSphereButtonBackground"), 1));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "BorderSphere"), 2));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "InnerSphere"), 3));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "Icon"), 4));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "ButtonDescription"), 4));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "ButtonSubDescription"), 4));
		element.AddSubElement(new SortingManagerSubElement(tooltipper, 0));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(tooltipper, "TTSubText"), 1));
		element.AddSubElement(new SortingManagerSubElement(Singleton<GUIHelper>.Instance.GetChildFromGameObject(tooltipper, "TTText"), 1));
		Singleton<SortingManager>.Instance.AddControllerSortingElement(element);
	}

	/// <summary>
	/// A room without a stored preview keeps its sphere texture; the preview is written when the
	/// background is set.
	/// </summary>
	private void Update()
	{
		if (_refreshRoom && !string.IsNullOrEmpty(_roomEnrichment.PreviewTextureString))
		{
			SetInnerSphereTexture(GetPreviewThumb());
		}
		// Cleared every frame, so each Init or Reset tries the preview only once; a room without a
		// preview is not checked again.
		_refreshRoom = false;
		base.Update();
	}
}
