/*
 * A sphere-shaped radial menu button that hovers, expands, and shows sub buttons, scroll
 * controllers and input fields around an inner sphere. InitSpheres finds the named child parts and
 * wires the InputItem events to the Internal* handlers, and those handlers only set target values.
 * Update then moves the button toward _position and scales the active sphere toward _activeScale a
 * little each frame, and sizes the colliders to match. Pointer hits are turned into the
 * background's local x/y plane and compared with InnerSphereRadius or handed to each sub button's
 * IsHit. A static list of every live instance lets one entered button turn off the other buttons'
 * colliders until it is deactivated or a scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class SphereButton: ControllerItemWithText {

    /// <summary>
    /// Unique per instance; this is the key the SortingManager uses to lift this button to the top
    /// layer on enter and to reset it on deactivate.
    /// </summary>
    protected System.Guid _sortingManagerId = System.Guid.NewGuid();

	/// <summary>
	/// If true the SphereButton can be dragged.
	/// </summary>
    protected bool _handleDrag = true;

    /// <summary>
    /// Rest position in world space. Deactivate and Reset return here, and dragging or a hard
    /// SetPosition replaces it.
    /// </summary>
    protected Vector3 _origPosition = Vector3.zero;
    /// <summary>
    /// Target position that Update glides the transform toward. It differs from _origPosition only
    /// while the button is entered or after a soft SetPosition.
    /// </summary>
    private Vector3 _position = Vector3.zero;
	/// <summary>
	/// Specify how fast the movement should be.
	/// </summary>
	private float _moveDistancePerSecond = 2000.0f;

	/// <summary>
	/// Expanded ActiveSphere scale, taken once from the prefab the first time InitSpheres runs; the
	/// Vector3.zero check stops later calls from overwriting it.
	/// </summary>
	private Vector3 _origActiveScale = Vector3.zero;
	/// <summary>
	/// Collapsed scale, copied from BorderSphere's scale. Once ActiveSphere has shrunk back to this
	/// value, Update hides it.
	/// </summary>
	private Vector3 _origInActiveScale = Vector3.zero;
	/// <summary>
	/// Target scale that Update moves ActiveSphere's localScale toward: _origActiveScale while
	/// entered, _origInActiveScale otherwise.
	/// </summary>
	private Vector3 _activeScale = Vector3.zero;

	/// <summary>
	/// Scale units per second for the ActiveSphere grow and shrink animation in Update.
	/// </summary>
	private float _moveScalePerSecond = 2000.0f;

    /// <summary>
    /// Every live SphereButton, filled in Awake and emptied in OnDestroy; the collider enable and
    /// disable calls walk this list.
    /// </summary>
    private static List<SphereButton> _buttons = new List<SphereButton>();
    /// <summary>
    /// Makes the sceneLoaded handler subscribe only once for the whole class, however many buttons
    /// register.
    /// </summary>
    private static bool _addedToInitScene = false;

	private BoxCollider _boxCollider;

	/// <summary>
	/// Sub elements are keyed by id, and that id is also the child object name under
	/// ActiveSphereButtonBackground that the Add methods look for before creating a new one.
	/// </summary>
	private Dictionary<string, SphereSubButton> _subButtons = new Dictionary<string, SphereSubButton>();
    private Dictionary<string, SphereScrollController> _subScrollControllers = new Dictionary<string, SphereScrollController>();
	private Dictionary<string, InputFieldController> _subInputControllers = new Dictionary<string, InputFieldController>();
	/// <summary>
	/// Id of the sub button held pressed by HoldSubButton; empty means none. While it is set,
	/// hover, enter and leave handling is skipped.
	/// </summary>
	private string _holdSubButtonId = string.Empty;

	/// <summary>
	/// The Define* statics are defaults copied into the matching instance fields when each instance
	/// is constructed, so changing them only affects buttons created afterward.
	/// DefineButtonFollowActiveMovementZ is the exception: Update reads it live.
	/// </summary>
	public static float DefineInnerSphereRadius = 90.0f;
	public static float DefineOuterSphereRadius = 200.0f;
    public static float DefineSubButtonSize = 64f;
    /// <summary>
    /// Distance in world units that an entered button moves toward the main camera; with the
    /// default 0 it stays in place.
    /// </summary>
    public static float DefineButtonActiveMovementZ = 0.0f;
    public static bool DefineButtonFollowActiveMovementZ = true;

    /// <summary>
    /// Radius in ActiveSphereButtonBackground local units. Hits whose x/y distance from the centre
    /// is at or below it count as the inner sphere, for clicks, drag enabling and hover colouring.
    /// </summary>
    protected float InnerSphereRadius = DefineInnerSphereRadius;
    protected float OuterSphereRadius = DefineOuterSphereRadius;
    protected float SubButtonSize = DefineSubButtonSize;
    protected float ButtonActiveMovementZ = DefineButtonActiveMovementZ;
    protected bool AllowButtonFollowActiveMovementZ = true;

    //Actual buttons
    protected ControllerItemComponents InnerSphere;
    protected ControllerItemComponents InnerSphereIcon;
    protected ControllerItemComponents BorderSphere;
    protected ControllerItemComponents ActiveSphere;
    protected ControllerItemComponents ActiveSphereButtonBackground;
    protected ControllerItemComponents ButtonSubDescription;

    /// <summary>
    /// The button that last called ActivateSingleSphereButton; if it is destroyed, the other
    /// buttons get their colliders back.
    /// </summary>
    private static SphereButton _currentActiveBtn = null;

    private GameObject _colliderGameObject;
    private MeshCollider _meshCollider;

    /// <summary>
    /// Update skips its movement, scaling and tooltip work until InitSpheres has set this.
    /// </summary>
    private bool _spheresInitialized = false;
    /// <summary>
    /// Asks the next Update to restore the text canvases' default overrideSorting after
    /// InitSpheres.
    /// </summary>
    private bool _needToInitTextOrder = false;

	private InputItem _inputItem;

    /// <summary>
    /// Raised when the pointer enters while no sub button is held, before the other buttons'
    /// colliders are turned off.
    /// </summary>
    public UnityEvent OnSphereButtonActivated = new UnityEvent();

	protected UnityEvent OnSphereButtonDeactivated = new UnityEvent();
	/// <summary>
	/// Carries the id of the sub button under the pointer; it is raised on every move event over
	/// that sub button, not only when the hover changes.
	/// </summary>
	protected class SubButtonEvent : UnityEvent<string>{}
    protected SubButtonEvent OnHoverSubButton = new SubButtonEvent();

    protected UnityEvent OnHover = new UnityEvent();
    protected UnityEvent OnDragEnd = new UnityEvent();

    protected UnityEvent OnDragMove = new UnityEvent();

    /// <summary>
    /// Adds the button to the static list once, and subscribes InitScene to sceneLoaded on the
    /// first registration only.
    /// </summary>
    private static void RegisterSphereButton(SphereButton button)
    {
        if (!_buttons.Contains(button))
        {
            _buttons.Add(button);
        }
        if (!_addedToInitScene)
        {
            SceneManager.sceneLoaded += InitScene;
            _addedToInitScene = true;
        }
    }
    /// <summary>
    /// If the destroyed button is the active one, all registered colliders are re-enabled first so
    /// the others do not stay locked out.
    /// </summary>
    private static void UnregisterSphereButton(SphereButton button)
    {
        if (button == _currentActiveBtn)
        {
            ReActivateSphereButtons();
        }
        if (_buttons.Contains(button))
        {
            _buttons.Remove(button);
        }
    }
    /// <summary>
    /// Turns off input for every other registered button so that only this one gets pointer events
    /// while it is open. Deactivate, a scene load, or destroying the active button undoes this.
    /// </summary>
    private static void ActivateSingleSphereButton(SphereButton button)
    {
        foreach (SphereButton btn in _buttons)
        {
            if (btn != button)
            {
                btn.EnableCollider(false);
            }
        }
        _currentActiveBtn = button;
    }

    /// <summary>
    /// On each scene load, every button that survived gets its collider back.
    /// </summary>
    private static void InitScene(Scene scene, LoadSceneMode loadMode)
    {
        ReActivateSphereButtons();
    }

    private static void ReActivateSphereButtons()
    {
        foreach (SphereButton btn in _buttons)
        {
            btn.EnableCollider(true);
        }
    }

    /// <summary>
    /// Forwards to the InputItem found by InitSpheres and does nothing if none was found.
    /// Subclasses can override it to switch other colliders as well.
    /// </summary>
    protected virtual void EnableCollider(bool Enable)
    {
        if(_inputItem != null)
        {
            _inputItem.ActivateCollider(Enable);
        }
    }

    void Awake()
    {
        RegisterSphereButton(this);
    }

    void OnDestroy()
    {
        UnregisterSphereButton(this);
    }

	private bool _freezeCollider = false;

	/// <summary>
	/// When true, Update sizes the box collider from the collapsed scale instead of the animated
	/// ActiveSphere scale, so the hit area stays small while the visual grows.
	/// </summary>
	protected bool FreezeCollider
	{
		get
		{
			return _freezeCollider;
		}
		set
		{
			_freezeCollider = value;
		}
	}

    /// <summary>
    /// overrideSorting values to restore on the text canvases after the button leaves the top
    /// layer.
    /// </summary>
    protected bool _defaultTextOverrideSortung = false;
    protected bool _defaultSubTextOverrideSortung = false;

    protected Color _colorTextActive;
    protected Color _colorSubTextActive;

    /// <summary>
    /// Inner-sphere clicks since the last Deactivate. In mobile touch mode the first tap only opens
    /// the button and the second one fires OnClick.
    /// </summary>
    private int _currentActiveSessionClickCount = 0;

    /// <summary>
    /// Lets the InputItem start a drag, and only while the pointer is inside the inner radius;
    /// _handleDrag separately decides whether dragging moves the button.
    /// </summary>
    private bool _dragable = false;

    /// <summary>
    /// Sub button that was last under the pointer, used to reset the VR click whenever the hovered
    /// target changes.
    /// </summary>
    private SphereSubButton _lastHoverSubButton;
    /// <summary>
    /// Lazily finds the inactive child named "ToolTippBackground". The raw _toolTippArea field used
    /// by SetToolTippVisible and SetToolTippText stays null until this getter has run, which
    /// InitSpheres does.
    /// </summary>
    private GameObject ToolTippArea
    {
        get
        {
            if(_toolTippArea == null && !_toolTippAreaInitialized)
            {
                _toolTippArea = GUIHelper.Instance.FindInactiveObject(gameObject, "ToolTippBackground", false);
            }

            return _toolTippArea;
        }
    }

    /// <summary>
    /// Tooltip state. Text set through SetToolTippText is stored here and written to the Text
    /// components by UpdateTTText in the next Update, not at once.
    /// </summary>
    private bool _TTtextInitialized = false;
    private bool _TTupdateText = false;
    private bool _TTVisible = false;
    private string _TTtext = string.Empty;
    private string _TTsubtext = string.Empty;

    private Text _TTsubTextComponent;
    /// <summary>
    /// Lazily looked up under the tooltip area and cached once it is found; it stays null, and is
    /// searched again on each access, while no "TTSubText" child exists.
    /// </summary>
    protected Text TTSubText
    {
        get
        {
            if (_TTsubTextComponent == null)
            {
                GameObject textObject = GUIHelper.Instance.FindInactiveObject(ToolTippArea, "TTSubText", true);
                if (textObject != null)
                {
                    _TTsubTextComponent = textObject.GetComponent<Text>();
                }
            }

            return _TTsubTextComponent;
        }
    }

    private Text _TTtextComponent;
    protected Text TTText
    {
        get
        {
            if (_TTtextComponent == null)
            {
                GameObject textObject = GUIHelper.Instance.FindInactiveObject(ToolTippArea, "TTText", true);
                if (textObject != null)
                {
                    _TTtextComponent = textObject.GetComponent<Text>();
                }
            }

            return _TTtextComponent;
        }
    }

    private GameObject _toolTippArea;
    private bool _toolTippAreaInitialized = false;

    /// <summary>
    /// The hit point is turned into the background's local space so that x/y give the offset from
    /// the sphere centre. If the background is missing, the point stays at zero, which counts as an
    /// inner-sphere hit.
    /// </summary>
    protected void InternalOnClick()
	{
        RaycastHit hit = InputManager.Instance.GetLastRaycastHit();

        Vector3 hitPoint = Vector3.zero;
        if (ActiveSphereButtonBackground.ComponentGameObject != null)
        {
            hitPoint = ActiveSphereButtonBackground.ComponentGameObject.transform.InverseTransformPoint(hit.point);
        }

        foreach (SphereSubButton button in _subButtons.Values)
        {
            // Only the first sub button that reports a hit is handled. If a different sub button
            // is held, the hit one does nothing, but the loop still stops.
            if (button.IsHit(hitPoint.x, hitPoint.y))
            {
                // Clicking the held sub button releases the hold and then runs its callback in the
                // same click.
                if (_holdSubButtonId == button.Id)
                {
                    _holdSubButtonId = string.Empty;
                }
                if (_holdSubButtonId == string.Empty)
                {
                    // On touch, nothing hovered before the tap, so hover is reset on all sub
                    // buttons and the tapped one is shown pressed before its callback runs.
                    if (InputManager.Instance.GetInputMode() == InputManager.InputMode.MobileTouchMode)
                    {
                        foreach (SphereSubButton otherButton in _subButtons.Values)
                        {
                            otherButton.ResetHover();
                        }
                        button.OnHoverDown();
                    }
                    button.InvokeCallback();
                    _lastHoverSubButton = null;
                    InputManager.Instance.ResetVRClick();
                }
                break;
            }
        }

        // Inner-sphere click. Example in touch mode: the first tap makes the count 1, so nothing
        // is invoked; the second tap makes it 2 and OnClick fires. Other input modes fire on every
        // click.
        if (System.Math.Abs(new Vector2(hitPoint.x, hitPoint.y).magnitude) <= InnerSphereRadius)
        {
            InputManager.Instance.ResetVRClick();
            _currentActiveSessionClickCount++;
            if (InputManager.Instance.GetInputMode() != InputManager.InputMode.MobileTouchMode || _currentActiveSessionClickCount > 1)
            {
                OnClick.Invoke();
            }
        }

        // After any click, every scroll controller is told the pointer left.
        LeaveSphereScrollControllers();
    }

	private void InternalOnDragBegin()
	{
    }

    /// <summary>
    /// Keeps the button at the same distance from the world origin but moves it onto the current
    /// pointer ray. Example: at distance 500, the new position is the ray direction times 500. Both
    /// the target and the rest position follow, so Update does not pull it back.
    /// </summary>
    private void InternalOnDragMove()
    {
        if (_handleDrag)
        {
            this.transform.position = InputManager.Instance.GetCurrentRay().direction.normalized * this.transform.position.magnitude;
            this.transform.rotation = Quaternion.LookRotation(this.transform.position);
            _position = this.transform.position;
            _origPosition = _position;
        }
        OnDragMove.Invoke();
    }

    void InternalOnDragEnd()
    {
        OnDragEnd.Invoke();
    }

    /// <summary>
    /// Turning dragging off also clears DraggingActive on the InputItem. That reads _inputItem, so
    /// it needs InitSpheres to have found one.
    /// </summary>
    protected void SetDragable(bool dragable)
	{
		if (dragable != _dragable)
		{
			if (_dragable == true)
			{
				_inputItem.DraggingActive = false;
			}

			_dragable = dragable;
		}
	}

	/// <summary>
	/// Runs on each pointer move over the button: it enables dragging only inside the inner radius,
	/// updates sub button hover, and colours the inner sphere by whether the pointer is inside that
	/// radius.
	/// </summary>
	protected void InternalOnMove()
	{

        RaycastHit hit = InputManager.Instance.GetLastRaycastHit();

        Vector3 hitPoint = Vector3.zero;
        if (ActiveSphereButtonBackground.ComponentGameObject != null)
        {
            hitPoint = ActiveSphereButtonBackground.ComponentGameObject.transform.InverseTransformPoint(hit.point);
        }

        Vector2 hitPoint2D = new Vector2(hitPoint.x, hitPoint.y);

        if (_dragable && _inputItem != null)
        {
            if (System.Math.Abs(hitPoint2D.magnitude) <= InnerSphereRadius)
            {
                _inputItem.DraggingActive = true;
            }
            else
            {
                _inputItem.DraggingActive = false;
            }
        }

        // Hover tracking is frozen while a sub button is held.
        if (_holdSubButtonId == string.Empty)
        {   
            if (ActiveSphereButtonBackground.ComponentGameObject != null)
            {
                hitPoint = ActiveSphereButtonBackground.ComponentGameObject.transform.InverseTransformPoint(hit.point);
            }

            // The radial fill on the background is cleared on every move.
            if (ActiveSphereButtonBackground.ComponentImage != null)
            {
                ActiveSphereButtonBackground.ComponentImage.fillAmount = 0;
            }

            bool foundButton = false;

            foreach (var button in _subButtons.Values)
            {
                if (button.IsHit(hitPoint.x, hitPoint.y))
                {
                    button.OnHover();

                    OnHoverSubButton.Invoke(button.Id);

                    foundButton = true;

                    // ResetVRClick runs only when the hovered sub button changes, not on every
                    // move over the same one.
                    if (button != _lastHoverSubButton)
                    {
                        _lastHoverSubButton = button;
                        InputManager.Instance.ResetVRClick();
                    }
                    break;
                }
            }

            // Off every sub button, OnHover fires each move, and leaving a sub button resets the
            // VR click once.
            if (!foundButton)
            {
                OnHover.Invoke();
                if (_lastHoverSubButton != null)
                {
                    _lastHoverSubButton = null;
                    InputManager.Instance.ResetVRClick();
                }
            }
        }

		if (System.Math.Abs(hitPoint2D.magnitude) <= InnerSphereRadius)
		{
            if (InnerSphere.ComponentRenderer != null && InnerSphere.ComponentMaterial != null)
			{
                InnerSphere.ComponentMaterial.color = Colors.HoverBGColor;
            }
        }
		else 
		{
            if (InnerSphere.ComponentRenderer != null && InnerSphere.ComponentMaterial != null)
			{
                InnerSphere.ComponentMaterial.color = Colors.DefaultBGColor;
            }
        }
	}
    
    /// <summary>
    /// Opens the button: it shows the active sphere and ring, sets targets that Update animates
    /// toward (position moved up to ButtonActiveMovementZ units toward the camera, scale to the
    /// expanded size), highlights the texts, raises OnSphereButtonActivated, locks out the other
    /// buttons and lifts this one to the top sorting layer. It is skipped entirely while a sub
    /// button is held.
    /// </summary>
    protected virtual void InternalOnEnter()
	{
        if (_holdSubButtonId == string.Empty)
        {
            GUIHelper.Instance.ShowGameObject(ActiveSphere.ComponentGameObject);
            GUIHelper.Instance.ShowGameObject(ActiveSphereButtonBackground.ComponentGameObject);

            // MoveTowards caps the step at ButtonActiveMovementZ. Example: 500 units from the
            // camera with a value of 50 gives a target 450 units away.
            _position = Vector3.MoveTowards(_origPosition, Camera.main.transform.position, ButtonActiveMovementZ);

            _activeScale = _origActiveScale;

            if (SubText != null)
            {
                SubText.color = _colorSubTextActive;
                SubText.gameObject.GetComponent<Canvas>().overrideSorting = true;
            }

            if (ButtonDescriptionTop != null)
            {
                ButtonDescriptionTop.color = _colorTextActive;

                Canvas canvas = ButtonDescriptionTop.gameObject.GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvas.overrideSorting = true;
                }
            }

            if (BorderSphere.ComponentMaterial != null)
			{
                BorderSphere.ComponentMaterial.color = Colors.HoverBGColor;
            }

            if (InnerSphere.ComponentRenderer != null && InnerSphere.ComponentMaterial != null)
			{
                InnerSphere.ComponentMaterial.color = Colors.HoverBGColor;
			}

			if (_boxCollider != null)
			{
				_boxCollider.size = new Vector3(_boxCollider.size.x, _boxCollider.size.y, 1.0f);
			}

			OnSphereButtonActivated.Invoke();

            ActivateSingleSphereButton(this);

            SortingManager.Instance.SetElementToLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller, SortingManagerElement.SortingLayers.Top);
        }
    }

    /// <summary>
    /// A leave event is ignored when the last raycast hit is a descendant of this button, found by
    /// walking up from the hit object's parent, so moving onto the button's own sub parts does not
    /// close it.
    /// </summary>
    protected virtual void InternalOnLeave()
    {
        if (_holdSubButtonId == string.Empty)
        {
            RaycastHit hit = InputManager.Instance.GetLastRaycastHit();
            if (hit.collider != null)
            {
                Transform parent = hit.collider.gameObject.transform.parent;
                while (parent != null)
                {
                    if (parent == this.gameObject.transform)
                    {
                        return;
                    }
                    parent = parent.transform.parent;
                }
            }

            Deactivate();

            OnSphereButtonDeactivated.Invoke();
        }
        // The inner colour reset and the scroll and input controller Leave calls run even while a
        // sub button is held.
        if (InnerSphere.ComponentRenderer != null && InnerSphere.ComponentMaterial != null)
		{
            InnerSphere.ComponentMaterial.color = Colors.DefaultBGColor;
        }
        LeaveSphereScrollControllers();
        LeaveSphereInputControllers();
    }

    /// <summary>
    /// A press over a sub button shows that sub button pressed; a press elsewhere tints the inner
    /// sphere with the pressed colour. Because GetSubButtonIfHit returns null while a sub button is
    /// held, the inner sphere is tinted then.
    /// </summary>
    protected virtual void InternalOnDown()
	{
        SphereSubButton hitButton = GetSubButtonIfHit();

        if (hitButton != null)
        {
            hitButton.OnHoverDown();
        }
        else
        { 
            if (InnerSphere.ComponentRenderer != null && InnerSphere.ComponentMaterial != null)
			{
                InnerSphere.ComponentMaterial.color = Colors.PressedBGColor;
			}
		}
	}

    protected void SetInactive()
    {
        Deactivate();
    }

    /// <summary>
    /// Closes the button. It only sets targets, so Update slides the button back to _origPosition
    /// and shrinks ActiveSphere, hiding it once it reaches the collapsed scale. It also restores
    /// text colours and sorting, hides the tooltip and ring, clears sub button hover, gives every
    /// button its collider back and returns the element to the Controller layer. _holdSubButtonId
    /// is left as it is.
    /// </summary>
    public void Deactivate()
    {
        _currentActiveSessionClickCount = 0;
        _position = _origPosition;
        _activeScale = _origInActiveScale;

        if (SubText != null)
        {
            SubText.color = Colors.HoverBGColor;

            if (SubText.gameObject != null && SubText.gameObject.GetComponent<Canvas>() != null)
            {
                SubText.gameObject.GetComponent<Canvas>().overrideSorting = _defaultSubTextOverrideSortung;
            }
        }

        if (ButtonDescriptionTop != null)
        {
            ButtonDescriptionTop.color = Colors.HoverBGColor;

            Canvas canvas = ButtonDescriptionTop.gameObject.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.overrideSorting = _defaultTextOverrideSortung;
            }
        }

        ///Hide tool tipp area
        if (ToolTippArea != null)
        {
            ToolTippArea.SetActive(false);
            _TTVisible = false;
        }

        GUIHelper.Instance.HideGameObject(ActiveSphereButtonBackground.ComponentGameObject);

        foreach (SphereSubButton button in _subButtons.Values)
        {
            button.ResetHover();
        }

        if (_boxCollider != null)
        {
            _boxCollider.size = new Vector3(_boxCollider.size.x, _boxCollider.size.y, 1.0f);
        }

        ReActivateSphereButtons();

        OnSphereButtonDeactivated.Invoke();

        SortingManager.Instance.ResetElementLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller);
    }

    /// <summary>
    /// Unlike Deactivate, this snaps the position and the ActiveSphere scale at once instead of
    /// animating them.
    /// </summary>
    public override void Reset()
    {
        _position = _origPosition;
        gameObject.transform.position = _position;
        if (ActiveSphere.ComponentGameObject != null)
        {
            ActiveSphere.ComponentGameObject.transform.localScale = _origInActiveScale;
        }
    }

    /// <summary>
    /// LookRotation of the world position turns the button to face away from the world origin.
    /// Setting both the target and the rest position keeps Update from moving it afterward.
    /// </summary>
    public override void SetLocalPosition(Vector3 newPos)
    {
        this.transform.localPosition = newPos;
        this.transform.rotation = Quaternion.LookRotation(this.transform.position);

        _position = this.gameObject.transform.position;
        _origPosition = _position;
    }

    /// <summary>
    /// HardReset snaps to newPos and makes it the new rest position. Otherwise only the target
    /// changes: Update glides there, but Deactivate or Reset would send it back to the old rest
    /// position.
    /// </summary>
    public override void SetPosition(Vector3 newPos, bool HardReset)
    {
        if (HardReset)
        {
            this.transform.position = newPos;
            this.transform.rotation = Quaternion.LookRotation(this.transform.position);

            foreach (SphereSubButton button in _subButtons.Values)
            {
                button.gameObject.transform.rotation = Quaternion.LookRotation(this.gameObject.transform.position);
            }
            _position = this.gameObject.transform.position;
            _origPosition = _position;
        }
        else
        {
            _position = newPos;
        }
    }

    public void SetLocalRotationForActiveSphereButtonBackground(float zRotation)
    {
        if (ActiveSphereButtonBackground.ComponentGameObject != null)
        {
            ActiveSphereButtonBackground.ComponentGameObject.transform.localEulerAngles = new Vector3(0, 0, zRotation);
        }
    }

    /// <summary>
    /// Returns the existing sub button for a known id and ignores the other arguments. Otherwise it
    /// reuses a hidden child object named id, re-initialised, or creates one under the background,
    /// and turns it to face outward like the button.
    /// </summary>
    public SphereSubButton AddSubButton(string id, int spherePosition, Texture2D iconTexture, UnityAction callBack)
    {
        if (!_subButtons.ContainsKey(id))
        {
            GameObject button = GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, id);
            if (button != null)
            {
                GUIHelper.Instance.ShowGameObject(button);
                _subButtons.Add(id, SphereSubButton.ReInitSphereSubButton(button, id, spherePosition, iconTexture, callBack, ActiveSphereButtonBackground.ComponentImage, SubButtonSize, InnerSphereRadius, OuterSphereRadius));
                _subButtons[id].gameObject.transform.rotation = Quaternion.LookRotation(this.gameObject.transform.position);
            }
            else
            {
                _subButtons.Add(id, SphereSubButton.CreateSphereSubButton(ActiveSphereButtonBackground.ComponentGameObject, id, spherePosition, iconTexture, callBack, ActiveSphereButtonBackground.ComponentImage, SubButtonSize, InnerSphereRadius, OuterSphereRadius));
                _subButtons[id].gameObject.transform.rotation = Quaternion.LookRotation(this.gameObject.transform.position);
            }
        }

        return _subButtons[id];
    }

    /// <summary>
    /// Only unregisters and hides the child without destroying it, so a later AddSubButton with the
    /// same id takes the reuse path.
    /// </summary>
    public void HideSubButton(string id)
    {
        if (_subButtons.ContainsKey(id))
        {
            _subButtons.Remove(id);
            GUIHelper.Instance.HideGameObject(GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, id));
        }
    }

    public void HideAllSubButtons()
    {
        foreach (string id in _subButtons.Keys)
        {
            GUIHelper.Instance.HideGameObject(GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, id));
        }
        // The dictionary is cleared after the loop, because changing it while its Keys are being
        // enumerated would throw.
        _subButtons.Clear();
    }

    protected SphereSubButton GetSubButton(string id)
	{
		SphereSubButton button = null;

		_subButtons.TryGetValue(id, out button);

		return button;
	}

    /// <summary>
    /// The id must already be registered, or the dictionary lookup throws KeyNotFoundException.
    /// While it is held, hover, enter and leave logic is suspended until UnHoldSubButton or a click
    /// on that sub button.
    /// </summary>
    protected void HoldSubButton(string id)
    {
        _holdSubButtonId = id;

        _subButtons[_holdSubButtonId].OnHoverDown();
    }

    /// <summary>
    /// Works like AddSubButton but keyed by data.Id. The reuse path re-initialises the existing
    /// child with the data, and only the create path sets the outward rotation.
    /// </summary>
    public SphereScrollController AddSubScrollController(SphereScrollControllerData data)
    {
        if (!_subScrollControllers.ContainsKey(data.Id))
        {
            GameObject button = GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, data.Id);
            if (button != null)
            {
                GUIHelper.Instance.ShowGameObject(button);
                _subScrollControllers.Add(data.Id, SphereScrollController.ReInitSphereSubController(button, data));
            }
            else
            {
                _subScrollControllers.Add(data.Id, SphereScrollController.CreateSphereSubScrollController(ActiveSphereButtonBackground.ComponentGameObject, data, this));
                _subScrollControllers[data.Id].gameObject.transform.rotation = Quaternion.LookRotation(this.gameObject.transform.position);
            }
        }

        return _subScrollControllers[data.Id];
    }

    public void HideSubScrollController(string id)
    {
        if (_subScrollControllers.ContainsKey(id))
        {
            _subScrollControllers.Remove(id);
            GUIHelper.Instance.HideGameObject(GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, id));
        }
    }

    public void HideAllSubScrollControllers()
    {
        foreach (string id in _subScrollControllers.Keys)
        {
            GUIHelper.Instance.HideGameObject(GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, id));
        }
        _subScrollControllers.Clear();
    }

    protected SphereScrollController GetSubScrollController(string id)
    {
        SphereScrollController contr = null;

        _subScrollControllers.TryGetValue(id, out contr);

        return contr;
    }

    /// <summary>
    /// True as soon as any registered scroll controller reports a hit.
    /// </summary>
    public bool IsHitSubScrollController()
    {
        bool hit = false;
        foreach (var contr in _subScrollControllers.Values)
        {
            if (contr.IsHit())
            {
                hit = true;
                break;
            }
        }
        return hit;
    }

    public void LeaveSphereScrollControllers()
    {
        foreach (var contr in _subScrollControllers.Values)
        {
            contr.Leave();
        }
    }

    /// <summary>
    /// On the reuse path, the child's existing InputFieldController is taken as it is; only a newly
    /// created controller is built from data.
    /// </summary>
    public InputFieldController AddSubInputController(InputFieldControllerData data)
    {
        if (!_subInputControllers.ContainsKey(data.Id))
        {
            GameObject button = GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, data.Id);
            if (button != null)
            {
                GUIHelper.Instance.ShowGameObject(button);
                _subInputControllers.Add(data.Id, button.GetComponent<InputFieldController>());
            }
            else
            {
                _subInputControllers.Add(data.Id, InputFieldController.CreateController(ActiveSphereButtonBackground.ComponentGameObject, data, this));
                _subInputControllers[data.Id].gameObject.transform.rotation = Quaternion.LookRotation(this.gameObject.transform.position);
            }
        }

        return _subInputControllers[data.Id];
    }

    public void HideSubInputController(string id)
    {
        if (_subInputControllers.ContainsKey(id))
        {
            _subInputControllers.Remove(id);
            GUIHelper.Instance.HideGameObject(GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, id));
        }
    }

    public void HideAllSubInputControllers()
    {
        foreach (string id in _subInputControllers.Keys)
        {
            GUIHelper.Instance.HideGameObject(GUIHelper.Instance.GetChildFromGameObject(ActiveSphereButtonBackground.ComponentGameObject, id));
        }
        _subInputControllers.Clear();
    }

    protected InputFieldController GetSubInputController(string id)
    {
        InputFieldController contr = null;

        _subInputControllers.TryGetValue(id, out contr);

        return contr;
    }

    public void LeaveSphereInputControllers()
    {
        foreach (var contr in _subInputControllers.Values)
        {
            contr.Leave();
        }
    }

    /// <summary>
    /// Runs the enter logic without a pointer event, for example to open the button from code.
    /// </summary>
    protected void HoldControl()
    {
        InternalOnEnter();
    }

    protected void UnHoldSubButton()
    {
        _holdSubButtonId = string.Empty;
    }

    /// <summary>
    /// Must run before the button is usable, typically from a subclass's start-up. It looks up the
    /// parts by child name, takes the InputItem from a "Collider" child or from this object, and
    /// replaces all listeners on each InputItem event so repeated calls do not stack handlers. Then
    /// it records the scales and position that later animations return to.
    /// </summary>
    protected void InitSpheres(bool dragable = false)
	{
        _colorTextActive = Colors.DefaultIconColor;
        _colorSubTextActive = Colors.DefaultIconColor;
        _dragable = dragable;

        InnerSphere = new ControllerItemComponents(this.gameObject, "InnerSphere");
        InnerSphereIcon = new ControllerItemComponents(this.gameObject, "Icon");
        BorderSphere = new ControllerItemComponents(this.gameObject, "BorderSphere");
        ActiveSphere = new ControllerItemComponents(this.gameObject, "ActiveSphere");
        ActiveSphereButtonBackground = new ControllerItemComponents(this.gameObject, "ActiveSphereButtonBackground");
        ButtonSubDescription = new ControllerItemComponents(this.gameObject, "ButtonSubDescription");

        _colliderGameObject = GUIHelper.Instance.GetChildFromGameObject(this.gameObject, "Collider");
        if (_colliderGameObject != null)
        {
            _inputItem = _colliderGameObject.GetComponent<InputItem>();
        }
        else
        {
            _inputItem = this.gameObject.GetComponent<InputItem>();
        }

		if (_inputItem != null)
		{
			_inputItem.OnClick.RemoveAllListeners();
			_inputItem.OnClick.AddListener(InternalOnClick);

			_inputItem.OnEnter.RemoveAllListeners();
			_inputItem.OnEnter.AddListener(InternalOnEnter);

			_inputItem.OnDown.RemoveAllListeners();
			_inputItem.OnDown.AddListener(InternalOnDown);

			_inputItem.OnLeave.RemoveAllListeners();
			_inputItem.OnLeave.AddListener(InternalOnLeave);

			_inputItem.OnMove.RemoveAllListeners();
			_inputItem.OnMove.AddListener(InternalOnMove);

			_inputItem.OnDragBegin.RemoveAllListeners();
			_inputItem.OnDragBegin.AddListener(InternalOnDragBegin);

			_inputItem.OnDragEnd.RemoveAllListeners();
			_inputItem.OnDragEnd.AddListener(InternalOnDragEnd);

            _inputItem.OnDragMove.RemoveAllListeners();
            _inputItem.OnDragMove.AddListener(InternalOnDragMove);
        }

        _boxCollider = this.gameObject.GetComponent<BoxCollider>();

        if (_colliderGameObject != null)
		{
			_meshCollider = _colliderGameObject.GetComponent<MeshCollider>();
			if (_meshCollider != null)
			{
				// The mesh collider is flattened to 0.001 on z; Update keeps that depth when it
				// rescales x and y.
				_meshCollider.transform.localScale = new Vector3(_meshCollider.transform.localScale.x, _meshCollider.transform.localScale.y, 0.001f);
			}
		}

        if (ActiveSphere.ComponentGameObject != null && ActiveSphere.ComponentRenderer != null && ActiveSphere.ComponentMaterial != null)
        {
            ActiveSphere.ComponentMaterial.color = Colors.DefaultBGColor;
            GUIHelper.Instance.HideGameObject(ActiveSphere.ComponentGameObject);

            if (_origActiveScale == Vector3.zero)
            {
                _origActiveScale = ActiveSphere.ComponentGameObject.transform.localScale;
            }
        }

        if (BorderSphere.ComponentGameObject != null && BorderSphere.ComponentRenderer != null && BorderSphere.ComponentMaterial != null)
        {
            BorderSphere.ComponentMaterial.color = Colors.HoverBGColor;
            _origInActiveScale = BorderSphere.ComponentGameObject.transform.localScale;
            // ActiveSphere starts hidden with its target at the collapsed scale, so Update leaves
            // it hidden until the first enter.
            _activeScale = _origInActiveScale;
        }

        if (InnerSphere.ComponentRenderer != null && InnerSphere.ComponentMaterial != null)
        {
            InnerSphere.ComponentMaterial.color = Colors.DefaultBGColor;
		}

        if (ActiveSphereButtonBackground.ComponentGameObject != null && ActiveSphereButtonBackground.ComponentImage != null)
        {
            ActiveSphereButtonBackground.ComponentImage.color = Colors.HoverBGColor;
            // A clockwise 360-degree radial fill starting at the top, set to 0 so the ring starts
            // empty.
            ActiveSphereButtonBackground.ComponentImage.fillMethod = Image.FillMethod.Radial360;
            ActiveSphereButtonBackground.ComponentImage.fillClockwise = true;
            ActiveSphereButtonBackground.ComponentImage.fillAmount = 0;
            ActiveSphereButtonBackground.ComponentImage.fillOrigin = (int)Image.Origin360.Top;
            GUIHelper.Instance.HideGameObject(ActiveSphereButtonBackground.ComponentGameObject);
        }
        _position = this.gameObject.transform.position;
        _origPosition = _position;

        if (ToolTippArea != null)
        {
            ToolTippArea.SetActive(false);
            _TTVisible = false;
        }

        // Text sorting is restored on the next Update rather than here.
        _needToInitTextOrder = true;

        _spheresInitialized = true;
    }

    protected void SetInnerSphereTexture(Texture2D texture)
    {
        if (InnerSphere.ComponentMaterial)
            InnerSphere.ComponentMaterial.mainTexture = texture;
    }

    /// <summary>
    /// Returns the first sub button under the last raycast hit, or null when none is hit or a sub
    /// button is held.
    /// </summary>
    protected SphereSubButton GetSubButtonIfHit()
    {
        if (_holdSubButtonId == string.Empty)
        {
            RaycastHit hit = InputManager.Instance.GetLastRaycastHit();

            Vector3 hitPoint = Vector3.zero;

            if (ActiveSphereButtonBackground != null && ActiveSphereButtonBackground.ComponentGameObject != null)
            {
                hitPoint = ActiveSphereButtonBackground.ComponentGameObject.transform.InverseTransformPoint(hit.point);
            }

            foreach (SphereSubButton button in _subButtons.Values)
            {
                if (button.IsHit(hitPoint.x, hitPoint.y))
                {
                    return button;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Marks the text dirty only when it differs from what was stored, or on the first call, so
    /// UpdateTTText writes the Text components at most once per change.
    /// </summary>
    private void SetToolTippTextInternal(string text, string subtext)
    {
        if (!_TTtextInitialized || text != _TTtext || subtext != _TTsubtext)
        {
            _TTtextInitialized = true;
            _TTtext = text;
            _TTsubtext = subtext;
            _TTupdateText = true;
        }
    }

    /// <summary>
    /// Shows the tooltip only if text has been set at least once, and does nothing if the area is
    /// already in the requested state or has not been looked up yet.
    /// </summary>
    public void SetToolTippVisible(bool show)
    {
        if (_toolTippArea != null && _TTVisible != show)
        {
            if (show && _TTtextInitialized)
            {
                _toolTippArea.SetActive(true);
                _TTVisible = true;
            }
            else
            {
                _toolTippArea.SetActive(false);
                _TTVisible = false;
            }
        } 
    }

    /// <summary>
    /// A null or empty main text hides the tooltip, and any other text shows it; the subtext alone
    /// does not decide this. The new text is applied on the next Update.
    /// </summary>
    protected virtual void SetToolTippText(string text, string subtext)
    {
        if (!string.IsNullOrEmpty(text))
        {
            if (_toolTippArea != null)
            {
                _toolTippArea.SetActive(true);
                _TTVisible = true;
            }

        }
        else
        {
            if (_toolTippArea != null)
            {
                _toolTippArea.SetActive(false);
                _TTVisible = false;
            }
        }
        SetToolTippTextInternal(text, subtext);
    }

    private void UpdateTTText()
    {
        if (_TTupdateText)
        {
            if (TTText != null)
            {
                TTText.color = Colors.TooltippColor;
                TTText.text = _TTtext;
            }

            if (TTSubText != null)
            {
                TTSubText.color = Colors.TooltippColor;
                TTSubText.text = _TTsubtext;
            }

            _TTupdateText = false;
        }
    }

    /// <summary>
    /// Each frame after InitSpheres, position and scale move toward their targets at fixed speeds.
    /// Example: at 2000 units per second and a 0.016 s frame, the step is 32 units, so 40 units of
    /// travel takes two frames, and the last step lands exactly because MoveTowards does not
    /// overshoot.
    /// </summary>
    protected void Update()
	{
        if (_spheresInitialized)
        {
            if (DefineButtonFollowActiveMovementZ && AllowButtonFollowActiveMovementZ)
            {
                // Movement stops once the button is within 0.5 units of the target; the rotation
                // is updated only while it is moving.
                if (Vector3.Distance(gameObject.transform.position, _position) > 0.5f)
                {
                    gameObject.transform.position = Vector3.MoveTowards(gameObject.transform.position, _position, _moveDistancePerSecond * Time.deltaTime);
                    gameObject.transform.rotation = Quaternion.LookRotation(gameObject.transform.position);
                }
            }

            if (ActiveSphere != null && ActiveSphere.ComponentGameObject != null)
            {
                ActiveSphere.ComponentGameObject.transform.localScale = Vector3.MoveTowards(ActiveSphere.ComponentGameObject.transform.localScale, _activeScale, _moveScalePerSecond * Time.deltaTime);

                if (_boxCollider != null)
                {
                    if (_freezeCollider == false)
                    {
                        // The box collider's x/y are twice the current ActiveSphere scale, so the
                        // hit area grows with the animation; when frozen, they are twice the
                        // collapsed scale. z stays at whatever it was set to.
                        _boxCollider.size = new Vector3(ActiveSphere.ComponentGameObject.transform.localScale.x * 2.0f, ActiveSphere.ComponentGameObject.transform.localScale.y * 2.0f, _boxCollider.size.z);
                    }
                    else
                    {
                        _boxCollider.size = new Vector3(_origInActiveScale.x * 2.0f, _origInActiveScale.y * 2.0f, _boxCollider.size.z);
                    }
                }
                else if (_meshCollider != null)
                {
                    if (ActiveSphere.ComponentGameObject.transform.localScale != _origInActiveScale)
                    {
                        // While ActiveSphere is expanded or animating, the mesh collider is 1.075
                        // times BorderSphere's scale, and 1.1 times at rest. Example: a border
                        // scale of 100 gives 107.5 versus 110.
                        _meshCollider.transform.localScale = new Vector3(BorderSphere.ComponentGameObject.transform.localScale.x * 1.075f, BorderSphere.ComponentGameObject.transform.localScale.y * 1.075f, 0.001f);
                    }
                    else
                    {
                        _meshCollider.transform.localScale = new Vector3(BorderSphere.ComponentGameObject.transform.localScale.x * 1.1f, BorderSphere.ComponentGameObject.transform.localScale.y * 1.1f, 0.001f);
                    }
                }

                // Unity's approximate Vector3 equality hides ActiveSphere once the shrink
                // animation reaches the collapsed scale; this is also what keeps it hidden after
                // InitSpheres.
                if (ActiveSphere.ComponentGameObject.transform.localScale == _origInActiveScale)
                {
                    GUIHelper.Instance.HideGameObject(ActiveSphere.ComponentGameObject);
                }
            }

            UpdateTTText();
        }
        // Runs once after InitSpheres, whether or not the spheres are initialized, and the flag is
        // cleared even if either text is missing.
        if (_needToInitTextOrder)
        {
            if (SubText != null && ButtonDescriptionTop != null)
            {
                SubText.gameObject.GetComponent<Canvas>().overrideSorting = _defaultSubTextOverrideSortung;
                ButtonDescriptionTop.gameObject.GetComponent<Canvas>().overrideSorting = _defaultTextOverrideSortung;
            }

            _needToInitTextOrder = false;
        }
        base.Update();
    }
}
