/*
 * Connects one room connector's UI objects to its RoomConnectorEnrichment and to the room it leads
 * to. Init resolves the connected room, caches the BackgroundImage InputItem, the InputField and
 * its text, the RoomConnectorName text and the RoomPreview material, then subscribes hover, leave,
 * press and click handlers. Clicks are forwarded with the room and connector IDs to listeners
 * registered through AddOnClickListener, and finishing an edit in the input field writes the name
 * back to the enrichment. UpdateRoomName, UpdateRoomPreview and SetBackground refresh the view
 * from the model when called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// ViewModel for RoomConnectorEnrichments
/// </summary>
public class RoomConnectorViewModel
{
    /// <summary>
    /// Signature for click listeners: receives the connected room's ID and this connector's ID.
    /// </summary>
    public delegate void OnConnectorDelegate(Guid roomId, Guid connectorID);

    private Guid _roomId = Guid.Empty;
    private Guid _connectorId = Guid.Empty;
    private Text _text = null;
    private Text _inputFieldText = null;
    private InputField _inputField = null;
    private Material _previewMaterial = null;
    private InputItem _inputItem = null;
    private RoomEnrichment _room = null;
    private Player_Room _roomPlayer = null;
    /// <summary>
    /// Colour the texts return to on leave; its alpha is also used for the hover and press colours.
    /// </summary>
    private Color32 _initColor = (Color32)Colors.DefaultBGColor;

    /// <summary>
    /// Private relay: clicks on the InputItem invoke it, and it runs every listener added by
    /// AddOnClickListener.
    /// </summary>
    private UnityEvent OnClick = new UnityEvent();

    public RoomConnectorViewModel(Guid connectorId)
    {
        // Looks the connector up as a GameObject named after its GUID string; if none is found,
        // Init still resolves the IDs but caches no UI references.
        GameObject roomConnectorObject = GameObject.Find(connectorId.ToString());
        Init(connectorId, roomConnectorObject);
    }

    public RoomConnectorViewModel(Guid connectorId, GameObject roomConnectorGameObject)
    {
        Init(connectorId, roomConnectorGameObject);
    }

    /// <summary>
    /// Update the RoomName of the Enrichment
    /// </summary>
    public void UpdateRoomName()
    {
        // Skipped when the connected room did not resolve; otherwise the connector's Name
        // overwrites both the input field and the plain text.
        if (_room != null)
        {
            RoomConnectorEnrichment connectorEnrichment = Singleton<Experience>.Instance.GetEnrichment(_connectorId) as RoomConnectorEnrichment;
            if(_inputField != null)
            {
                _inputField.text = connectorEnrichment.Name;
            }
            if(_text != null)
            {
                _text.text = connectorEnrichment.Name;
            }
        }
    }

    /// <summary>
    /// Set the RoomName to the Input
    /// If input is empty, set the default roomname
    /// </summary>
    public void SetRoomName()
    {
        if (_room != null && _inputFieldText != null)
        {
            RoomConnectorEnrichment connectorEnrichment = Singleton<Experience>.Instance.GetEnrichment(_connectorId) as RoomConnectorEnrichment;
            // if roomconnector name is empty, set default value
            if (string.IsNullOrEmpty(_inputFieldText.text))
            {
                IEnrichmentProps connectedRoom = Singleton<Experience>.Instance.GetEnrichment(connectorEnrichment.ConnectedRoomId);
                if (string.IsNullOrEmpty(connectorEnrichment.Name))
                {
                    _inputFieldText.text = connectedRoom.Name;
                }
                else
                {
                    _inputFieldText.text = connectorEnrichment.Name;
                }
            }
            // set inputfield value to roomconnector enrichment
            connectorEnrichment.Name = _inputFieldText.text;
        }
    }

    /// <summary>
    /// Update the Room preview texture from the connected room (if it exists)
    /// or from the room attributes
    /// </summary>
    public void UpdateRoomPreview()
    {
        // The room player is looked up lazily and cached once it is found.
        if (_roomPlayer == null)
        {
            _roomPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_roomId) as Player_Room;
        }
        // The live room player's preview texture takes priority; the stored Base64 image is used
        // only when no room player exists.
        if (_roomPlayer != null && _previewMaterial != null)
        {
            _previewMaterial.mainTexture = _roomPlayer.GetPreviewTexture();
        }
        else if (_roomPlayer == null && _room != null && _previewMaterial != null)
        {
            // The width and height only size the texture up front; LoadImage replaces its size and
            // contents with those of the decoded image.
            Texture2D texture = new Texture2D(_room.PreviewWidth, _room.PreviewHeight);
            ImageConversion.LoadImage(texture, Convert.FromBase64String(_room.PreviewTextureString));
            _previewMaterial.mainTexture = texture;
        }
    }

    /// <summary>
    /// update default color for selected roomconnector
    /// </summary>
    /// <param name="color">Color</param>
    public void UpdateDefaultColor(Color32 color)
    {
        _initColor = color;
        if (_inputItem != null)
        {
            // Hover and pressed colours keep their RGB and take only the new alpha.
            _inputItem.ColorDefault = _initColor;
            _inputItem.ColorOver.a = color.a;
            _inputItem.ColorDown.a = color.a;
        }
    }

    /// <summary>
    /// Add OnClick Action
    /// </summary>
    /// <param name="listener">OnConnectorDelegate</param>
    public void AddOnClickListener(OnConnectorDelegate listener)
    {
        // Listeners are registered only when a BackgroundImage InputItem exists, since it is the
        // only thing that fires the relay; each listener receives the IDs held at click time.
        if (_inputItem != null && listener != null)
        {
            OnClick.AddListener(() =>
            {
                listener(_roomId, _connectorId);
            });
        }
    }

    // Init Button and set References
    private void Init(Guid connectorId, GameObject roomConnectorGameObject)
    {
        // set other enrichment ids
        _roomId = Singleton<Experience>.Instance.GetConnectedRoomId(connectorId);
        // Null when the connector has no resolvable room; UpdateRoomName and SetRoomName then do
        // nothing.
        _room = Singleton<Experience>.Instance.GetEnrichment(_roomId) as RoomEnrichment;
        _connectorId = connectorId;

        // set GameObject References
        if (roomConnectorGameObject != null)
        {
            GameObject backgroundImage = Singleton<GUIHelper>.Instance.GetChildFromGameObject(roomConnectorGameObject, "BackgroundImage");
            if (backgroundImage != null)
            {
                _inputItem = backgroundImage.GetComponent<InputItem>();
            }
            GameObject inputFieldGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(roomConnectorGameObject, "InputField");
            if (inputFieldGameObject != null)
            {
                _inputField = inputFieldGameObject.GetComponent<InputField>();
                if (_inputField)
                {
                    // add Listener for selecting the inputfield
                    _inputField.onEndEdit.AddListener((string a) => { SetRoomName(); });
                    InputItem inputFieldInputItem = _inputField.GetComponent<InputItem>();
                    if (inputFieldInputItem)
                    {
                        // Added after SetRoomName and so runs after it, returning the field's
                        // InputItem to its default state once editing ends.
                        _inputField.onEndEdit.AddListener((string a) => { inputFieldInputItem.SetItemStateDefault(); });
                    }
                    // The displayed Text component, not InputField.text, is what SetRoomName reads
                    // and rewrites and what the hover and press handlers recolour.
                    _inputFieldText = _inputField.textComponent;
                }
            }
            GameObject textGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(roomConnectorGameObject, "RoomConnectorName");
            if (textGameObject != null)
            {
                _text = textGameObject.GetComponent<Text>();
            }
            GameObject roomPreviewGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(roomConnectorGameObject, "RoomPreview");
            if (roomPreviewGameObject != null)
            {
                _previewMaterial = Singleton<GUIHelper>.Instance.GetMaterialFromGameObject(roomPreviewGameObject);
            }

            // Runs only when a GameObject was given, after the references have been cached.
            SetBackground();
        }

        // Add Default Listener
        if (_inputItem != null)
        {
            // Hover, leave and press only recolour the two texts, and they do nothing unless both
            // _text and _inputFieldText were found.
            _inputItem.OnEnter.AddListener(OnEnterRoomConnector);
            _inputItem.OnLeave.AddListener(OnLeaveRoomConnector);
            _inputItem.OnDown.AddListener(OnDownRoomConnector);
            _inputItem.OnClick.AddListener(() => { OnClickRoomConnector(_roomId); });
        }
    }

    public void SetBackground()
    {
        // Does nothing until the connector's player exists and both backgrounds resolve; exactly
        // one of the two is left active.
        Player_RoomConnector connectorPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_connectorId) as Player_RoomConnector;
        if (connectorPlayer != null)
        {
            GameObject enabledBackground = Singleton<GUIHelper>.Instance.GetChildFromGameObject(connectorPlayer.gameObject, "BackgroundImage");
            GameObject disabledBackground = Singleton<GUIHelper>.Instance.GetChildFromGameObject(connectorPlayer.gameObject, "BackgroundImage_Disabled");
            RoomConnectorEnrichment connectorEnrichment = Singleton<Experience>.Instance.GetEnrichment(_connectorId) as RoomConnectorEnrichment;
            if (enabledBackground != null && disabledBackground != null && connectorEnrichment != null)
            {
                // Only the Disabled mode, which the editor's visibility button sets, shows the
                // disabled background; every other mode shows the normal one.
                if (connectorEnrichment.VisibilityMode == VisibilityMode.Disabled)
                {
                    enabledBackground.SetActive(false);
                    disabledBackground.SetActive(true);
                }
                else
                {
                    enabledBackground.SetActive(true);
                    disabledBackground.SetActive(false);
                }
            }
        }
    }

    // hide the menu and open the selected room
    private void OnClickRoomConnector(Guid roomId)
    {
        // The texts are reset to the default colour first, then the relay runs the registered
        // listeners.
        OnLeaveRoomConnector();
        OnClick.Invoke();
    }

    // Update texts color on enter
    private void OnEnterRoomConnector()
    {
        // Finds the connector again by name rather than using the object passed to Init.
        GameObject roomConnectorObject = GameObject.Find(_connectorId.ToString());
        GameObject backgroundImageGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(roomConnectorObject, "BackgroundImage");
        if (backgroundImageGameObject != null)
        {
            RawImage backgroundRawimage = backgroundImageGameObject.GetComponent<RawImage>();
            if (backgroundRawimage != null && _text != null && _inputFieldText != null)
            {
                // The hover alpha comes from the previous default, because UpdateDefaultColor
                // below replaces _initColor with the background's current colour only afterwards;
                // that new colour is what OnLeaveRoomConnector later restores.
                Color32 temp = (Color32)Colors.HoverBGColor;
                temp.a = _initColor.a;
                UpdateDefaultColor((Color32)backgroundRawimage.color);
                _text.color = temp;
                _inputFieldText.color = temp;
            }
        }
    }

    // Set texts color to default color on leave
    private void OnLeaveRoomConnector()
    {
        if (_text != null && _inputFieldText != null)
        {
            _text.color = _initColor;
            _inputFieldText.color = _initColor;
        }
    }

    // Set texts color to pressed color on down
    private void OnDownRoomConnector()
    {
        if (_text != null && _inputFieldText != null)
        {
            // Same alpha rule as hover: the pressed RGB with the default colour's alpha.
            Color32 temp = (Color32)Colors.PressedBGColor;
            temp.a = _initColor.a;
            _text.color = temp;
            _inputFieldText.color = temp;
        }
    }
}
