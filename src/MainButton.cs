/*
 * Controls a button component whose parent GameObject is the object actually moved, parented and
 * rotated. Awake caches that parent and the InputItem, so SetParent, SetLocalPosition, Translate
 * and Rotate do nothing until Awake has run. A click flips the IsActivated flag only after
 * AddButtonClickEvent has wired the listener. Subclasses override ButtonClickEvent and read the
 * flag before the base method toggles it.
 */
using UnityEngine;

public class MainButton : MonoBehaviour
{
    #region Variables

    private GameObject _mainBtnGameObject;
    private InputItem _inputItem;
    /// <summary>
    /// Starts true, so the first click turns it false.
    /// </summary>
    private bool _isActivated = true;

    #endregion Variables
    
    #region Properties
    
    public virtual bool IsActivated
    {
        get
        {
            return this._isActivated;
        }
        set
        {
            this._isActivated = value;
        }
    }

    /// <summary>
    /// Write-only: it points the offscreen marker at the parent button object and then switches the
    /// marker mode, using the InputItem cached in Awake.
    /// </summary>
    public bool IsOffScreenMarkerActivated
    {
        set
        {
            _inputItem.OffscreenMarkerGameObject = _mainBtnGameObject;
            _inputItem.EnableOffscreenMarkerMode = value;
        }
    }

    #endregion Properties

    #region Unity Methods

    void Awake()
    {
        // The parent, not this object, is the target of every transform method below.
        _mainBtnGameObject = transform.parent.gameObject;
        _inputItem = GetComponent<InputItem>();
    }
    
    void Start()
    {
    }
    
    void Update()
    {
    }

    #endregion Unity Methods

    #region Methods

    public void SetParent(GameObject parentGameObject)
    {
        if (_mainBtnGameObject == null || parentGameObject == null)
        {
            return;
        }

        _mainBtnGameObject.transform.SetParent(parentGameObject.transform);
    }

    public void SetLocalPosition(Vector3 position)
    {
        if (_mainBtnGameObject == null)
        {
            return;
        }

        _mainBtnGameObject.transform.localPosition = position;
    }

    public void Translate(Vector3 position)
    {
        if (_mainBtnGameObject == null)
        {
            return;
        }

        _mainBtnGameObject.transform.Translate(position);
    }

    public void Rotate(Quaternion quaternion)
    {
        if (_mainBtnGameObject == null)
        {
            return;
        }

        // Transform.Rotate with Euler angles turns the button further from its current rotation in
        // local space; it does not set an absolute orientation.
        _mainBtnGameObject.transform.Rotate(quaternion.eulerAngles.x, quaternion.eulerAngles.y, quaternion.eulerAngles.z);
    }

    public void DisableInteractability()
    {
        InputItem item = this.gameObject.GetComponent<InputItem>();

        if (item == null)
        {
            return;
        }

        item.Interactable = false;
    }

    public void AddButtonClickEvent()
    {
        InputItem item = this.gameObject.GetComponent<InputItem>();

        if (item == null)
        {
            return;
        }

        // Each call adds one more listener. Calling this twice toggles the flag twice per click,
        // which leaves it unchanged.
        item.OnClick.AddListener(() => { ButtonClickEvent(); });
    }

    public virtual void ButtonClickEvent()
    {
        _isActivated = !_isActivated;
    }

    #endregion Methods
}
