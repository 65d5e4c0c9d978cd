/*
 * Builds and drives one clickable room entry for quick navigation. The owner constructs it with a
 * parent object, may call SetPosition, then calls Init with a room id. Init instantiates the
 * "RoomConnector" template once, wires the template's background InputItem, and fills the name and
 * placement from the room's enrichment. Hover, press and leave recolor the name text, and a click
 * raises OnQuickNavigationItemClick with the room id. The preview image is decoded later by
 * Update, which the owner must keep calling for the picture to appear.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuickNavigationItem
{
	public class OnQuickNavigationItemClickEvent : UnityEvent<Guid>
	{
	}

	private Guid _roomId = Guid.Empty;

	private GameObject _gameObject;

	private Text _text;

	private Material _previewMaterial;

	private InputItem _inputItem;

	private bool _needToUpdatePreview;

	private GameObject _parent;

	/// <summary>
	/// Text color restored on leave; OnEnterRoomConnector overwrites it with the template's
	/// RawImage color, so it changes after the first hover.
	/// </summary>
	private Color32 _initColor = Colors.DefaultBGColor;

	public OnQuickNavigationItemClickEvent OnQuickNavigationItemClick = new OnQuickNavigationItemClickEvent();

	public UnityEvent OnQuickNavigationItemLeave = new UnityEvent();

	/// <summary>
	/// Applied only inside InitContent, so SetPosition has to be called before Init to move the
	/// item.
	/// </summary>
	private Vector3 _position = Vector3.zero;

	private Guid _sortingOrderGuid = Guid.Empty;

	public QuickNavigationItem(GameObject parent)
	{
		_parent = parent;
	}

	public void Init(Guid RoomId)
	{
		_roomId = RoomId;
		// Content is filled only when a game object exists, so a missing template leaves the item
		// empty and nothing else happens.
		if (InitGameobject())
		{
			InitContent();
		}
	}

	public void SetPosition(Vector3 position)
	{
		_position = position;
	}

	private bool InitGameobject()
	{
		// The template is instantiated only on the first Init; later calls reuse the same object
		// and only redo sorting layers and content.
		if (_gameObject == null)
		{
			UnityEngine.GameObject template = Singleton<Experience>.Instance.GetTemplate("RoomConnector");
			if (template != null)
			{
				_gameObject = UnityEngine.Object.Instantiate(template, _parent.transform);
				if (_gameObject != null)
				{
					_gameObject.transform.rotation = Quaternion.identity;
					_gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.001f);
					UnityEngine.GameObject nameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_gameObject, "RoomConnectorName");
					if (nameObject != null)
					{
						_text = nameObject.GetComponent<Text>();
						_text.color = _initColor;
					}
					UnityEngine.GameObject previewObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_gameObject, "RoomPreview");
					if (previewObject != null)
					{
						_previewMaterial = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(previewObject);
					}
					UnityEngine.GameObject backgroundObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_gameObject, "BackgroundImage");
					if (backgroundObject != null)
					{
						_inputItem = backgroundObject.GetComponent<InputItem>();
						if (_inputItem != null)
						{
							_inputItem.OnEnter.AddListener(OnEnterRoomConnector);
							_inputItem.OnLeave.AddListener(OnLeaveRoomConnector);
							_inputItem.OnDown.AddListener(OnDownRoomConnector);
							_inputItem.OnClick.AddListener(delegate
							{
								OnClickRoomConnector();
							});
						}
						// The background collider's width becomes 255 local units while its height
						// and depth stay as in the template.
						if (GetCollider() != null)
						{
							((BoxCollider)GetCollider()).size = new Vector3(255f, ((BoxCollider)GetCollider()).size.y, ((BoxCollider)GetCollider()).size.z);
						}
					}
				}
			}
		}
		// Sorting layers are changed only for a real room id, so an item initialized with
		// Guid.Empty keeps the template's layers.
		if (_gameObject != null && _roomId != Guid.Empty)
		{
			if (_gameObject.GetComponent<Canvas>() != null)
			{
				_gameObject.GetComponent<Canvas>().sortingLayerName = "InFrontOfUI";
			}
			UnityEngine.GameObject roomPreview = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_gameObject, "RoomPreview");
			if (roomPreview != null && roomPreview.GetComponent<MeshRenderer>() != null)
			{
				roomPreview.GetComponent<MeshRenderer>().sortingLayerName = "InFrontOfUI";
			}
		}
		return _gameObject != null;
	}

	private void InitContent()
	{
		IRoomProps roomProps = Singleton<Experience>.Instance.GetEnrichment(_roomId) as IRoomProps;
		// An id whose enrichment isn't room data hides the item instead of showing an empty entry.
		if (roomProps != null)
		{
			if (_text != null)
			{
				_text.text = (roomProps as IEnrichmentProps).Name;
			}
			// Decoding the preview is left to the next Update call rather than done here.
			_needToUpdatePreview = true;
			_gameObject.transform.localPosition = _position;
			_gameObject.transform.rotation = Singleton<ControllerManager>.Instance.GetControllerGameObject().transform.rotation;
			_gameObject.SetActive(true);
		}
		else
		{
			_gameObject.SetActive(false);
		}
	}

	private void UpdateDefaultColor(Color32 color)
	{
		_initColor = color;
		_inputItem.ColorDefault = _initColor;
	}

	private void OnClickRoomConnector()
	{
		OnQuickNavigationItemClick.Invoke(_roomId);
	}

	private void OnEnterRoomConnector()
	{
		RawImage rawImage = _gameObject.GetComponent<RawImage>();
		if (rawImage != null && _text != null)
		{
			// Makes the background's current color the default, so both the leave handler and the
			// InputItem fall back to it.
			UpdateDefaultColor(rawImage.color);
			_text.color = Colors.HoverBGColor;
		}
	}

	private void OnLeaveRoomConnector()
	{
		if (_text != null)
		{
			_text.color = _initColor;
		}
		OnQuickNavigationItemLeave.Invoke();
	}

	private void OnDownRoomConnector()
	{
		if (_text != null)
		{
			_text.color = Colors.PressedBGColor;
		}
	}

	public Collider GetCollider()
	{
		UnityEngine.GameObject backgroundObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_gameObject, "BackgroundImage");
		if (backgroundObject != null)
		{
			return backgroundObject.GetComponent<Collider>();
		}
		return null;
	}

	public void Update()
	{
		if (_needToUpdatePreview && _previewMaterial != null)
		{
			IRoomProps roomProps = Singleton<Experience>.Instance.GetEnrichment(_roomId) as IRoomProps;
			if (roomProps != null)
			{
				// LoadImage resizes the texture to the decoded image, so the stored width and
				// height only give its starting size.
				Texture2D previewTexture = new Texture2D(roomProps.PreviewWidth, roomProps.PreviewHeight);
				ImageConversion.LoadImage(previewTexture, Convert.FromBase64String(roomProps.PreviewTextureString));
				_previewMaterial.mainTexture = previewTexture;
			}
			// The flag is cleared even when the room data is gone, so a failed lookup isn't
			// retried every frame; a missing material keeps the flag set.
			_needToUpdatePreview = false;
		}
	}
}
