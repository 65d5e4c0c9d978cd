/*
 * Drives a round settings button that opens sub-button menus for choosing a graphics quality level
 * and, except on Android and iOS, an input type. The MenuState field decides which sub-buttons
 * SetSubButtons builds. Choosing a menu entry switches the state and shows a back-arrow icon, and
 * clicking the main button returns to the default menu. Quality choices go to Unity's
 * QualitySettings and are saved through SettingsManager, and GetQualityLevel reads them back to
 * pick icons and highlight colours. Input-type buttons are coloured from InputManager's current
 * and possible modes. Those colours are refreshed every frame while that menu is open and also
 * select the hover tooltip texts.
 */
using UnityEngine;
using Assets.SharedElements.Scripts.Helper;
using System.Collections.Generic;

public class SettingsControl : SphereButton
{
    /// <summary>
    /// defaultMenu lists the quality and input-type entries. The other two states each list the
    /// options of one entry.
    /// </summary>
    public enum MenuState
    {
        defaultMenu,
        setQuality,
        setInputType
    }

    private MenuState _menuState = MenuState.defaultMenu;

    /// <summary>
    /// Maps a sub-button name to whether its input type was unavailable at the last colouring.
    /// SetInputTypeButtonColor fills it and OnHoverSubButtons reads it to choose the tooltip text.
    /// </summary>
    Dictionary<string, bool> subButtonsDisabled = new Dictionary<string, bool>();

    public SettingsControl() : base()
    {
        _type = ItemType.SettingsControl;
    }

    /// <summary>
    /// Clicking the main button acts as "back": in a submenu it restores the settings icon and the
    /// default buttons, and in the default menu it does nothing.
    /// </summary>
    private void internalOnClick()
    {
        if (_menuState == MenuState.defaultMenu)
        {
            return;
        }

        _menuState = MenuState.defaultMenu;
        SetIcon(Singleton<ControllerManager>.Instance.GetIcon("ic_settings"));
        SetSubButtons();
    }

    /// <summary>
    /// Toggles between the default menu and the quality submenu. Only entering the submenu changes
    /// the icon; leaving is handled by the state reset and the rebuild below.
    /// </summary>
    protected void InternalOnSubSetQualityClick()
    {
        if (_menuState == MenuState.defaultMenu)
        {
            _menuState = MenuState.setQuality;
            SetIcon(Singleton<ControllerManager>.Instance.GetIcon("ic_arrow_left"));
        }
        else
        {
            _menuState = MenuState.defaultMenu;
        }
        SetSubButtons();
    }

    private void InternalSetQualityLow()
    {
        // Levels 0, 3 and 5 are the only values the quality buttons write. The same numbers are
        // matched in SetQualityButtonColors and SetSubButtonsStateDefault.
        QualitySettings.SetQualityLevel(0);
        Singleton<SettingsManager>.Instance.SetSetting("settings", "qualitylevel", "0", false);
        SetQualityButtonColors();
    }

    private void InternalSetQualityMid()
    {
        QualitySettings.SetQualityLevel(3);
        Singleton<SettingsManager>.Instance.SetSetting("settings", "qualitylevel", "3", false);
        SetQualityButtonColors();
    }

    private void InternalSetQualityHigh()
    {
        QualitySettings.SetQualityLevel(5);
        Singleton<SettingsManager>.Instance.SetSetting("settings", "qualitylevel", "5", false);
        SetQualityButtonColors();
    }

    protected void InternalOnSubSetInputTypeClick()
    {
        if (_menuState == MenuState.defaultMenu)
        {
            _menuState = MenuState.setInputType;
            SetIcon(Singleton<ControllerManager>.Instance.GetIcon("ic_arrow_left"));
        }
        else
        {
            _menuState = MenuState.defaultMenu;
        }
        SetSubButtons();
    }

    /// <summary>
    /// Lifts this element from the Controller layer to the Top layer while the button is active;
    /// InternalOnDeactivated puts it back.
    /// </summary>
    private void InternalOnActivated()
    {
        Singleton<SortingManager>.Instance.SetElementToLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller, SortingManagerElement.SortingLayers.Top);
    }

    private void InternalOnDeactivated()
    {
        Singleton<SortingManager>.Instance.ResetElementLayer(_sortingManagerId, SortingManagerElement.SortingLayers.Controller);
    }

    private void OnHoverSubButtons(string id)
    {
        // Tooltip keys are built as "TT_" + id + suffix. For example, id "CT_Set_Quality_Low"
        // reads "TT_CT_Set_Quality_Low_HEADER".
        string desc = Singleton<LocalizationManager>.Instance.GetString( "TT_" + id + "_HEADER", " " );
        // workaround, because empty strings don't work
        desc = desc.Trim();

        string text = Singleton<LocalizationManager>.Instance.GetString( "TT_" + id + "_TEXT", " " );
        // A button recorded as unavailable shows the "_TEXT_Disabled" variant instead of the
        // normal text.
        if (subButtonsDisabled.ContainsKey(id) && subButtonsDisabled[id])
        {
            text = Singleton<LocalizationManager>.Instance.GetString("TT_" + id + "_TEXT_Disabled", " ");
        }
        text = text.Trim();
        SetToolTippText( desc, text );
    }

    private void OnHoverSettingsControl()
    {
        // In the default menu the sub-button lookup runs first, and the second SetToolTippText
        // then replaces its result with the common header and empty text. The setQuality state has
        // no case, so the tooltip is left as it was.
        switch( _menuState )
        {
            case MenuState.defaultMenu:
                OnHoverSubButtons( "CT_Settings" );
                string desc = Singleton<LocalizationManager>.Instance.GetString( "Settings_COMMON_USECASE_INFO_HEADER", " " );
                desc = desc.Trim();
                SetToolTippText( desc, string.Empty );
                break;
            case MenuState.setInputType:
                OnHoverSubButtons( "CT_Set_InputType" );
                break;
        }
    }

    private void SetSubButtons()
    {
        // Every rebuild clears the previous sub-buttons first, so the buttons of one state never
        // mix with those of another.
        HideAllSubButtons();
        switch( _menuState )
        {
            case MenuState.defaultMenu:
                SetSubButtonsStateDefault();
                break;
            case MenuState.setQuality:
                SetSubButtonsStateSetQuality();
                break;
            case MenuState.setInputType:
                SetSubButtonsStateSetInputType();
                break;
        }
    }

    private void SetSortingOrders()
    {
        SortingManagerElement element = new SortingManagerElement
        {
            ElementId = _sortingManagerId,
            ElementGameObject = gameObject
        };

        GameObject tooltipper = Singleton<GUIHelper>.Instance.GetChildFromGameObject(gameObject, "ToolTippBackground");
        // The second argument orders the parts within this element: spheres 0 to 3 below the icon
        // and description texts at 4. The tooltip texts sit at 1 above their background at 0.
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

    private void SetSubButtonsStateDefault()
    {
        AddSubButton("CT_Set_Quality", 0, Singleton<ControllerManager>.Instance.GetIcon("ic_quality_white"), InternalOnSubSetQualityClick);
        // Chooses the quality entry's icon from the stored level. A level other than 0, 3 or 5
        // keeps the low-quality icon added above.
        switch (GetQualityLevel())
        {
            case 0:
                GetSubButton("CT_Set_Quality").SetTexture(Singleton<ControllerManager>.Instance.GetIcon("ic_quality_white"));
                break;
            case 3:
                GetSubButton("CT_Set_Quality").SetTexture(Singleton<ControllerManager>.Instance.GetIcon("ic_qualityM_white"));
                break;
            case 5:
                GetSubButton("CT_Set_Quality").SetTexture(Singleton<ControllerManager>.Instance.GetIcon("ic_qualityH_white"));
                break;
        }
        // The input-type entry exists only on platforms that are neither Android nor iOS.
        if (DeviceDetector.IsAndroid == false && DeviceDetector.IsIOS == false)
        {
            SphereSubButton ssb = AddSubButton("CT_Set_InputType", 1, Singleton<ControllerManager>.Instance.GetIcon("ic_inputtype_mouse_grab"), InternalOnSubSetInputTypeClick);
            if (ssb != null)
            {
                // Passing the new button switches SetInputTypeButtonsColor to icon mode, so the
                // entry shows the icon of the input type currently in use.
                SetInputTypeButtonsColor(ssb);
            }
        }
    }

    private void SetSubButtonsStateSetQuality()
    {
        AddSubButton("CT_Set_Quality_Low", 1, Singleton<ControllerManager>.Instance.GetIcon("ic_quality_white"), InternalSetQualityLow);
        AddSubButton("CT_Set_Quality_Mid", 0, Singleton<ControllerManager>.Instance.GetIcon("ic_qualityM_white"), InternalSetQualityMid);
        AddSubButton("CT_Set_Quality_High", 7, Singleton<ControllerManager>.Instance.GetIcon("ic_qualityH_white"), InternalSetQualityHigh);
        SetQualityButtonColors();
    }

    private void SetSubButtonsStateSetInputType()
    {
        AddSubButton("CT_Set_InputType_MouseMode_Def", 6, Singleton<ControllerManager>.Instance.GetIcon("ic_vr_input_MouseCP"), () => { Singleton<InputManager>.Instance.SetInputType(InputManager.InputMode.MouseMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.right, true); });
        AddSubButton("CT_Set_InputType_MouseMode_Look", 7, Singleton<ControllerManager>.Instance.GetIcon("ic_vr_input_MouseView"), () => { Singleton<InputManager>.Instance.SetInputType(InputManager.InputMode.MouseMode, InputManager.MouseMode.LookAround, VRContollerInputManager.eVRHand.right, true); });
        AddSubButton("CT_Set_InputType_VrLook", 0, Singleton<ControllerManager>.Instance.GetIcon("ic_vr_input_EFocus"), () => { Singleton<InputManager>.Instance.SetInputType(InputManager.InputMode.VRLookMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.right, true); });

        AddSubButton("CT_Set_InputType_VrRemote", 1, Singleton<ControllerManager>.Instance.GetIcon("ic_vr_input_Remote"), () => { Singleton<InputManager>.Instance.SetInputType(InputManager.InputMode.VRRemoteMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.right, true); });

        AddSubButton("CT_Set_InputType_VrController_Right", 2, Singleton<ControllerManager>.Instance.GetIcon("ic_vr_input_Rcontrol"), () => { Singleton<InputManager>.Instance.SetInputType(InputManager.InputMode.VRControllerMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.right, true); });

        AddSubButton("CT_Set_InputType_VrController_Left", 3, Singleton<ControllerManager>.Instance.GetIcon("ic_vr_input_Lcontrol"), () => { Singleton<InputManager>.Instance.SetInputType(InputManager.InputMode.VRControllerMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.left, true); });

        // With no main button, the same call colours the six option buttons and records which ones
        // are unavailable.
        SetInputTypeButtonsColor(null);
    }

    public void Init()
    {
        // Init always starts in the default menu, so Reset leaves any open submenu.
        if (_menuState != MenuState.defaultMenu)
        {
            _menuState = MenuState.defaultMenu;
        }

        // Reapplies the saved level at start-up; with nothing saved this sets the level Unity
        // already has.
        QualitySettings.SetQualityLevel(GetQualityLevel());

		SetText(Singleton<LocalizationManager>.Instance.GetString("Settings_COMMON_USECASE_INFO_HEADER", " "), string.Empty);
		InitSpheres(false);
        SetIcon(Singleton<ControllerManager>.Instance.GetIcon("ic_settings"));
        OnSphereButtonActivated.AddListener(InternalOnActivated);
        OnSphereButtonDeactivated.AddListener(InternalOnDeactivated);
        OnClick.AddListener(internalOnClick);
        OnHoverSubButton.AddListener(OnHoverSubButtons);
        OnHover.AddListener(OnHoverSettingsControl);

        // Distance the button moves along Z when active, used by the SphereButton base.
        ButtonActiveMovementZ = 10f;

        SetSubButtons();
        SetSortingOrders();
    }

    public override void Reset()
    {
        Init();
        base.Reset();
    }

    private void SetIcon(Texture2D iconTexture)
    {
        // Does nothing when the icon image or the texture is missing, so an unknown icon name
        // keeps the previous icon.
        if (InnerSphereIcon.ComponentRawImage != null && iconTexture != null)
        {
            InnerSphereIcon.ComponentRawImage.texture = iconTexture;
            InnerSphereIcon.ComponentRawImage.color = Colors.DefaultIconColor;
        }
    }

    private int GetQualityLevel()
    {
        string level = Singleton<SettingsManager>.Instance.GetSetting("settings", "qualitylevel");
        // A missing or empty setting falls back to Unity's current level. Otherwise the text must
        // be an integer, because int.Parse throws on anything else. For example, "3" gives 3.
        return (string.IsNullOrEmpty(level) == true) ? UnityEngine.QualitySettings.GetQualityLevel() : int.Parse(level);
    }

    private void SetQualityButtonColors()
    {
        // The button matching the level gets the pressed colour and the others the default. For
        // example, level 3 marks Mid. Any other level leaves all three colours unchanged.
        switch (GetQualityLevel())
        {
            case 0:
                GetSubButton("CT_Set_Quality_Low").SetColor(Colors.PressedBGColor);
                GetSubButton("CT_Set_Quality_Mid").SetColor(Colors.DefaultIconColor);
                GetSubButton("CT_Set_Quality_High").SetColor(Colors.DefaultIconColor);
                break;
            case 3:
                GetSubButton("CT_Set_Quality_Low").SetColor(Colors.DefaultIconColor);
                GetSubButton("CT_Set_Quality_Mid").SetColor(Colors.PressedBGColor);
                GetSubButton("CT_Set_Quality_High").SetColor(Colors.DefaultIconColor);
                break;
            case 5:
                GetSubButton("CT_Set_Quality_Low").SetColor(Colors.DefaultIconColor);
                GetSubButton("CT_Set_Quality_Mid").SetColor(Colors.DefaultIconColor);
                GetSubButton("CT_Set_Quality_High").SetColor(Colors.PressedBGColor);
                break;
        }
    }

    private void SetInputTypeButtonsColor(SphereSubButton mainButton = null)
    {
        SetInputTypeButtonColor("CT_Set_InputType_MouseMode_Def", InputManager.InputMode.MouseMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.right, mainButton, "ic_vr_input_MouseCP");
        SetInputTypeButtonColor("CT_Set_InputType_MouseMode_Look", InputManager.InputMode.MouseMode, InputManager.MouseMode.LookAround, VRContollerInputManager.eVRHand.right, mainButton, "ic_vr_input_MouseView");
        SetInputTypeButtonColor("CT_Set_InputType_VrLook", InputManager.InputMode.VRLookMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.right, mainButton, "ic_vr_input_EFocus");

        SetInputTypeButtonColor("CT_Set_InputType_VrRemote", InputManager.InputMode.VRRemoteMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.right, mainButton, "ic_vr_input_Remote");

        SetInputTypeButtonColor("CT_Set_InputType_VrController_Right", InputManager.InputMode.VRControllerMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.right, mainButton, "ic_vr_input_Rcontrol");

        SetInputTypeButtonColor("CT_Set_InputType_VrController_Left", InputManager.InputMode.VRControllerMode, InputManager.MouseMode.GrabAndMove, VRContollerInputManager.eVRHand.left, mainButton, "ic_vr_input_Lcontrol");
    }

    private void SetInputTypeButtonColor(string name, InputManager.InputMode inputMode, InputManager.MouseMode mouseMode, VRContollerInputManager.eVRHand hand, SphereSubButton mainButton = null, string iconName = "")
    {
        // Icon mode: only the main entry's texture changes, and only when this option is the
        // current input type. Because each option is tried in turn, the entry ends up with the
        // icon of whichever option matches.
        if (mainButton != null && string.IsNullOrEmpty(iconName) == false)
        {
            if (Singleton<InputManager>.Instance.IsCurrentInputType(inputMode, mouseMode, hand))
            {
                mainButton.SetTexture(Singleton<ControllerManager>.Instance.GetIcon(iconName));
            }
        }
        else
        {
            SphereSubButton ssb = GetSubButton(name);
            if (ssb != null)
            {
                // The flag is reset to false before each check, so a type that becomes possible
                // again loses its disabled tooltip.
                if (!subButtonsDisabled.ContainsKey(name))
                {
                    subButtonsDisabled.Add(name, false);
                }
                else
                {
                    subButtonsDisabled[name] = false;
                }

                // An impossible type is greyed out even if it is current. Otherwise the current
                // type gets the pressed colour and the rest the default.
                if (Singleton<InputManager>.Instance.IsInputTypePossible(inputMode, false))
                {
                    if (Singleton<InputManager>.Instance.IsCurrentInputType(inputMode, mouseMode, hand))
                    {
                        ssb.SetColor(Colors.PressedBGColor);
                    }
                    else
                    {
                        ssb.SetColor(Colors.DefaultIconColor);
                    }
                }
                else
                {
                    ssb.SetColor(Colors.DisableIconColor);
                    subButtonsDisabled[name] = true;
                }
            }
        }
    }

    private void Update()
    {
        base.Update();
        // The colours follow input-type changes made elsewhere, but only while the input-type
        // submenu is shown.
        if( _menuState == MenuState.setInputType )
        {
            SetInputTypeButtonsColor(null);
        }
    }
}
