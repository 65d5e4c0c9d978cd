/*
 * Drives a round sphere button in the play scene that grows a border ring, an extra inner sphere,
 * labels and separators while hovered, and shrinks back when left. Init must run first: it builds
 * the extra sphere and separator components, colours them, sets the icon and registers sorting
 * orders. Enter and leave are paired through _isDeactivated, so a second enter does nothing until
 * a leave has run. A leave is held back while the pointer is over either quick-navigation panel,
 * and Close forces it through. A press is routed in a fixed order: sub scroll controller, border
 * ring, sub button, and finally the main sphere.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PlaySceneControl : SphereButton
{
    /// <summary>
    /// Id passed to GetSubScrollController in SetVolume; if no scroll controller is registered
    /// under it, SetVolume does nothing.
    /// </summary>
    public const string VolumeScrollControllerId = "sub_scroller_volume";

    private bool _showText;
    private bool _showSeparator;
    /// <summary>
    /// Set only by Close so InternalOnLeave tears down even while a navigation panel is hovered;
    /// cleared again at the end of that teardown.
    /// </summary>
    private bool _isExternalLeaving;

    protected ControllerItemComponents InnerSphere2;
    protected ControllerItemComponents LeftSeparator;
    protected ControllerItemComponents RightSeparator;

    /// <summary>
    /// Starts true, so border hits are tested and the ring is shown on enter until a caller turns
    /// it off.
    /// </summary>
    private bool _showBorderSphere = true;
    /// <summary>
    /// Starts true so the first InternalOnEnter runs. Enter sets it false and leave sets it true,
    /// which turns repeated enter events into no-ops.
    /// </summary>
    private bool _isDeactivated = true;
    /// <summary>
    /// Local 2D point of the last press that counted as a border hit; presses inside the inner
    /// radius leave it unchanged.
    /// </summary>
    private Vector2 _lastBorderSphereHitPoint = Vector2.zero;

    private QuickNavigation _quickNavigation;
    private TextQuickNavigation _textQuickNavigation;

    /// <summary>
    /// Raised from InternalOnDown when a press lands on the border ring;
    /// AddListenerForBorderSphereClick replaces its listeners.
    /// </summary>
    public UnityEvent OnBorderSphereClick = new UnityEvent();

    public enum ControllerMenu
    {
        Play,
        VolumeSettings,
        DisplaySettings
    };
    public static float RotationAngleForControl = -22.5f;
    /// <summary>
    /// IsHitBorderSphere compares the local 2D distance of the press against this radius: a press
    /// at (0.5, 0.4) gives 0.64, which is at least 0.6 and counts as the border; one at (0.3, 0.4)
    /// gives 0.5 and does not.
    /// </summary>
    protected static float BorderInnerSphereRadius = 0.6f; // size is smaller than actual sphere, so scale can not be detected correctly by checking magnitude of vector created at the last hit point
    protected static float BorderOuterSphereRadius = 0.63f;
    /// <summary>
    /// Backing field, left at the enum default Play until a caller assigns CurrentMenu.
    /// </summary>
    private ControllerMenu _currentMenu;

    public PlaySceneControl()
    {
        _type = ItemType.PlaySceneControl;
    }

    public ControllerMenu CurrentMenu
    {
        get { return _currentMenu; }
        set { _currentMenu = value; }
    }

    /// <summary>
    /// Setting false hides both labels at once, but setting true shows nothing yet; the labels
    /// appear on the next InternalOnEnter.
    /// </summary>
    public bool ShowText
    {
        get { return _showText; }
        set
        {
            _showText = value;
            if (_showText == false)
            {
                GUIHelper.Instance.HideGameObject(ButtonDescriptionTopGameObject);
                GUIHelper.Instance.HideGameObject(ButtonDescriptionBottomGameObject);
            }
            
        }
    }

    /// <summary>
    /// Same pattern as ShowText: false hides the separators now, true only takes effect on the next
    /// enter. LeftSeparator and RightSeparator are assigned in Init, so setting this before Init
    /// dereferences null fields.
    /// </summary>
    public bool ShowSeparator
    {
        get { return _showSeparator; }
        set
        {
            _showSeparator = value;
            if (_showSeparator == false)
            {
                GUIHelper.Instance.HideGameObject(LeftSeparator.ComponentGameObject);
                GUIHelper.Instance.HideGameObject(RightSeparator.ComponentGameObject);
            }
            
        }
    }

    /// <summary>
    /// Unlike ShowText and ShowSeparator, this applies both ways immediately. It also controls
    /// whether IsHitBorderSphere tests presses at all.
    /// </summary>
    public bool ShowBorderSphere
    {
        get { return _showBorderSphere; }
        set
        {
            _showBorderSphere = value;
            if (_showBorderSphere == false)
            {
                GUIHelper.Instance.HideGameObject(BorderSphere.ComponentGameObject);
            }
            else
            {
                GUIHelper.Instance.ShowGameObject(BorderSphere.ComponentGameObject);
            }
        }
    }

    public Vector2 LastBorderSphereHitPoint
    {
        get { return _lastBorderSphereHitPoint; }
        set { _lastBorderSphereHitPoint = value; }
    }

    /// <summary>
    /// Must run before the hover, separator or reset paths, which use InnerSphere2 and the
    /// separators that are created here. Each colour is set only when its material was found, so a
    /// prefab without that child keeps its own colour.
    /// </summary>
    public void Init(string iconName)
    {
        InitSpheres(false);

        InnerSphere2 = new ControllerItemComponents(gameObject, "InnerSphere2");
        LeftSeparator = new ControllerItemComponents(gameObject, "LeftSeparator");
        RightSeparator = new ControllerItemComponents(gameObject, "RightSeparator");

        if (InnerSphere2.ComponentRenderer != null && InnerSphere2.ComponentMaterial != null)
        {
            InnerSphere2.ComponentMaterial.color = Colors.HoverBGColor;
        }
        if (InnerSphere.ComponentMaterial != null && BorderSphere.ComponentMaterial != null)
        {
            InnerSphere.ComponentMaterial.color = Colors.DefaultBGColor;
            BorderSphere.ComponentMaterial.color = Colors.HoverBGColor;
        }
        if (LeftSeparator.ComponentMaterial != null && RightSeparator.ComponentMaterial != null)
        {
            LeftSeparator.ComponentMaterial.color = Colors.SeparatorColor;
            RightSeparator.ComponentMaterial.color = Colors.SeparatorColor;
        }

        AllowButtonFollowActiveMovementZ = false;

        // The icon is looked up by name in ControllerManager; if the lookup yields null, SetIcon
        // keeps the current texture.
        SetIcon(ControllerManager.Instance.GetIcon(iconName));
        // Called last so the sorting registration happens once the children have been looked up
        // and coloured.
        SetSortingOrders();
    }

    /// <summary>
    /// Restores only the two sphere colours; scale, visibility and _isDeactivated are left as they
    /// are.
    /// </summary>
    public override void Reset()
    {
        if (InnerSphere.ComponentMaterial != null && BorderSphere.ComponentMaterial != null)
        {
            InnerSphere.ComponentMaterial.color = Colors.DefaultBGColor;
            BorderSphere.ComponentMaterial.color = Colors.HoverBGColor;
        }
    }

    public void SetButtonIcon(string iconName)
    {
        SetIcon(ControllerManager.Instance.GetIcon(iconName));
    }

    /// <summary>
    /// Clears existing listeners first, so only the most recent callback is kept.
    /// </summary>
    public void AddListenerForMainButtonClick(UnityAction callback)
    {
        OnClick.RemoveAllListeners();
        OnClick.AddListener(callback);
    }

    /// <summary>
    /// Same replacement rule as the main click: exactly the latest callback stays registered.
    /// </summary>
    public void AddListenerForBorderSphereClick(UnityAction callback)
    {
        OnBorderSphereClick.RemoveAllListeners();
        OnBorderSphereClick.AddListener(callback);
    }

    /// <summary>
    /// Creates the sub button with no texture or callback; ChangeSubButton supplies them later for
    /// the same position.
    /// </summary>
    public SphereSubButton AddPlaySceneSubButton(int btnPosition)
    {
        string subButtonId = GetBtnId(btnPosition);
        AddSubButton(subButtonId, btnPosition, null, null);
        return GetSubButton(subButtonId);
    }

    /// <summary>
    /// Converts the position to its string id and calls the base overload that takes an id.
    /// </summary>
    public void HideSubButton(int btnPosition)
    {
        string subButtonId = GetBtnId(btnPosition);
        HideSubButton(subButtonId);
    }

    /// <summary>
    /// Does nothing when no sub button exists for the position, for example before
    /// AddPlaySceneSubButton was called for it.
    /// </summary>
    public void ChangeSubButton(int btnPosition, Texture2D texture, UnityAction callback)
    {
        string subButtonId = GetBtnId(btnPosition);
        SphereSubButton subButton = GetSubButton(subButtonId);
        if (subButton != null)
        {
            subButton.SetTexture(texture);
            subButton.SetCallback(callback);
        }
    }

    public void SetSubButtonIconHighlighted(int btnPosition)
    {
        SetSubButtonIconColor(btnPosition, Colors.ActiveColor);
    }

    public void SetSubButtonIconDark(int btnPosition)
    {
        SetSubButtonIconColor(btnPosition, Colors.DefaultIconColor);
    }

    public void SetSubButtonIconColor(int btnPosition, Color newColor)
    {
        string subButtonId = GetBtnId(btnPosition);
        SphereSubButton subButton = GetSubButton(subButtonId);
        if (subButton != null)
        {
            subButton.SetColor(newColor);
        }
    }

    /// <summary>
    /// Takes volume as a fraction and scales it for the scroller, so 0.35 becomes a scroll value of
    /// 35.
    /// </summary>
    public void SetVolume(float volume)
    {
        SphereScrollController sphereScrollController = GetSubScrollController(VolumeScrollControllerId);
        if(sphereScrollController != null)
        {
            sphereScrollController.SetScrollValue(volume * 100f);
        }
    }

    /// <summary>
    /// Converts a percentage to an image fill fraction and clamps it: 45 gives 0.45, 150 gives 1.0
    /// and -20 gives 0.
    /// </summary>
    public void FillBorderSphere(float percentageToFill)
    {
        float percentageToFillInDecimal = percentageToFill / 100.0f;
        if (percentageToFillInDecimal < 0)
            percentageToFillInDecimal = 0;
        else if (percentageToFillInDecimal > 1.0f)
            percentageToFillInDecimal = 1.0f;

        if (BorderSphere.ComponentImage != null)
        {
            BorderSphere.ComponentImage.fillAmount = percentageToFillInDecimal;
        }
    }

    public void SetText(string newText)
    {
        if (ButtonDescriptionTop != null)
            ButtonDescriptionTop.text = newText;
    }

    public void SetTextRoomName(string newText)
    {
        if (ButtonDescriptionBottom != null)
        {
            ButtonDescriptionBottom.text = newText;
        }
    }


    /// <summary>
    /// Finds each navigation component once and caches it. QuickNavigation is re-initialised on
    /// every call, but the OnLeave handler is attached only when TextQuickNavigation is first
    /// found, so repeated calls do not stack handlers.
    /// </summary>
    public void InitQuickNavigations(Guid roomId, VRXPlayerManager vrxPlayerManager)
    {
        if (_quickNavigation == null)
        {
            GameObject quickNavigationGameObject = GUIHelper.Instance.FindInactiveObject(gameObject, "QuickNavigation");
            if (quickNavigationGameObject != null)
            {
                _quickNavigation = quickNavigationGameObject.GetComponent<QuickNavigation>();
            }
        }

        if (_quickNavigation != null)
        {
            _quickNavigation.Init(roomId, vrxPlayerManager, this);
        }

        if (_textQuickNavigation == null)
        {
            GameObject textQuickNavigationGameObject = GUIHelper.Instance.FindInactiveObject(gameObject, "TextQuickNavigation");
            if (textQuickNavigationGameObject != null)
            {
                _textQuickNavigation = textQuickNavigationGameObject.GetComponent<TextQuickNavigation>();

                // Leaving the text panel re-runs the leave check, so the button collapses once the
                // pointer is off the button and both panels.
                _textQuickNavigation.OnLeave += InternalOnLeave;
            }
        }
    }

    /// <summary>
    /// Guarded by _isDeactivated so the expansion below runs once per hover, not on every enter
    /// event.
    /// </summary>
    protected override void InternalOnEnter()
    {
        if (_isDeactivated == true)
        {
            base.InternalOnEnter();

            if (InnerSphere.ComponentMaterial != null && BorderSphere.ComponentMaterial != null)
            {
                InnerSphere.ComponentMaterial.color = Colors.HoverBGColor;
                BorderSphere.ComponentMaterial.color = Colors.HoverBGColor;
            }

            if (BorderSphere != null && BorderSphere.ComponentGameObject != null)
            {
                // Grows the ring from the 0.2 leave scale to 0.63, which equals
                // BorderOuterSphereRadius, keeping z; the size delta is written with the same
                // value on enter and leave.
                BorderSphere.ComponentGameObject.transform.localScale = new Vector3(0.63f, 0.63f, BorderSphere.ComponentGameObject.transform.localScale.z);
                RectTransform rect = BorderSphere.ComponentGameObject.GetComponent<RectTransform>();
                if (rect != null)
                {
                    rect.sizeDelta = new Vector2(2.01f, 2.01f);
                }
            }

            GUIHelper.Instance.ShowGameObject(InnerSphere2.ComponentGameObject);
            if (ShowText)
            {
                GUIHelper.Instance.ShowGameObject(ButtonDescriptionTopGameObject);
                GUIHelper.Instance.ShowGameObject(ButtonDescriptionBottomGameObject);
                // Lets the label canvas use its own sorting so the text draws above the expanded
                // spheres.
                if (TextCanvas != null)
                {
                    TextCanvas.overrideSorting = true;
                }
            }
            else
            {
                GUIHelper.Instance.HideGameObject(ButtonDescriptionTopGameObject);
                GUIHelper.Instance.HideGameObject(ButtonDescriptionBottomGameObject);
            }
            if (ShowSeparator)
            {
                GUIHelper.Instance.ShowGameObject(LeftSeparator.ComponentGameObject);
                GUIHelper.Instance.ShowGameObject(RightSeparator.ComponentGameObject);
            }
            else
            {
                GUIHelper.Instance.HideGameObject(LeftSeparator.ComponentGameObject);
                GUIHelper.Instance.HideGameObject(RightSeparator.ComponentGameObject);
            }
            // The border ring follows the flag here as well, because leave does not hide it and a
            // flag change made while collapsed has to be applied.
            if (ShowBorderSphere)
                GUIHelper.Instance.ShowGameObject(BorderSphere.ComponentGameObject);
            else
                GUIHelper.Instance.HideGameObject(BorderSphere.ComponentGameObject);

            // The quick-navigation panel is activated on enter and deactivated on leave.
            if (_quickNavigation != null)
            {
                _quickNavigation.Activate();
            }

            _isDeactivated = false;
        }
    }

    /// <summary>
    /// Forces a full leave even while a navigation panel is hovered; the flag is cleared inside
    /// InternalOnLeave.
    /// </summary>
    public void Close()
    {
        _isExternalLeaving = true;
        InternalOnLeave();
    }

    protected override void InternalOnLeave()
    {
        // A leave is ignored while either panel is hovered, so the pointer can move from the
        // button onto a panel without the button collapsing; a missing panel counts as not
        // hovered.
        bool isHoveringQuickNavigation = _quickNavigation != null && _quickNavigation.IsHover();
        bool isHoveringTextQuickNavigation = _textQuickNavigation != null && _textQuickNavigation.IsHover();
        // always disable if external leaving
        if (_isExternalLeaving == true || ((isHoveringQuickNavigation == false) && (isHoveringTextQuickNavigation == false)))
        {
            base.InternalOnLeave();

            if (InnerSphere.ComponentMaterial != null && BorderSphere.ComponentMaterial != null)
            {
                InnerSphere.ComponentMaterial.color = Colors.DefaultBGColor;
                BorderSphere.ComponentMaterial.color = Colors.HoverBGColor;
            }

            if (BorderSphere.ComponentGameObject != null)
            {
                // Shrinks the ring back to 0.2 in x and y while keeping z, undoing the 0.63 enter
                // scale.
                BorderSphere.ComponentGameObject.transform.localScale = new Vector3(0.2f, 0.2f, BorderSphere.ComponentGameObject.transform.localScale.z);
                RectTransform rect = BorderSphere.ComponentGameObject.GetComponent<RectTransform>();
                if (rect != null)
                {
                    rect.sizeDelta = new Vector2(2.01f, 2.01f);
                }
            }

            GUIHelper.Instance.HideGameObject(InnerSphere2.ComponentGameObject);
            GUIHelper.Instance.HideGameObject(ButtonDescriptionTopGameObject);
            GUIHelper.Instance.HideGameObject(ButtonDescriptionBottomGameObject);
            GUIHelper.Instance.HideGameObject(LeftSeparator.ComponentGameObject);
            GUIHelper.Instance.HideGameObject(RightSeparator.ComponentGameObject);

            if (_quickNavigation != null)
            {
                _quickNavigation.Deactivate();
            }

            // Allows the next InternalOnEnter to expand the button again.
            _isDeactivated = true;

            if (_textQuickNavigation != null)
            {
                _textQuickNavigation.HideTextQuickNavigation();
            }

            // Reset so later ordinary leaves respect panel hovering again.
            _isExternalLeaving = false;
        }
    }

    /// <summary>
    /// The checks run in priority order. A press on a sub scroll controller is left to it, a press
    /// on the ring raises the border event, a sub button gets its own press, and only then is the
    /// main sphere tinted.
    /// </summary>
    protected override void InternalOnDown()
    {
        if (IsHitSubScrollController())
        {
            return;
        }

        if (IsHitBorderSphere() == true)
        {
            OnBorderSphereClick.Invoke();
            return;
        }

        SphereSubButton subButton = GetSubButtonIfHit();
        if (subButton != null)
        {
            subButton.OnHoverDown();
        }
        else if (InnerSphere.ComponentMaterial != null)
        {
            InnerSphere.ComponentMaterial.color = Colors.ActiveColor;
        }
    }

    /// <summary>
    /// Maps positions 0 to 7 to fixed sub-button ids; any other position returns string.Empty.
    /// </summary>
    private string GetBtnId(int btnPosition)
    {
        string subButtonId = string.Empty;

        switch (btnPosition)
        {
            case 0:
                subButtonId = "SUB_BTN_ZERO";
                break;
            case 1:
                subButtonId = "SUB_BTN_ONE";
                break;
            case 2:
                subButtonId = "SUB_BTN_TWO";
                break;
            case 3:
                subButtonId = "SUB_BTN_THREE";
                break;
            case 4:
                subButtonId = "SUB_BTN_FOUR";
                break;
            case 5:
                subButtonId = "SUB_BTN_FIVE";
                break;
            case 6:
                subButtonId = "SUB_BTN_SIX";
                break;
            case 7:
                subButtonId = "SUB_BTN_SEVEN";
                break;
        }

        return subButtonId;
    }

    /// <summary>
    /// A null texture or a missing raw image leaves the icon untouched; otherwise the texture is
    /// set and the tint returns to the default icon colour.
    /// </summary>
    private void SetIcon(Texture2D iconTexture)
    {
        if (InnerSphereIcon.ComponentRawImage != null && iconTexture != null)
        {
            InnerSphereIcon.ComponentRawImage.texture = iconTexture;
            InnerSphereIcon.ComponentRawImage.color = Colors.DefaultIconColor;
        }
    }

    /**
     * gets the last raycast hit by the inputmanager and calculates the place the user has clicked
     */
    private bool IsHitBorderSphere()
    {
        // Only tested while the ring is shown; otherwise the result is false.
        bool result = false;
        if (ShowBorderSphere)
        {
            RaycastHit lastProjectedHit = InputManager.Instance.GetLastRaycastHit();
            Vector3 relHitPosition = Vector3.zero;
            
            if (ActiveSphereButtonBackground.ComponentGameObject != null)
            {
                // Moves the world hit point into the background's local space so the distance is
                // measured from the sphere centre. If the background is missing the point stays at
                // zero and never counts as a border hit.
                relHitPosition = ActiveSphereButtonBackground.ComponentGameObject.transform.InverseTransformPoint(lastProjectedHit.point);
            }

            // z is dropped, so only the distance within the button plane decides the hit.
            Vector2 relHitPosition2D = new Vector2(relHitPosition.x, relHitPosition.y);
            float magnitude = Math.Abs(relHitPosition2D.magnitude);
            if (magnitude >= BorderInnerSphereRadius)
            {
                result = true;

                _lastBorderSphereHitPoint = relHitPosition2D;
            }
        }

        return result;
    }

    /// <summary>
    /// Registers one sorting element for this button, with each named child given an order group
    /// from 0 to 4. Children of TextQuickNavigation are ranked separately: the panel itself in
    /// group 0 and its MiddleArea in group 1.
    /// </summary>
    private void SetSortingOrders()
    {
        SortingManagerElement element = new SortingManagerElement();
        element.ElementId = _sortingManagerId;
        element.ElementGameObject = gameObject;

        GameObject middleAreaParent = GUIHelper.Instance.GetChildFromGameObject(gameObject, "TextQuickNavigation");

        // BORDER SPHERES ON BOTTOM
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "LeftSeparator"), 0));
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "RightSeparator"), 0));
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "BorderSphere"), 0));

        // THEN COMES 2x INNER SPHERE [ACTIVE SPHERE AND INNER SPHERE] ON TOP
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "ActiveSphere"), 1));
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "ActiveSphereButtonBackground"), 2));
        
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "ButtonDescription"), 3));
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "ButtonDescription2"), 3));
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "InnerSphere"), 3));
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "InnerSphere2"), 3)); 

        // ICON SHOULD BE ON TOP
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(gameObject, "Icon"), 4));
        element.AddSubElement(new SortingManagerSubElement(middleAreaParent, 0));                                   //background
        element.AddSubElement(new SortingManagerSubElement(GUIHelper.Instance.GetChildFromGameObject(middleAreaParent, "MiddleArea"), 1)); // everything inside the middle area goes here   

        SortingManager.Instance.AddControllerSortingElement(element);
    }

	// Use this for initialization
	void Start ()
    {
       
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Keeps the base per-frame update running.
        base.Update();
    }
}
