using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Sphere control for one experience in the welcome menus. It shows the experience's name and
/// preview, and its sub buttons edit or delete it; in the player they also start a live
/// presentation of it, or join one that is running.
/// </summary>
public class VRXControl : SphereButton
{
	private ExperienceManager.UserExperience _userExperience;

	private bool _isCreate;

	private bool _isLivePresented;

	private bool _refreshPreview;

	public UnityEvent OnSubEditClick = new UnityEvent();

	public UnityEvent OnSubShareClick = new UnityEvent();

	public UnityEvent OnSubDeleteClick = new UnityEvent();

	public UnityEvent OnSubLivePresentationClick = new UnityEvent();

	public UnityEvent OnSubJoinLivePresentationClick = new UnityEvent();

	/// <summary>
	/// Set by ExperienceManager when a presenter of this experience is found or lost. The sub
	/// buttons only follow after SwitchStartAndJoinLivePresentation.
	/// </summary>
	public bool IsLivePresented
	{
		get
		{
			return _isLivePresented;
		}
		set
		{
			_isLivePresented = value;
		}
	}

	public VRXControl()
	{
		_type = ControllerItem.ItemType.VRX;
	}

	protected void InternalOnSubEditClick()
	{
		Deactivate();
		OnSubEditClick.Invoke();
	}

	protected void InternalOnSubLivePresentationClick()
	{
		Deactivate();
		OnSubLivePresentationClick.Invoke();
	}

	protected void InternalOnSubJoinLivePresentationClick()
	{
		Deactivate();
		OnSubJoinLivePresentationClick.Invoke();
	}

	/// <summary>
	/// Deleting removes the file, so, as for a room, it asks first: Ok and Cancel take slots 0 and
	/// 1 until one of them is clicked.
	/// </summary>
	protected void InternalOnSubDeleteClick()
	{
		HideAllSubButtons();
		AddSubButton("Welcome_CT_VRXDelete_Ok", 0, Singleton<ControllerManager>.Instance.GetIcon("ic_okay"), InternalOnDeleteOkClick);
		AddSubButton("Welcome_CT_VRXDelete_Cancel", 1, Singleton<ControllerManager>.Instance.GetIcon("ic_cancel"), InternalOnDeleteCancelClick);
	}

	private void InternalOnDeleteOkClick()
	{
		Deactivate();
		OnSubDeleteClick.Invoke();
	}

	private void InternalOnDeleteCancelClick()
	{
		SetSubButtons();
	}

	private void InternalOnActivated()
	{
		Singleton<SortingManager>.Instance.SetElementToLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller, SortingManagerElement.SortingLayers.Top);
	}

	/// <summary>
	/// Leaving while a deletion is still unconfirmed brings the normal sub buttons back.
	/// </summary>
	private void InternalOnDeactivated()
	{
		Singleton<SortingManager>.Instance.ResetElementLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller);
		if (GetSubButton("Welcome_CT_VRXDelete_Ok") != null)
		{
			SetSubButtons();
		}
	}

	private void OnHoverSubButtons(string id)
	{
		string headerText = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_HEADER", " ");
		headerText = headerText.Trim();
		string bodyText = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_TEXT", " ");
		bodyText = bodyText.Trim();
		SetToolTippText(headerText, bodyText);
	}

	/// <summary>
	/// The editor (isCreate) offers edit and delete. The player adds the live presentation slot,
	/// which starts a presentation or, while one of this experience runs, joins it.
	/// </summary>
	private void SetSubButtons()
	{
		HideAllSubButtons();
		AddSubButton("Welcome_CT_VRXEdit", 0, Singleton<ControllerManager>.Instance.GetIcon("SubRoomEdit"), InternalOnSubEditClick);
		AddSubButton("Welcome_CT_VRXDelete", 1, Singleton<ControllerManager>.Instance.GetIcon("SubRoomRemove"), InternalOnSubDeleteClick);
		if (!_isCreate)
		{
			if (_isLivePresented)
			{
				AddSubButton("Welcome_CT_VRXJoinLivePresentation", 7, Singleton<ControllerManager>.Instance.GetIcon("ic_presentation_join_black"), InternalOnSubJoinLivePresentationClick);
			}
			else
			{
				AddSubButton("Welcome_CT_VRXLivePresentation", 7, Singleton<ControllerManager>.Instance.GetIcon("ic_presentation_play_black"), InternalOnSubLivePresentationClick);
			}
		}
	}

	public void SwitchStartAndJoinLivePresentation()
	{
		if (!_isCreate)
		{
			SetSubButtons();
		}
	}

	public void Init(ExperienceManager.UserExperience uExp, bool isCreate)
	{
		_userExperience = uExp;
		_isCreate = isCreate;
		SetText(uExp.Name, string.Empty);
		InitSpheres(false);
		SetSubButtons();
		OnSphereButtonActivated.RemoveListener(InternalOnActivated);
		OnSphereButtonActivated.AddListener(InternalOnActivated);
		OnSphereButtonDeactivated.RemoveListener(InternalOnDeactivated);
		OnSphereButtonDeactivated.AddListener(InternalOnDeactivated);
		OnHoverSubButton.RemoveListener(OnHoverSubButtons);
		OnHoverSubButton.AddListener(OnHoverSubButtons);
		_defaultTextOverrideSortung = true;
		_colorTextActive = Colors.HoverBGColor;
		ButtonActiveMovementZ = 10f;
		_refreshPreview = !string.IsNullOrEmpty(uExp.Preview);
		SetSortingOrders();
	}

	/// <summary>
	/// The preview is the Base64 JPEG of the experience's first room, as ExperienceManager keeps
	/// it with the recent list.
	/// </summary>
	private Texture2D GetPreviewThumb()
	{
		Texture2D previewTexture = new Texture2D(10, 10);
		ImageConversion.LoadImage(previewTexture, Convert.FromBase64String(_userExperience.Preview));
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

	private void Update()
	{
		if (_refreshPreview)
		{
			SetInnerSphereTexture(GetPreviewThumb());
			_refreshPreview = false;
		}
		base.Update();
	}
}
