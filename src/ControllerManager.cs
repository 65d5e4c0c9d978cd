using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

using System;

/// <summary>
/// A Wrapper for the Visual Controller
/// Offers helpers for common operations related to the controller
/// </summary>
[RequireComponent(typeof(ControllerItemFactory))]
public class ControllerManager : Singleton<ControllerManager>
{
    #region Structs for callbacks 
    /// <summary>
    /// A set of callbacks for VRX object controls 
    /// </summary>
    public struct VRXControlCallback
    {
        public UnityAction onClick;
        public UnityAction onSubEditClick;
        public UnityAction onSubShareClick;
        public UnityAction onSubDeleteClick;
        public UnityAction onSubLivePresentationClick;
        public UnityAction onSubJoinLivePresentationClick;
    }


    /// <summary>
    /// A set of callbacks for media file objects 
    /// </summary>
    public struct MediaFileButtonCallback
    {
        public UnityAction onClick;
    }

    /// <summary>
    /// A set of callbacks for room control utilities
    /// </summary>
    public struct RoomControlCallback
    {
        public UnityAction onSubEditClick;
        public UnityAction onSubConnectorClick;
        public UnityAction onSubAddRoomClick;
        public UnityAction onSubRemoveClick;
        public UnityAction onActivated;
        public UnityAction onDeactivated;
        public UnityAction onConnect;
        public UnityAction onDisconnect;
        public UnityAction onMoved;
    }

    /// <summary>
    /// A set of callbacks for room edit controls
    /// </summary>
    public struct RoomEditControlCallback
    {
        public UnityAction onClick;
        public UnityAction onSubBackClick;
        public UnityAction onSubChangeBackgroundClick;
        public UnityAction onSubTrimClick;
        public UnityAction onSubEnrichmentClick;
        public UnityAction onSubRoomActionClick;
        public UnityAction onActivated;
        public UnityAction onDeactivated;
    }
    #endregion Structs 

    /// <summary>
    /// A set of default positions for the controller depending on the Scene
    /// </summary>
    public static Vector3 GetDefaultControllerPosition_Play() { return new Vector3(0, -1.5f, 5); }
    public static Vector3 GetDefaultControllerPosition_World() { return new Vector3(0, 0, 800); }

    // A dictionary of current items intended to reuse as much components and elements when 
    // given the state of modification the controlling user has attributed to the suite
    Dictionary<string, ControllerItem> _currentItems = new Dictionary<string, ControllerItem>();

    /// <summary> 
    /// The attached Controller Factory
    /// </summary>
    ControllerItemFactory _controllerItemFactory { get { return gameObject.GetComponent<ControllerItemFactory>(); } }

    /// <summary> 
    /// A reference to the icon objects
    /// </summary>
    GameObject _iconsParent;
    Dictionary<string, Texture2D> _icons = new Dictionary<string, Texture2D>();

    // Headline and Subline objects
    GameObject _headlineGo;
    GameObject _sublineGo;

    // A List of ordered element ids 
    List<string> _orderedItems = new List<string>();
    // A dictionary of calculated degree values per item
    // Primarily use for scaling by the vr aspect 
    Dictionary<string, double> _positionDegree = new Dictionary<string, double>();
    // The last calculated position for the current rebuild loop
    Dictionary<string, Vector3> _positions = new Dictionary<string, Vector3>();
    // default offset in Y 
    float _offsetY;
    // Current Layout centered around one element id, i.e. `share` in the play scene, `join` in the social room ...
    string _layoutCenter = string.Empty;
    // The current text shown as headline 
    string _headline = string.Empty;
    // The current text directly below the headline 
    string _subline = string.Empty;
    /// <summary>
    /// Set by SetHeadline and consumed once by the next UpdateText.
    /// </summary>
    bool _updateText = false;

    /// <summary>
    /// Set by TriggerRebuildLayout and consumed by the next Update.
    /// </summary>
    bool _triggerRebuild = false;

    /// <summary>
    /// Cleared by HideAllElements when a cached object was destroyed; only ClearAll sets it back.
    /// </summary>
    bool _isValid = true;

    /// <summary> 
    /// Sets the offset applied in the Y axis in correspondence to the position of the companion
    /// </summary>
    public float OffsetY { set { _offsetY = value; } }

    public bool Valid { get { return _isValid; } }

    /// <summary> 
    /// Queries the Transformation matrix for the room control that represents this room in the room edit mode
    /// </summary>
    public Matrix4x4 GetRoomEditControlMatrix(){
        ControllerItem roomItem = null;
        // Room edit controls are looked up under "EDIT_" plus the current room id, so they must be
        // added with that id to be found here.
        string key = "EDIT_" + EditSceneManager.Instance.CurrentRoomID.ToString();
        _currentItems.TryGetValue(key, out roomItem);

        if (roomItem != null){
            return roomItem.gameObject.transform.localToWorldMatrix;
        }

        // Matrix4x4.zero marks that no such control is cached; callers must test for it rather
        // than use it as a transform.
        return Matrix4x4.zero;
    }
    
    /// <summary> 
    /// Clears the internal dictionary of current (cached) items and marks this instance as `Valid` again
    /// This is done when a scene was suddenly unloaded
    /// </summary>
    public void ClearAll()
    {
        // The item cache is emptied together with the ordered ids and the per-item layout data.
        _currentItems.Clear();
        _orderedItems.Clear();
        _positions.Clear();
        _positionDegree.Clear();

        _isValid = true;
    }

    /// <summary> 
    /// HIdes all elements in the controller (i.e. deactivates their child shapes )
    /// </summary>
    public void HideAllElements()
    {
        foreach (var item in _currentItems.Values)
        {
			// Unity's overloaded == reports a destroyed object as null, so this catches cached
			// items whose objects are gone. _isValid then stays false until ClearAll.
			if (item == null || item.gameObject == null)
			{
				Debug.Log("Why is this GameObject destroyed?");
				_isValid = false;
			}
			else if (item != null)
			{
				item.gameObject.SetActive(false);
			}
        }

        if (_headlineGo != null)
        {
            _headlineGo.SetActive(false);
        }
    }

    /// <summary> 
    /// Hide a specific element by `id`, if existing in the current list of items 
    /// </summary>
    public void HideElement(string id)
    {
        if (_currentItems.ContainsKey(id))
        {
            _currentItems[id].gameObject.SetActive(false);
        }
    }

    /// <summary> 
    /// Hides all elements matching a specific type (see ControllerItem.ItemType)
    /// </summary>
    public void HideAllElementsOfType(ControllerItem.ItemType itemType)
    {
        foreach (var item in _currentItems.Values)
        {
			if (item.gameObject == null)
			{
				Debug.Log("Why is this GameObject destroyed?");
			}
			else if (item.Type == itemType)
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    /// <summary> 
    /// Destroys all items matching a specified type (see ControllerItem.ItemType)
    /// </summary>
    public void DestroyAllElementsOfType(ControllerItem.ItemType itemType)
    {
        // Ids are collected first, because removing from _currentItems inside its own foreach
        // would throw InvalidOperationException.
        List<string> removeIds = new List<string>();

        foreach (var item in _currentItems.Values)
        {
            if (item.Type == itemType)
            {
                removeIds.Add(item.Id);
                // Unity carries out Destroy after the current update loop, so the object still
                // exists for the rest of this call.
                Destroy(item.gameObject);
            }
        }

        foreach (var removeId in removeIds)
        {
            _currentItems.Remove(removeId);
            // Dropping the id from the order as well keeps the layout loops from indexing a
            // removed key.
            _orderedItems.Remove(removeId);
        }
    }

    /// <summary> 
    /// Retrieves the top-level GameObject / albeit should a rename of the component's 
    /// Hierarchie happend, make sure to keep it in sync
    /// </summary>
    public GameObject GetControllerGameObject()
    {
        return this.gameObject;
    }

    /// <summary> 
    /// Hides the screen text for the Headding and attached Subheadline
    /// </summary>
    public void HideHeadline()
    {
        if (_headlineGo != null)
        {
            _headlineGo.SetActive(false);
        }

        if (_sublineGo != null)
        {
            _sublineGo.SetActive(false);
        }
    }

    /// <summary> 
    /// Shows the screen text for the Headding and attached Subheadline
    /// </summary>
    public void ShowHeadline()
    {
        if (_headlineGo != null)
        {
            // Shows the objects even when their text is empty; UpdateText hides them again only
            // after another SetHeadline.
            _headlineGo.SetActive(true);
        }

        if (_sublineGo != null)
        {
            _sublineGo.SetActive(true);
        }
    }

    /// <summary> 
    /// Hides the controller GameObject
    /// </summary>
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary> 
    /// Shows the controller GameObject
    /// </summary>
    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    #region Provide Elements 
    /// <summary> 
    /// Retrieves an item `ControllerItem`, matching the provide id, or null if non-existing
    /// </summary>
    public ControllerItem GetItem(string id)
    {
        if (_currentItems.ContainsKey(id))
        {
            return _currentItems[id];
        }

        return null;
    }

    /// <summary> 
    /// Retrieves a list of items matching a specified type `ControllerItem.ItemType`
    /// </summary>
    public List<ControllerItem> GetItemsOfType(ControllerItem.ItemType type)
    {
        List<ControllerItem> result = new List<ControllerItem>();

        foreach (var item in _currentItems.Values)
        {
            if (item.Type == type)
            {
                result.Add(item);
            }
        }

        return result;
    }

    /// <summary> 
    /// Retrieves an icon by name, either from the scene or alternatively from the Resources database 
    /// </summary>
    public Texture2D GetIcon(string iconName)
    {
        if (_icons.ContainsKey(iconName))
        {
            return _icons[iconName];
        }

        // Add an entry in any case to not retrieve the same icon multiple times (or not existing)
        _icons[iconName] = null;

        // Assign if currently still unassigned
        if (_iconsParent == null)
        {
            // Lookup order is a child named iconName under the "Icons" object first, then
            // Resources at Drawable/Controller/iconName.
            _iconsParent = GUIHelper.Instance.FindInactiveObject(this.gameObject, "Icons", false);
        }

        if (_iconsParent != null)
        {
            GameObject icon = GUIHelper.Instance.FindInactiveObject(_iconsParent, iconName, false);
            if (icon != null)
            {
                RawImage rImage = icon.GetComponent<RawImage>();

                if (rImage != null)
                {
                    // The as-cast gives null for a texture that is not a Texture2D, which falls
                    // through to the Resources lookup.
                    _icons[iconName] = rImage.texture as Texture2D;
                }
            }
        }

        if (_icons[iconName] == null)
        {
            // Resources.Load returns null for a missing asset, so the cached and returned value
            // can be null.
            _icons[iconName] = Resources.Load("Drawable/Controller/" + iconName) as Texture2D;
        }

        // Default to an invalid texture, when the sprite wasn't properly assigned
        return _icons[iconName];
    }
    #endregion Provide Elements 

    /// <summary> 
    /// Sets the headline and subline to the specified headline and subline
    /// </summary>
    public void SetHeadline(string headline, string subline = "")
    {
        _headline = headline;
        _subline = subline;

        _updateText = true;
    }

    #region Specific Object Generation 
    /// <summary> 
    /// Adds a straight button, wired up with an external callback
    /// </summary>
    public ControllerItem AddButton(string id, string iconName, UnityAction callback)
    {
        // Items are cached by id and reused across rebuilds; a new instance is created only for an
        // id not yet cached.
        if (!_currentItems.ContainsKey(id))
        {
            StaticButton button = _controllerItemFactory.CreateItemInstance(ControllerItem.ItemType.Button, id) as StaticButton;

            if (button != null)
            {
                _currentItems.Add(id, button);

                button.Init(GetIcon(iconName));
                button.OnClick.AddListener(callback);
                button.SetActive(true);
            }
        }
        else
        {
            MoveItemToEnd(id);

            // The cached item must still be a StaticButton; the cast gives null for another type.
            // Listeners are cleared before the new callback is added, so only the latest one
            // fires.
            _currentItems[id].Reset();
            (_currentItems[id] as StaticButton).OnClick.RemoveAllListeners();
            (_currentItems[id] as StaticButton).OnClick.AddListener(callback);
            _currentItems[id].SetActive(true);
        }

        // Put it to the end (as it's enabled, the rebuild implicitly orderes it right)
        MoveItemToEnd(id);

        return GetItem(id);
    }

    /// <summary> 
    /// Adds a play scene control
    /// </summary>
    public PlaySceneControl AddPlaySceneButton(string id, string iconName, UnityAction callback)
    {
        if (!_currentItems.ContainsKey(id))
        {
            PlaySceneControl button = _controllerItemFactory.CreateItemInstance(ControllerItem.ItemType.PlaySceneControl, id) as PlaySceneControl;

            if (button != null)
            {
                _currentItems.Add(id, button);

                button.Init(iconName);
                button.OnClick.AddListener(callback);
                button.SetActive(true);
            }
        }
        else
        {
            MoveItemToEnd(id);

            // The cached item must still be a PlaySceneControl; listeners are cleared so only the
            // latest callback fires.
            _currentItems[id].Reset();
            (_currentItems[id] as PlaySceneControl).OnClick.RemoveAllListeners();
            (_currentItems[id] as PlaySceneControl).OnClick.AddListener(callback);

            _currentItems[id].SetActive(true);
        }

        // Put it to the end (as it's enabled, the rebuild implicitly orderes it right)
        MoveItemToEnd(id);
        return GetItem(id) as PlaySceneControl;
    }

    /// <summary> 
    /// Adds a separator with small headline labels and description text
    /// </summary>
    public ControllerItem AddSeparator(string id, string headlineLeft, string headlineRight, string subTextUpper, string subTextBottom)
    {
        if (!_currentItems.ContainsKey(id))
        {
            Separator Separator = _controllerItemFactory.CreateItemInstance(ControllerItem.ItemType.Separator, id) as Separator;

            if (Separator != null)
            {
                _currentItems.Add(id, Separator);

                Separator.Init(headlineLeft, headlineRight, subTextUpper, subTextBottom);
                Separator.SetActive(true);
            }
        }
        else
        {
            // A reused separator keeps the texts from its first Init; the text arguments apply
            // only on creation.
            _currentItems[id].SetActive(true);
        }

        // Put it to the end (as it's enabled, the rebuild implicitly orderes it right)
        MoveItemToEnd(id);
        return GetItem(id);
    }

    /// <summary> 
    /// Global Access for all sphere buttons to de-register any remaining sub-buttons on one item when
    /// another was triggered.
    /// Use this when items *intersect` with (recursive) sub-buttons
    /// </summary>
    void InternalOnSphereButtonActivated(String itemId)
    {
        // Every other cached item that is a SphereButton is deactivated, leaving at most the
        // activating item expanded; other item types are untouched.
        foreach (var item in _currentItems.Values)
        {
            if (item.Id != itemId)
            {
                SphereButton sphereButton = item as SphereButton;
                if (sphereButton != null)
                {
                    sphereButton.Deactivate();
                }
            }
        }
    }

    /// <summary> 
    /// Creates (and attatches a Visual Experience Controller
    /// and returns the instance)
    /// </summary>
    public ControllerItem AddVRXControl(string id, ExperienceManager.UserExperience uExp, VRXControlCallback callback, bool isCreate = false)
    {
        if (!_currentItems.ContainsKey(id))
        {

            VRXControl VRXControl = _controllerItemFactory.CreateItemInstance(ControllerItem.ItemType.VRX, id) as VRXControl;

            if (VRXControl != null)
            {
                _currentItems.Add(id, VRXControl);

                VRXControl.Init(uExp, isCreate);
                VRXControl.OnClick.AddListener(callback.onClick);
                VRXControl.OnSubEditClick.AddListener(callback.onSubEditClick);
                VRXControl.OnSubShareClick.AddListener(callback.onSubShareClick);
                VRXControl.OnSubDeleteClick.AddListener(callback.onSubDeleteClick);
                VRXControl.OnSubLivePresentationClick.AddListener(callback.onSubLivePresentationClick);
                VRXControl.OnSubJoinLivePresentationClick.AddListener(callback.onSubJoinLivePresentationClick);

                string itemId = id;
                // The lambda reports this item's id, so every other sphere button collapses its
                // sub-buttons when this one activates.
                VRXControl.OnSphereButtonActivated.AddListener(() => {
                    InternalOnSphereButtonActivated(itemId);
                });

                VRXControl.SetActive(true);
            }
        }
        else
        {
            // A reused id must still hold a VRXControl, since the as-casts below give null for
            // another type. Old listeners are removed before adding so callbacks from earlier
            // builds don't pile up. OnSphereButtonActivated is not cleared, so the listener added
            // at creation stays.
            _currentItems[id].Reset();
            (_currentItems[id] as VRXControl).OnClick.RemoveAllListeners();
            (_currentItems[id] as VRXControl).OnClick.AddListener(callback.onClick);

            (_currentItems[id] as VRXControl).OnSubEditClick.RemoveAllListeners();
            (_currentItems[id] as VRXControl).OnSubEditClick.AddListener(callback.onSubEditClick);

            (_currentItems[id] as VRXControl).OnSubShareClick.RemoveAllListeners();
            (_currentItems[id] as VRXControl).OnSubShareClick.AddListener(callback.onSubShareClick);

            (_currentItems[id] as VRXControl).OnSubDeleteClick.RemoveAllListeners();
            (_currentItems[id] as VRXControl).OnSubDeleteClick.AddListener(callback.onSubDeleteClick);

            (_currentItems[id] as VRXControl).OnSubLivePresentationClick.RemoveAllListeners();
            (_currentItems[id] as VRXControl).OnSubLivePresentationClick.AddListener(callback.onSubLivePresentationClick);

            (_currentItems[id] as VRXControl).OnSubJoinLivePresentationClick.RemoveAllListeners();
            (_currentItems[id] as VRXControl).OnSubJoinLivePresentationClick.AddListener(callback.onSubJoinLivePresentationClick);

            _currentItems[id].SetActive(true);
        }

        // Put it to the end (as it's enabled, the rebuild implicitly orderes it right)
        MoveItemToEnd(id);
        return GetItem(id);
    }

    /// <summary> 
    /// Creates (and attatches a Settings Control
    /// and returns the instance)
    /// </summary>
    public ControllerItem AddSettingsControl(string id)
    {
        if (!_currentItems.ContainsKey(id))
        {
            SettingsControl settingsControl = _controllerItemFactory.CreateItemInstance(ControllerItem.ItemType.SettingsControl, id) as SettingsControl;

            if (settingsControl != null)
            {
                _currentItems.Add(id, settingsControl);

                settingsControl.Init();
                string itemId = id;
                settingsControl.OnSphereButtonActivated.AddListener(() => {
                    InternalOnSphereButtonActivated(itemId);
                });

                settingsControl.SetActive(true);
            }
        }
        else
        {
            // A reused settings control is only reset and shown; Init runs once, at creation.
            _currentItems[id].Reset();
            _currentItems[id].SetActive(true);
        }

        // Put it to the end (as it's enabled, the rebuild implicitly orderes it right)
        MoveItemToEnd(id);
        return GetItem(id);
    }

    /// <summary> 
    /// Adds a room control object for the VR world
    /// </summary>
    public ControllerItem AddRoomControl(string id, Guid roomid, RoomControlCallback callback)
    {
        // When adding nonexisting, we instatiate 
        if (!_currentItems.ContainsKey(id))
        {
            RoomControl roomControl = _controllerItemFactory.CreateItemInstance(ControllerItem.ItemType.Room, id) as RoomControl;

            if (roomControl != null)
            {
                _currentItems.Add(id, roomControl);

                roomControl.Init(roomid);
                roomControl.OnMoved.AddListener(callback.onMoved);
                roomControl.OnSubEditClick.AddListener(callback.onSubEditClick);
                roomControl.OnSubConnectClick.AddListener(callback.onSubConnectorClick);
                roomControl.OnSubAddRoomClick.AddListener(callback.onSubAddRoomClick);
                roomControl.OnSubRemoveClick.AddListener(callback.onSubRemoveClick);
                roomControl.OnActivated.AddListener(callback.onActivated);
                roomControl.OnDeactivated.AddListener(callback.onDeactivated);
                roomControl.OnConnect.AddListener(callback.onConnect);
                roomControl.OnDisconnect.AddListener(callback.onDisconnect);

                string itemId = id;
                roomControl.OnSphereButtonActivated.AddListener(() => {
                    InternalOnSphereButtonActivated(itemId);
                });

                roomControl.SetActive(true);
            }
        }
        else
        {
            // The same rules apply here: the id must still hold a RoomControl, and each event is
            // cleared before rewiring, except OnSphereButtonActivated, which keeps its
            // creation-time listener.
            _currentItems[id].Reset();
            (_currentItems[id] as RoomControl).OnMoved.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnMoved.AddListener(callback.onMoved);

            (_currentItems[id] as RoomControl).OnSubEditClick.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnSubEditClick.AddListener(callback.onSubEditClick);

            (_currentItems[id] as RoomControl).OnSubConnectClick.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnSubConnectClick.AddListener(callback.onSubConnectorClick);

            (_currentItems[id] as RoomControl).OnSubAddRoomClick.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnSubAddRoomClick.AddListener(callback.onSubAddRoomClick);

            (_currentItems[id] as RoomControl).OnSubRemoveClick.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnSubRemoveClick.AddListener(callback.onSubRemoveClick);

            (_currentItems[id] as RoomControl).OnActivated.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnActivated.AddListener(callback.onActivated);

            (_currentItems[id] as RoomControl).OnDeactivated.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnDeactivated.AddListener(callback.onDeactivated);

            (_currentItems[id] as RoomControl).OnConnect.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnConnect.AddListener(callback.onConnect);

            (_currentItems[id] as RoomControl).OnDisconnect.RemoveAllListeners();
            (_currentItems[id] as RoomControl).OnDisconnect.AddListener(callback.onDisconnect);

            _currentItems[id].SetActive(true);
        }

        // Put it to the end (as it's enabled, the rebuild implicitly orderes it right)
        MoveItemToEnd(id);
        return GetItem(id);
    }

    /// <summary> 
    /// Creates a room edit control object for the VR world
    /// </summary>
    public ControllerItem AddRoomEditControl(string id, Guid roomId, RoomEditControlCallback callback)
    {
        // When adding nonexisting, we instatiate 
        if (!_currentItems.ContainsKey(id))
        {
            RoomEditControl roomEditControl = _controllerItemFactory.CreateItemInstance(ControllerItem.ItemType.RoomEdit, id) as RoomEditControl;

            if (roomEditControl != null)
            {
                _currentItems.Add(id, roomEditControl);

                roomEditControl.OnBack.AddListener(callback.onSubBackClick);
                roomEditControl.OnChangeBackground.AddListener(callback.onSubChangeBackgroundClick);
                // Here the listeners are attached before Init, and the reuse branch also re-runs
                // Init with the new room id.
                roomEditControl.Init(roomId);

                string itemId = id;
                roomEditControl.OnSphereButtonActivated.AddListener(() => {
                    InternalOnSphereButtonActivated(itemId);
                });

                roomEditControl.SetActive(true);
            }
        }
        else
        {
            // The cached item must still be a RoomEditControl; OnBack and OnChangeBackground are
            // cleared before rewiring.
            _currentItems[id].Reset();
            (_currentItems[id] as RoomEditControl).OnBack.RemoveAllListeners();
            (_currentItems[id] as RoomEditControl).OnBack.AddListener(callback.onSubBackClick);

            (_currentItems[id] as RoomEditControl).OnChangeBackground.RemoveAllListeners();
            (_currentItems[id] as RoomEditControl).OnChangeBackground.AddListener(callback.onSubChangeBackgroundClick);

            (_currentItems[id] as RoomEditControl).Init(roomId);

            _currentItems[id].SetActive(true);
        }

        // Put it to the end (as it's enabled, the rebuild implicitly orderes it right)
        MoveItemToEnd(id);
        return GetItem(id);
    }
    #endregion Specific Object Generation 

    /// <summary> 
    /// Resets a single item by id, re-activates it and moves it to the end of the ordered items.
    /// Returns the item, or null if non-existing
    /// </summary>
    public ControllerItem ResetItem(string itemId)
    {
        if (_currentItems.ContainsKey(itemId))
        {
            _currentItems[itemId].Reset();
            _currentItems[itemId].SetActive(true);

            MoveItemToEnd(itemId);
            return _currentItems[itemId];
        }

        return null;
    }

    /// <summary> 
    /// Resets the controller manager itself by hiding all elements, re-setting the position, 
    /// the scale and the width/height of the attached GameObject and the default sphere button sizes
    /// </summary>
    public void ResetControllerManager()
    {
        HideAllElements();

        // (0,0,600) puts the controller on the +z axis, giving the next rebuild a radius of 600.
        SetPosition(new Vector3(0, 0, 600));
        SetScale(new Vector3(.6f, .6f, .6f));
        SetWidthHeight(new Vector2(1610, 1110));

        // These are statics on SphereButton, so they set the sizes for every sphere button, not
        // only this controller's.
        SphereButton.DefineInnerSphereRadius = 90;
        SphereButton.DefineOuterSphereRadius = 200;
        SphereButton.DefineSubButtonSize = 64;
        SphereButton.DefineButtonActiveMovementZ = 100;
    }

    /// <summary> 
    /// Adds a media file button for a user to click on and trigger opening a file
    /// The path is expected to be a local path 
    /// </summary>
    public ControllerItem AddMediaFileButton(string id, string path, MediaFileButtonCallback callback)
    {
        if (!_currentItems.ContainsKey(id))
        {
            MediaFileButton mediaFile = _controllerItemFactory.CreateItemInstance(ControllerItem.ItemType.MediaFile, id) as MediaFileButton;

            if (mediaFile != null)
            {
                _currentItems.Add(id, mediaFile);

                mediaFile.Init(path);
                mediaFile.OnClick.AddListener(callback.onClick);
                mediaFile.SetActive(true);
            }
        }
        else
        {
            MoveItemToEnd(id);

            // The cached item must still be a MediaFileButton; listeners are cleared so only the
            // latest callback fires.
            _currentItems[id].Reset();
            (_currentItems[id] as MediaFileButton).OnClick.RemoveAllListeners();
            (_currentItems[id] as MediaFileButton).OnClick.AddListener(callback.onClick);
            _currentItems[id].SetActive(true);
        }

        // Put it to the end (as it's enabled, the rebuild implicitly orderes it right)
        MoveItemToEnd(id);
        return GetItem(id);
    }
    /// <summary> 
    /// Reorders the items to push the item to an adjacent position right or left from the provided item 
    /// Use this BEFORE the rebuild (obviously)
    /// </summary>
    public void PlaceItemBehind(string itemToMove, string AnchorItem)
    {
        if (_orderedItems.Contains(itemToMove) && _orderedItems.Contains(AnchorItem))
        {
            // Removing first and reading the anchor index afterwards keeps the insert directly
            // after the anchor, whichever side the item came from. Example: [a,b,c] with a moved
            // behind c gives [b,c,a].
            _orderedItems.Remove(itemToMove);
            _orderedItems.Insert(_orderedItems.IndexOf(AnchorItem) + 1, itemToMove);
        }
    }


    /// <summary> 
    /// Similar to `SetPosition(); and UpdateLayout();`
    /// Rebuilds the position by centering a element by id at the center of the current position
    /// i.e. when used in combination with the default position this will result in the object centered in front 
    /// of the CamereaRig . This should be triggered following a change in the group of elements to refresh
    /// Alternatively a `TriggerRebuildLayout();` will trigger the same operation the upcoming frame
    /// </summary>
    public void RebuildLineLayout(string ElementInCenterId = "", bool HardReset = true)
    {
        _layoutCenter = ElementInCenterId;
        // Angles are radians from +x in the XZ plane, so PI/2 points along +z, straight in front
        // when the controller sits on the z axis. Items are laid out toward decreasing angles.
        double accum = Math.PI / 2;

        // The arc is centred on the world origin, with the controller's distance from it as
        // radius, y included. The world default (0,0,800) gives 800 and the play default
        // (0,-1.5,5) gives about 5.22.
        float radius = gameObject.transform.position.magnitude;

        // Prefix the calculation by the width of the given element and half the width of the controller as padding
        if (!String.IsNullOrEmpty(_layoutCenter))
        {
            // A centre id that is empty or not in the order leaves accum at PI/2. The first
            // laid-out item's edge then starts straight ahead, and the row extends to one side
            // only.
            if (_orderedItems.Contains(_layoutCenter))
            {
                // Pre-advancing by the widths of the laid-out items before the centre item, plus
                // half its own width, makes the main loop land that item's middle exactly at PI/2.
                // Example: radius 600, three items 120 wide, centre is the third: accum = PI/2 +
                // 0.2 + 0.2 + 0.1, and the loop then places the items at PI/2+0.4, PI/2+0.2 and
                // PI/2+0.0.
                for (int i = 0; i < _orderedItems.Count; i++)
                {
					// Every id in _orderedItems must be a key in _currentItems; the indexers throw
					// KeyNotFoundException otherwise.
					if (!_currentItems[_orderedItems[i]].gameObject.activeSelf)
						continue;

					if (_currentItems[_orderedItems[i]].IgnoreForLayout)
                        continue;

                    if (_currentItems[_orderedItems[i]].Id.Equals(_layoutCenter))
                    {
                        // RADIANT = arc/radius 
                        accum += (_currentItems[_orderedItems[i]].GetItemWidth() / 2.0f) / radius; // Half, as centering should occur in the middle of the item
                        break;
                    }
                    else
                    {
                        accum += _currentItems[_orderedItems[i]].GetItemWidth() / radius;
                    }
                }
            }
        }

        // Cycle and assign positions 
        for (int i = 0; i < _orderedItems.Count; i++)
        {
			// Inactive and IgnoreForLayout items are skipped exactly as in the centring loop. They
			// take no arc, get no angle, and keep whatever _positions entry they already had.
			if (!_currentItems[_orderedItems[i]].gameObject.activeSelf)
				continue;

			if (_currentItems[_orderedItems[i]].IgnoreForLayout)
                continue;

            // First half of Item Width, before item,
            accum -= (_currentItems[_orderedItems[i]].GetItemWidth() / 2.0f) / radius;

            Vector3 Position = _currentItems[_orderedItems[i]].transform.position;
            // The stored value is the radian angle of the item's middle.
            _positionDegree[_currentItems[_orderedItems[i]].Id] = accum;

            Position.x = radius * (float)Math.Cos(accum);
            Position.z = radius * (float)Math.Sin(accum);
            // Height does not follow the arc: every item gets the controller's y plus _offsetY.
            Position.y = gameObject.transform.position.y + _offsetY;

            // 2nd half of item width, after item 
            // Half, as centering should occur in the middle of the item
            accum -= (_currentItems[_orderedItems[i]].GetItemWidth() / 2.0f) / radius;   

            _currentItems[_orderedItems[i]].SetPosition(Position, HardReset);
            // Keeps the last slot per item; ResetPosition and GetNearestItem read it later.
            _positions[_orderedItems[i]] = Position;
        }
    }

    /// <summary> 
    /// Triggers a rebuild of the current positions to the next frame 
    /// </summary>
    public void TriggerRebuildLayout()
    {
        _triggerRebuild = true;
    }

    /// <summary> 
    /// Queries the Scene manager for scene unload events 
    /// </summary>
    void Start()
    {
        SceneManager.sceneUnloaded += UnloadScene;
    }

    /// <summary> 
    /// Handler for unloads of scenes; currently performs no action
    /// </summary>
    public void UnloadScene(Scene scene)
    {
    }

    /// <summary> 
    /// Rebuilds the position per frame, and updates any text elements between frames (currently)
    /// </summary>
    void Update()
    {
        UpdateText();

        if (_triggerRebuild)
        {
            // The flag is cleared before rebuilding, so several triggers in one frame produce a
            // single rebuild. That rebuild reuses the last centre id with a hard reset.
            _triggerRebuild = false;
            RebuildLineLayout(_layoutCenter);
        }
    }

    #region Helpers 
    /// <summary> 
    /// Moves an item at the end of the internal item list of controller items 
    /// </summary>
    void MoveItemToEnd(string id)
    {
        // Removal happens only when the id is also cached. A cached id always ends up last; an id
        // the factory made no item for is not added, as the layout needs an item per id.
        if (_orderedItems.Contains(id) && _currentItems.ContainsKey(id))
        {
            _orderedItems.Remove(id);
        }
        if (_currentItems.ContainsKey(id))
            _orderedItems.Add(id);
    }

    /// <summary> 
    /// Moves an item to a position previously hold by the specified item, if anything.
    /// </summary>
    string MoveItemToPosition(string id, string movetoid, bool after)
    {
        // No reordering happens when there is no target or when the item is its own nearest
        // neighbour.
        if (movetoid != string.Empty && id != movetoid)
        {
            if (_orderedItems.Contains(id) && _currentItems.ContainsKey(id))
            {
                // Removal happens before the IndexOf below, so the target's index is read from the
                // list without the moved id.
                _orderedItems.Remove(id);
            }

            // movetoid should be in _orderedItems. If it is not, IndexOf gives -1: "after" then
            // inserts at the front, and "before" makes Insert throw ArgumentOutOfRangeException.
            if (after)
            {
                _orderedItems.Insert(_orderedItems.IndexOf(movetoid) + 1, id);
            }
            else
            {
                _orderedItems.Insert(_orderedItems.IndexOf(movetoid), id);
            }
        }

        // Return unmodified, as the internal check prevents the operation 
        return movetoid;
    }

    /// <summary> 
    /// Updats the attached text elements for headline and subline
    /// </summary>
    void UpdateText()
    {
        // Text is applied here rather than in SetHeadline, so a headline set before the Headline
        // and Subline objects are found still shows once they are. The objects are looked up by
        // name only when first needed.
        if (_updateText)
        {
            if (_headlineGo == null)
            {
                _headlineGo = GUIHelper.Instance.FindInactiveObject(this.gameObject, "Headline", false);
            }

            if (_headlineGo != null)
            {
                Text textElement = _headlineGo.GetComponent<Text>();
				textElement.color = Colors.HoverBGColor;

                if (textElement != null)
                {
                    // An empty or null headline hides its object instead of showing blank text.
                    if (!String.IsNullOrEmpty(_headline))
                    {
                        textElement.text = _headline;
                        _headlineGo.SetActive(true);
                    }
                    else
                    {
                        _headlineGo.SetActive(false);
                    }
                }
            }

            if (_sublineGo == null)
            {
                _sublineGo = GUIHelper.Instance.FindInactiveObject(this.gameObject, "Subline", false);
            }

            if (_sublineGo != null)
            {
                Text textElement = _sublineGo.GetComponent<Text>();
				textElement.color = Colors.HoverBGColor;

                if (textElement != null)
                {
                    if (!String.IsNullOrEmpty(_subline))
                    {
                        textElement.text = _subline;
                        _sublineGo.SetActive(true);
                    }
                    else
                    {
                        _sublineGo.SetActive(false);
                    }
                }
            }

            _updateText = false;
        }
    }

    /// <summary> 
    /// Returns the nearest item, taking the ozdered items dictionary into account
    /// </summary>
    string GetNearestItem(Vector3 positionToCheck, ControllerItem.ItemType typeFilter, ref bool isRight)
    {
        // The query point is pushed onto the sphere the layout uses, with radius equal to the
        // controller's distance from the origin. Its distance therefore compares against the
        // stored arc slots rather than against depth.
        positionToCheck = gameObject.transform.position.magnitude * positionToCheck.normalized;

        string id = string.Empty;
        float distance = float.MaxValue;
        foreach (var item in _currentItems.Values)
        {
            // Skip items not to be candidates for this position
            if (item.Type != typeFilter)
                continue;

			if (!item.gameObject.activeSelf)
				continue;

			// An active item of the filtered type must already have a slot from a rebuild, or this
			// lookup throws KeyNotFoundException.
			float dist = Math.Abs(Vector3.Distance(positionToCheck, _positions[item.Id]));
            // If the distance is smaller than a previous one, 
            // we have a candidate 
            if (dist <= distance)
            {
                // With <= a tie goes to the item enumerated later. The queried item is itself a
                // candidate, so its own id can come back.
                id = item.Id;
                distance = dist;
            }
        }

        // When nothing matched, id stays empty, this check fails and isRight keeps the value the
        // caller passed in.
        if (_positions.ContainsKey(id))
        {
            // Come 'to the right of the current in the current list?
            float signedAngle = Vector3.SignedAngle(positionToCheck, _positions[id], new Vector3(0, 1, 0));
            // A negative signed angle about +y, from the query point to the nearest slot, sets
            // isRight. MoveItemToPosition then inserts after that item rather than before it.
            isRight = signedAngle < 0;
        }

        return id;
    }

    /// <summary> 
    /// Queries the ControllerItem by `itemId` and retrieves the closes id to this position, 
    /// by invoking GetNearestItem with the ability to refer to its type.
    /// </summary>
    /// <returns> A string containing the Id of the nearest item, possibly though the same as the query position </returns>
    /// <param name="itemId"> The Id of the item to check for</param>
    string GetNearestItemToCurrentPosition(string itemId, ref bool isRight)
    {
        if (_currentItems.ContainsKey(itemId))
        {
            return GetNearestItem(_currentItems[itemId].gameObject.transform.position, _currentItems[itemId].Type, ref isRight);
        }

        return string.Empty;
    }

    /// <summary> 
    /// Moves the position so it is in the direct area of one of the placed objects
    /// </summary>
    public string BringItemBackInLine(string itemId, ref bool wasRight)
    {
        // Calculate moveToId first, independent on the side of the controller we are located at 
        string moveToId = GetNearestItemToCurrentPosition(itemId, ref wasRight);

        // Don't reorder the item if there was no nearby object found 
        return MoveItemToPosition(itemId, moveToId, wasRight);
    }

    /// <summary> 
    /// Resets the position of a specific element, by position calculated with the last rebuild iteration 
    /// </summary>
    public void ResetPosition(string itemId, bool HardReset)
    {
        if (_currentItems.ContainsKey(itemId) && _positions.ContainsKey(itemId))
        {
            _currentItems[itemId].SetPosition(_positions[itemId], HardReset);
        }
    }

    /// <summary> 
    /// Attempts to translate the controller to a specific position
    /// This usually should happen when switching the scene or suddenly exiting the application and the current one 
    /// is destroyed and you are left with the foreground scene (i.e. Main)
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        GameObject parent = GetControllerGameObject();

        // Moving the controller also changes the radius and height used by the next
        // RebuildLineLayout.
        parent.transform.position = position;
        LookAtCamera();
    }

    /// <summary> 
    /// Rotate the controller to map in a specific way 
    /// </summary>
    public void LookAtCamera()
    {
        GameObject parent = GetControllerGameObject();
        // The forward axis points from the world origin out through the controller, the same
        // origin the arc layout is centred on.
        parent.transform.rotation = Quaternion.LookRotation(parent.transform.position);
    }

    /// <summary> 
    /// Scales the main controller game object
    /// </summary>
    public void SetScale(Vector3 scale)
    {
        GameObject parent = GetControllerGameObject();
        parent.transform.localScale = scale;
    }

    /// <summary> 
    /// Changes the RectTransform recursively (for all elements) at once to fit a specific size
    /// </summary>
    public void SetWidthHeight(Vector2 size)
    {
        GameObject parent = GetControllerGameObject();
        GUIHelper.Instance.SetSizesToRectTransform(parent, size);
    }

    #endregion Helpers 
}
