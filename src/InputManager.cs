/*
 * Turns mouse, touch, head gaze, remote or tracked-controller input into one ray per frame,
 * raycasts it and drives hover, click and drag calls on the InputItem under it. Update reapplies
 * the mode through SetMode, which falls back from controller to remote to gaze to mouse when
 * hardware is missing, and then runs the Handle method for that mode. Each Handle method builds
 * _CurrentRay via UpdateCurrentRay, places the cursor and updates the shared _CurrentItem. Mouse,
 * touch and gyro input also turn and zoom the tagged main cameras. InitScene rebinds cameras and
 * UI after each scene load, and a wait state overrides most modes.
 */
using Assets.SharedElements.Scripts.Helper;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Derives from Singleton&lt;InputManager&gt;. Other code reads the ray, the last hit and the mode
/// through the public getters, and changes input through SetInputType, SwitchMobileMode and
/// SetGyroActive.
/// </summary>
public class InputManager : Singleton<InputManager>
{
    /// <summary>
    /// SetMode and the Handle methods act only on the first five values. ModeToString maps
    /// MobileTouchMode and the last value to an empty string.
    /// </summary>
    public enum InputMode { MouseMode, VRLookMode, VRRemoteMode, VRControllerMode, MobileTouchMode, CandangModeMagicLeap };
    /// <summary>
    /// The two styles differ only in the sign of the camera rotation applied while dragging, as
    /// HandleMouseMode shows.
    /// </summary>
    public enum MouseMode { LookAround, GrabAndMove };
    /// <summary>
    /// Raised by ResetMouse with the main camera's Euler angles, captured before the cameras are
    /// zeroed.
    /// </summary>
    public class UnityEventCameraReset : UnityEvent<Vector3> { }

    /// <summary>
    /// Accumulated camera pitch (X) and yaw (Y) in degrees. They are written to every collected
    /// camera while mouse-dragging and by the gyro path in non-touch mobile modes; Z is only ever
    /// reset.
    /// </summary>
    private float _MouseCameraY = 0;
    private float _MouseCameraX = 0;
    private float _MouseCameraZ = 0;
    /// <summary>
    /// Time of the last single press. A second press within _MouseDelayForDoubleClick seconds sets
    /// _MouseDoubleClicked, and the view is reset on release.
    /// </summary>
    private float _MouseTimerForDoubleClick = 0f;
    private readonly float _MouseDelayForDoubleClick = 0.5f;
    private bool _MouseDoubleClicked = false;
    /// <summary>
    /// True while a left-button drag rotates the cameras. While it is set, HandleMouseMode skips
    /// all item hit testing.
    /// </summary>
    private bool _MouseMovingCam = false;
    /// <summary>
    /// Degrees of rotation per pixel of mouse travel.
    /// </summary>
    private float _MouseSpeed = 0.2f;
    /// <summary>
    /// Cursor position of the previous drag frame; (0, 0) is treated as no sample yet.
    /// </summary>
    private Vector2 _MouseLastAxis = new Vector2(0, 0);
    /// <summary>
    /// Set by ActivateWaitState. A transition wait neither shows the message text nor restarts the
    /// cursor animation.
    /// </summary>
    private bool _transitionWaitState = false;
    /// <summary>
    /// Time and cursor position of the last mouse activity. RotateCamera starts an idle spin
    /// _delayBeforeCameraRotates seconds after this timestamp.
    /// </summary>
    private float _lastMouseActionTimestamp;
    private Vector3 _lastMouseActionPosition = Vector3.zero;
    private float _delayBeforeCameraRotates = 3f;
    /// <summary>
    /// Set by InitScene when the loaded scene name contains playerplay in any case. RotateCamera
    /// requires it.
    /// </summary>
    private bool _isPlayScene = false;

    /// <summary>
    /// Scale factors for two-finger pinch zoom in Update: the change in finger spread in pixels is
    /// multiplied by this factor.
    /// </summary>
    public float perspectiveZoomSpeed = 0.2f;
    public float orthoZoomSpeed = 0.2f;
    /// <summary>
    /// 55 is the field of view for VR and touch modes, and the fallback string used when no mouse
    /// setting exists. 60 is used only when the stored mouse value fails to parse, and after a
    /// mouse double-click reset.
    /// </summary>
    const float _FieldOfViewDefault = 55;
    const float _FieldOfViewDefaultMouse = 60;

    /// <summary>
    /// Root of the pointer cursor. DrawCursor moves its parent transform, and InitScene finds the
    /// fill, hover and drag-hover images among its children by name.
    /// </summary>
    [SerializeField]
    private Image _VRLookIcon = null;
    private Image _VRLookFillIcon = null;
    private Image _VRLookOverIcon = null;
    private Image _VRLookDragOverIcon = null;
    /// <summary>
    /// Handles of the running fill, unfill and waiting coroutines. ResetVRClick stops and clears
    /// all three, and a new fill starts only while its handle is null.
    /// </summary>
    private Coroutine _VRLookFillRoutine = null;
    private Coroutine _VRLookUnFillRoutine = null;
    private Coroutine _WaitingAnimation = null;
    [SerializeField]
    private float _VRLookDurationInSeconds = 2.0f;
    /// <summary>
    /// _VRLookIsClick becomes true when the fill completes. _VRCurrentItemWasClicked blocks further
    /// clicks on the same item until the gaze leaves it.
    /// </summary>
    private bool _VRLookIsClick = false;
    private bool _VRCurrentItemWasClicked = false;
    /// <summary>
    /// Distance in world units at which the cursor is drawn along the ray.
    /// </summary>
    private float _VRIconDistance = 3.0f;

    [SerializeField]
    private GameObject _OculusControllerModel = null;
    [SerializeField]
    private GameObject _ViveControllerModel = null;

    /// <summary>
    /// The mobile mode switch UI and its manual overlay. _mobileManualShown limits the overlay to
    /// being shown at most once per lifetime.
    /// </summary>
    private GameObject _mobileSwitchObject = null;
    private GameObject _mobileSwitchManualObject = null;
    private bool _mobileManualShown = false;

    /// <summary>
    /// Pitch (x) and yaw (y) offsets in degrees, added by touch swipes on top of the gyro rotation.
    /// </summary>
    private Vector3 _mobileTouchCamOffset = Vector2.zero;
    /// <summary>
    /// Gyro attitude captured at the last ResetMobile; the touch-mode camera rotation is the
    /// current attitude relative to it.
    /// </summary>
    private Quaternion _mobileOrigin = Quaternion.identity;
    private Quaternion _mobileCurrentRotation = Quaternion.identity;
    private float _mobileTouchTimerForDoubleClick = 0f;
    private readonly float _mobileTouchDelayForDoubleClick = 0.5f;
    private bool _mobileTouchDoubleClicked = false;
    /// <summary>
    /// Degrees of rotation per pixel of swipe.
    /// </summary>
    private readonly float _mobileTouchSpeed = 0.05f;

    /// <summary>
    /// _ReInitMode makes the next Update reapply _Mode through SetMode. _ModeInitialized limits the
    /// choice of start mode to the first InitScene.
    /// </summary>
    private InputMode _Mode = InputMode.VRControllerMode;
    private bool _ReInitMode = true;
    private bool _ModeInitialized = false;

    /// <summary>
    /// Optional receiver for remote d-pad releases, set by RegisterForSceneEvents.
    /// </summary>
    private IInputManagerSceneEvents _sceneEvents = null;
    /// <summary>
    /// Item under the ray from the previous frame. All Handle methods share it: they call Leave on
    /// it when the ray moves off, and Drag on it while it drags.
    /// </summary>
    private InputItem _CurrentItem;
    private Ray _CurrentRay = new Ray();
    private RaycastHit _lastRaycastHit = new RaycastHit();

    /// <summary>
    /// The message reaches _textWaitStateMessage only in RefreshWaitStateMessage at the end of
    /// Update, and only when _refreshWaitStateMessage is set.
    /// </summary>
    private bool _waitStateActive;
    private string _waitStateMessage = string.Empty;
    private bool _refreshWaitStateMessage = false;
    private Text _textWaitStateMessage = null;
    /// <summary>
    /// Mirrors the input/gyro setting; InitScene reloads it on each scene load.
    /// </summary>
    private bool _gyroActive = true;
    private bool _gyroActiveStateInitialized = false;

    /// <summary>
    /// Re-resolved on every access, so it follows whichever enabled camera is tagged MainCamera,
    /// and it can be null.
    /// </summary>
    private Camera _MainCamera { get { return Camera.main; } }
    /// <summary>
    /// Backed by the mouse/fieldofview setting, so scroll zoom persists between sessions.
    /// </summary>
    private float MouseFieldOfView
    {
        get
        {
            float fovValue = _FieldOfViewDefault;
            // A stored "70" returns 70. A missing setting yields the default string "55" and so
            // 55. Only an unparsable stored string returns 60.
            if (float.TryParse(SettingsManager.Instance.GetSetting("mouse", "fieldofview", _FieldOfViewDefault.ToString()), out fovValue))
            {
                return (fovValue);
            }

            return (_FieldOfViewDefaultMouse);
        }
        set
        {
            SettingsManager.Instance.SetSetting("mouse", "fieldofview", value.ToString());
        }

    }


    public UnityEventCameraReset _resetCamera = new UnityEventCameraReset();

    private VRContollerInputManager.eVRHand _VRControllerHand = VRContollerInputManager.eVRHand.right;
    private MouseMode _MouseMode = MouseMode.GrabAndMove;
    private VRContollerInputManager _VRControllerInputManager = new VRContollerInputManager();
    private VRContollerInputManager.VRControllerType _VRControllerType = VRContollerInputManager.VRControllerType.None;
    /// <summary>
    /// Set by the F2 to F5 keys when switching between mouse and VR. After toggling XR,
    /// SetVRSettings reloads the active scene and clears this flag.
    /// </summary>
    private bool _reinitSceneNeeded = false;

    private Vector3 _Center = Vector3.zero;
    /// <summary>
    /// Maximum raycast distance for every mode.
    /// </summary>
    private readonly float _RayLength = 2000.0f;

    /// <summary>
    /// fillOrigin of the fill image saved by FillIconWaiting; it is restored when the wait state
    /// ends.
    /// </summary>
    private int _waitstateOrigFillOrigin;
    /// <summary>
    /// Cameras tagged MainCamera, collected by InitScene. Every mouse, touch and gyro rotation is
    /// applied to all of them.
    /// </summary>
    private readonly System.Collections.Generic.List<Camera> _Cameras = new System.Collections.Generic.List<Camera>();

    /// <summary>
    /// Ensures UATracker receives the control mode only once.
    /// </summary>
    private bool _ModeTracked = false;

    /// <summary>
    /// Persists the flag as the string form of the bool, which InitScene reads back with
    /// bool.Parse. In touch mode the gyro origin is re-based, so the view starts from the current
    /// device pose.
    /// </summary>
    public void SetGyroActive(bool active)
    {
        if (active != _gyroActive)
        {
            _gyroActive = active;
            SettingsManager.Instance.SetSetting("input", "gyro", "" + _gyroActive);

            if (_Mode == InputMode.MobileTouchMode)
            {
                ResetMobile();
            }
        }
    }

    public bool IsGyroActive()
    {
        return _gyroActive;
    }

    /// <summary>
    /// TransitionWaitState is stored on every call, even when the active state does not change, and
    /// it suppresses both the message and the cursor animation. Turning the state on shows the text
    /// and queues WaitMessage. Turning it off hides the text and restores the fill origin saved by
    /// FillIconWaiting. Calling again while already active only replaces the message.
    /// </summary>
    public void ActivateWaitState(bool Activate, string WaitMessage = "", bool TransitionWaitState = false)
    {
        _transitionWaitState = TransitionWaitState;

        if (_waitStateActive != Activate)
        {
            _waitStateActive = Activate;

            if (_waitStateActive && !_transitionWaitState)
            {
                _waitStateMessage = WaitMessage;
                _refreshWaitStateMessage = true;
                if (_textWaitStateMessage != null)
                {
                    _textWaitStateMessage.gameObject.SetActive(true);
                }
            }
            else
            {
                if (_VRLookFillIcon != null)
                {
                    _VRLookFillIcon.fillOrigin = _waitstateOrigFillOrigin;
                    _VRLookFillIcon.fillAmount = 0;
                }
                if (_textWaitStateMessage != null)
                {
                    _textWaitStateMessage.gameObject.SetActive(false);
                }
            }
        }
        else if (Activate && !_transitionWaitState) // refresh message
        {
            _waitStateMessage = WaitMessage;
            _refreshWaitStateMessage = true;
            if (_textWaitStateMessage != null)
            {
                _textWaitStateMessage.gameObject.SetActive(true);
            }
        }

        if (!_transitionWaitState)
        {
            // The fill cursor's animator plays Run and Run2 while waiting. Idle and Idle2, plus a
            // zero fill and an upright rotation, restore the normal cursor.
            GameObject waitCursor = GameObject.Find("VR Look Icon Fill");
            if (waitCursor)
            {
                Animator anim = waitCursor.GetComponent<Animator>();
                if (anim)
                {
                    if (Activate)
                    {
                        anim.Play("Run");
                        anim.Play("Run2");
                    }
                    else
                    {
                        anim.Play("Idle");
                        anim.Play("Idle2");
                        _VRLookFillIcon.fillAmount = 0;
                        _VRLookFillIcon.rectTransform.rotation = Quaternion.Euler(0, 0, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deferred from ActivateWaitState, so the text is written at most once per frame, at the end
    /// of Update.
    /// </summary>
    private void RefreshWaitStateMessage()
    {
        if (_refreshWaitStateMessage)
        {
            if (_textWaitStateMessage != null)
            {
                _textWaitStateMessage.text = _waitStateMessage;
            }
            _refreshWaitStateMessage = false;
        }
    }

    /// <summary>
    /// Produces the string stored under input/saved_mode and sent to the tracker; ModeFromString
    /// parses it back.
    /// </summary>
    private string ModeToString()
    {
        string modestring = string.Empty;

        switch (_Mode)
        {
            case InputMode.MouseMode:
                {
                    modestring = "mouse_look";
                    if (_MouseMode == MouseMode.GrabAndMove)
                    {
                        modestring = "mouse_grab";
                    }
                    break;
                }
            case InputMode.VRControllerMode:
                {
                    modestring = "controller_right";
                    if (_VRControllerHand == VRContollerInputManager.eVRHand.left)
                    {
                        modestring = "controller_left";
                    }
                    break;
                }
            case InputMode.VRLookMode:
                {
                    modestring = "look";
                    break;
                }
            case InputMode.VRRemoteMode:
                {
                    modestring = "remote";
                    break;
                }
            default:
                {
                    break;
                }
        }

        return (modestring);
    }

    /// <summary>
    /// The substring tests run in this order because "mouse_look" also contains "look": it must
    /// reach the mouse branch, not VRLookMode. A string that matches no test leaves _Mode
    /// unchanged.
    /// </summary>
    private void ModeFromString(string mode)
    {
        if (mode.Contains("controller_"))
        {
            _Mode = InputMode.VRControllerMode;
            if (mode.Contains("left"))
            {
                _VRControllerHand = VRContollerInputManager.eVRHand.left;
            }
            else
            {
                _VRControllerHand = VRContollerInputManager.eVRHand.right;
            }
        }
        else if (mode.Contains("mouse_"))
        {
            _Mode = InputMode.MouseMode;
            if (mode.Contains("look"))
            {
                _MouseMode = MouseMode.LookAround;
            }
            else
            {
                _MouseMode = MouseMode.GrabAndMove;
            }
        }
        else if (mode.Contains("look"))
        {
            _Mode = InputMode.VRLookMode;
        }
        else if (mode.Contains("remote"))
        {
            _Mode = InputMode.VRRemoteMode;
        }
    }
    /// <summary>
    /// Enables XR before any scene setup and hides the system cursor in favour of the drawn one. It
    /// turns on the gyro on phones and tablets except the IsOculusGo device, and hooks InitScene to
    /// every later scene load.
    /// </summary>
    void Awake()
    {
        SetVRSettings(true);
        Cursor.visible = false;
        if (DeviceDetector.IsAndroid || DeviceDetector.IsIOS)
        {
            if (!DeviceDetector.IsOculusGo)
            {
                Input.gyro.enabled = true;
            }
        }

        SceneManager.sceneLoaded += InitScene;
    }

    /// <summary>
    /// Shows an InputManager placed under a named container and runs InitScene on it directly with
    /// a default Scene. The call happens outside a scene-load event.
    /// </summary>
    public static void InstantiateInputManager(string inputManagerContainerName, string inputManagerName)
    {
        var inputManagerContainer = GUIHelper.Instance.GetChildFromGameObject(GameObject.Find(inputManagerContainerName), inputManagerName);
        if (inputManagerContainer != null)
        {
            GUIHelper.Instance.ShowGameObject(inputManagerContainer);
            InputManager inputManager = inputManagerContainer.GetComponent<InputManager>();
            if (inputManager != null)
            {
                inputManager.InitScene(default(Scene), LoadSceneMode.Single);
            }
        }
    }
    /// <summary>
    /// Mouse mode returns screen coordinates. Touch mode returns the position of a touch that began
    /// this frame, or zero. The VR modes return a world position: the cursor's parent, or without a
    /// cursor a point _VRIconDistance units along the camera forward, measured from the world
    /// origin.
    /// </summary>
    public Vector3 GetInputPosition()
    {
        if (_Mode == InputMode.MouseMode)
        {
            return Input.mousePosition;
        }
        else if (_Mode == InputMode.MobileTouchMode)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    return touch.position;
                }
            }
            return Vector3.zero;
        }
        else if (_VRLookIcon)
        {
            return _VRLookIcon.transform.parent.transform.position;
        }
        else
        {
            Vector3 forward = _MainCamera.transform.forward;
            return _VRIconDistance * Vector3.Normalize(forward);
        }
    }
    public InputMode GetInputMode()
    {
        return _Mode;
    }

    /// <summary>
    /// HDR is turned off on every camera when the device cannot render the default HDR render
    /// texture format.
    /// </summary>
    private void CheckGraphicDeviceFeatures(Camera[] cams)
    {
        if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.DefaultHDR))
        {
            // disable HDR for all cameras
            foreach (Camera cam in cams)
            {
                cam.allowHDR = false;
            }
        }
    }


    /// <summary>
    /// Runs after each scene load and from InstantiateInputManager. Headset camera rigs are
    /// activated before FindObjectsOfType, which returns only active cameras, so _Cameras ends up
    /// holding the headset cameras rather than the disabled flat ones.
    /// </summary>
    public void InitScene(Scene scene, LoadSceneMode loadMode)
    {
        _gyroActive = bool.Parse(SettingsManager.Instance.GetSetting("input", "gyro", "true"));

        // On an Android headset, each camera under Cameras whose name contains Main Camera is
        // disabled and the inactive OVRCameraRig is enabled. WebVR does the same with
        // WebVRCameraSet, falling back to a scene-wide search.
        if (DeviceDetector.IsAndroidHMD)
        {
            GameObject cameras = GameObject.Find("Cameras");
            if (cameras != null)
            {
                Camera[] cam = cameras.GetComponentsInChildren<Camera>();
                foreach (Camera c in cam)
                {
                    if (c.gameObject.name.Contains("Main Camera"))
                    {
                        c.gameObject.SetActive(false);
                    }
                }
            }
            GameObject HMDCamera = GUIHelper.Instance.FindInactiveObject(cameras, "OVRCameraRig");
            if (HMDCamera != null)
            {
                HMDCamera.SetActive(true);
            }
        }
        else if (DeviceDetector.IsWebVR)
        {
            GameObject cameras = GameObject.Find("Cameras");
            if (cameras != null)
            {
                Camera[] cam = cameras.GetComponentsInChildren<Camera>();
                foreach (Camera c in cam)
                {
                    if (c.gameObject.name.Contains("Main Camera"))
                    {
                        c.gameObject.SetActive(false);
                    }
                }
            }

            GameObject HMDCamera = null;

            if (cameras != null)
            {
                HMDCamera = GUIHelper.Instance.FindInactiveObject(cameras, "WebVRCameraSet");
            }
            if (HMDCamera == null)
            {
                HMDCamera = GameObject.Find("WebVRCameraSet");
            }
            if (HMDCamera != null)
            {
                HMDCamera.SetActive(true);
            }
        }

        Camera[] cams = FindObjectsOfType<Camera>();
        CheckGraphicDeviceFeatures(cams);

        _Cameras.Clear();
        foreach (Camera cam in cams)
        {
            if (cam.gameObject.CompareTag("MainCamera"))
            {
                _Cameras.Add(cam);
            }
        }

        // Only the first load chooses the start mode: WebVR starts in mouse mode, touch devices in
        // touch mode, and all others from the saved setting, default controller_right. Starting in
        // mouse mode sets _MouseChoosen, which stops Update from switching to the controller when
        // a headset is present.
        if (!_ModeInitialized)
        {
            if (DeviceDetector.IsWebVR)
            {
                _Mode = InputMode.MouseMode;
            }
            else if (DeviceDetector.IsMobileTouchable)
            {
                _Mode = InputMode.MobileTouchMode;
            }
            else
            {
                ModeFromString(SettingsManager.Instance.GetSetting("input", "saved_mode", "controller_right"));
            }

            _MouseChoosen = _Mode == InputMode.MouseMode;
            _ModeInitialized = true;
        }

        // The cursor images are resolved once, by child name. A name with Over and Drag is the
        // drag-hover image, Over alone is the hover image, and Fill is the fill image; without a
        // Fill child the root icon doubles as the fill. The root is skipped because
        // GetComponentsInChildren includes it.
        if (_VRLookIcon)
        {
            if (!_VRLookFillIcon || !_VRLookOverIcon || !_VRLookDragOverIcon)
            {
                _VRLookFillIcon = _VRLookIcon;
                Image[] icons = _VRLookIcon.GetComponentsInChildren<Image>();
                foreach (Image icon in icons)
                {
                    if (icon != _VRLookIcon)
                    {
                        if (icon.gameObject.name.Contains("Over"))
                        {
                            if (icon.gameObject.name.Contains("Drag"))
                            {
                                _VRLookDragOverIcon = icon;
                            }
                            else
                            {
                                _VRLookOverIcon = icon;
                            }
                        }
                        else if (icon.gameObject.name.Contains("Fill"))
                        {
                            _VRLookFillIcon = icon;
                        }
                    }
                }
            }
        }

        // The wait text starts hidden; ActivateWaitState shows it.
        if (_textWaitStateMessage == null)
        {
            GameObject waitlabel = GUIHelper.Instance.FindInactiveObject(gameObject, "WaitingText", true);
            if (waitlabel != null)
            {
                _textWaitStateMessage = waitlabel.GetComponent<Text>();
                _textWaitStateMessage.gameObject.SetActive(false);
            }
        }

        if (_mobileSwitchObject == null)
        {
            _mobileSwitchObject = GUIHelper.Instance.FindInactiveObject(gameObject, "MobileSwitch");
        }

        // The switch UI is visible only on touch devices. The manual overlay prefers a name ending
        // in the upper-case system language code and falls back to the plain name. It is shown on
        // the first load only, and hidden again when the scene name is exactly PlayerPlay.
        if (_mobileSwitchObject != null)
        {
            _mobileSwitchObject.SetActive(DeviceDetector.IsMobileTouchable);
            _mobileSwitchManualObject = GUIHelper.Instance.FindInactiveObject(_mobileSwitchObject, "MobileManualOverlayCanvas" + LocalizationManager.GetSystemLanguageAsISO().ToUpper());

            if (_mobileSwitchManualObject == null)
            {
                _mobileSwitchManualObject = GUIHelper.Instance.FindInactiveObject(_mobileSwitchObject, "MobileManualOverlayCanvas");
            }

            if (DeviceDetector.IsMobileTouchable && !_mobileManualShown && _mobileSwitchManualObject != null)
            {
                _mobileSwitchManualObject.SetActive(true);
                _mobileManualShown = true;
            }

            if (_mobileSwitchManualObject != null && scene.name == "PlayerPlay")
            {
                _mobileSwitchManualObject.SetActive(false);
            }


        }

        // Unlike the exact name check above, this one ignores case and matches substrings.
        string name = scene.name;
        name = name.ToLower();
        _isPlayScene = name.Contains("playerplay");

        // Clearing click and mouse state drops the item and coroutines from the previous scene.
        // _ReInitMode makes the next Update reapply the mode, which resets the field of view and
        // cursor objects for the new cameras.
        ResetVRClick();
        ResetMouse();
        _ReInitMode = true;
    }

    /// <summary>
    /// Only one receiver is kept; a later call replaces it.
    /// </summary>
    public void RegisterForSceneEvents(IInputManagerSceneEvents sceneEventsDelegate)
    {
        _sceneEvents = sceneEventsDelegate;
    }


    void Start()
    {
    }

    /// <summary>
    /// Bound to F6 outside controller mode. The stored style changes even when mouse mode is not
    /// active and takes effect once it is.
    /// </summary>
    void ReverseMouse()
    {
        if (_MouseMode == MouseMode.LookAround)
        {
            _MouseMode = MouseMode.GrabAndMove;
        }
        else
        {
            _MouseMode = MouseMode.LookAround;
        }
    }

    /// <summary>
    /// Mirrors both controller models on X, so one model serves either hand; each call flips the
    /// sign again. The ray follows the new hand from the next UpdateCurrentRay.
    /// </summary>
    void SwitchHand()
    {
        if (_VRControllerHand == VRContollerInputManager.eVRHand.left)
        {
            _VRControllerHand = VRContollerInputManager.eVRHand.right;
        }
        else
        {
            _VRControllerHand = VRContollerInputManager.eVRHand.left;
        }

        if (_OculusControllerModel)
        {
            Vector3 scale = new Vector3(-1 * _OculusControllerModel.transform.localScale.x, _OculusControllerModel.transform.localScale.y, _OculusControllerModel.transform.localScale.z);
            _OculusControllerModel.transform.localScale = scale;
        }

        if (_ViveControllerModel)
        {
            Vector3 scale = new Vector3(-1 * _ViveControllerModel.transform.localScale.x, _ViveControllerModel.transform.localScale.y, _ViveControllerModel.transform.localScale.z);
            _ViveControllerModel.transform.localScale = scale;
        }
    }

    bool IsRemoteInputActive()
    {
        return _VRControllerInputManager.IsOculusRemoteActive();
    }

    /// <summary>
    /// Any detected controller type other than None counts as available.
    /// </summary>
    bool IsVRControllerInputActive()
    {
        return (_VRControllerInputManager.GetVRControllerType() != VRContollerInputManager.VRControllerType.None);
    }

    /// <summary>
    /// Shows only the model that matches the detected type; an unknown type hides both. The type is
    /// cached for UpdateCurrentRay, which moves only that model.
    /// </summary>
    void ActivateVRController()
    {
        _VRControllerType = _VRControllerInputManager.GetVRControllerType();
        if (_VRControllerType == VRContollerInputManager.VRControllerType.Oculus)
        {
            if (_OculusControllerModel)
            {
                _OculusControllerModel.SetActive(true);
            }
            if (_ViveControllerModel)
            {
                _ViveControllerModel.SetActive(false);
            }
        }
        else if (_VRControllerType == VRContollerInputManager.VRControllerType.Vive)
        {
            if (_OculusControllerModel)
            {
                _OculusControllerModel.SetActive(false);
            }
            if (_ViveControllerModel)
            {
                _ViveControllerModel.SetActive(true);
            }
        }
        else
        {
            if (_OculusControllerModel)
            {
                _OculusControllerModel.SetActive(false);
            }
            if (_ViveControllerModel)
            {
                _ViveControllerModel.SetActive(false);
            }
        }

    }

    /// <summary>
    /// The current attitude becomes the new origin, so the touch-mode camera faces its neutral
    /// direction right after a reset. (x, y, -z, -w) is the negation of (-x, -y, z, w), the
    /// conversion Update applies each frame, and a quaternion and its negation are the same
    /// rotation, so both sides use one conversion. The swipe offset and accumulated angles are
    /// cleared, and the field of view returns to 55.
    /// </summary>
    void ResetMobile()
    {
        _MouseCameraX = 0;
        _MouseCameraY = 0;
        _MouseCameraZ = 0;
        _MouseDoubleClicked = false;
        _mobileOrigin = Input.gyro.attitude;
        _mobileOrigin = new Quaternion(_mobileOrigin.x, _mobileOrigin.y, -_mobileOrigin.z, -_mobileOrigin.w);
        _mobileCurrentRotation = Quaternion.identity;
        _mobileTouchCamOffset = Vector2.zero;
        if (_Mode == InputMode.MouseMode)
        {
            foreach (Camera camera in _Cameras)
            {
                camera.transform.SetPositionAndRotation(new Vector3(0, 0, 0), new Quaternion(0, 0, 0, 0));
            }
        }
        SetFieldOfView(_FieldOfViewDefault);
    }

    /// <summary>
    /// Toggles between gaze and touch; on phones SetMode accepts only these two. ResetMobile
    /// re-bases the gyro for the new mode.
    /// </summary>
    public void SwitchMobileMode()
    {
        Debug.Log("SwitchMobileMode");
        if (_Mode == InputMode.MobileTouchMode)
        {
            SetMode(InputMode.VRLookMode);
            ResetMobile();
        }
        else
        {
            SetMode(InputMode.MobileTouchMode);
            ResetMobile();
        }
    }

    /// <summary>
    /// Recording the cursor position and time here makes RotateCamera wait the full idle delay
    /// after a reset. In mouse mode the stored field of view is applied and the cameras are zeroed,
    /// after the main camera's angles are captured for _resetCamera listeners.
    /// </summary>
    public void ResetMouse()
    {
        _MouseMovingCam = false;
        _MouseLastAxis.x = 0;
        _MouseLastAxis.y = 0;
        _MouseCameraX = 0;
        _MouseCameraY = 0;
        _MouseCameraZ = 0;
        _MouseDoubleClicked = false;
        _lastMouseActionPosition = Input.mousePosition;
        _lastMouseActionTimestamp = Time.realtimeSinceStartup;

        if (_Mode == InputMode.MouseMode)
        {
            SetFieldOfView(MouseFieldOfView);

            if (_MainCamera != null)
            {
                Vector3 initialEulerAngles = _MainCamera.transform.eulerAngles;
                foreach (Camera camera in _Cameras)
                {
                    camera.transform.SetPositionAndRotation(Vector3.zero, new Quaternion(0, 0, 0, 0));
                }

                _resetCamera.Invoke(initialEulerAngles);
            }
        }
        else if (_Mode == InputMode.MobileTouchMode)
        {
            SetFieldOfView(_FieldOfViewDefault);
            ResetMobile();
        }
        else
        {
            SetFieldOfView(_FieldOfViewDefault);

        }
    }

    /// <summary>
    /// Must run whenever the gazed item changes. HandleVRLookMode starts a fill only while
    /// _VRLookFillRoutine is null, and a finished coroutine keeps its handle, so without this reset
    /// no second fill would start.
    /// </summary>
    public void ResetVRClick()
    {
        if (_VRLookFillIcon)
        {
            _VRLookFillIcon.fillAmount = 0;
        }

        _VRCurrentItemWasClicked = false;
        _VRLookIsClick = false;

        if (null != _VRLookFillRoutine)
        {
            StopCoroutine(_VRLookFillRoutine);
            _VRLookFillRoutine = null;
        }

        if (_VRLookUnFillRoutine != null)
        {
            StopCoroutine(_VRLookUnFillRoutine);
            _VRLookUnFillRoutine = null;
        }

        if (_WaitingAnimation != null)
        {
            StopCoroutine(_WaitingAnimation);
            _WaitingAnimation = null;
        }
    }

    /// <summary>
    /// Positional tracking is turned off on every call. XR is toggled only when its state differs
    /// from enable, or when awake is true. Enabling selects a stationary tracking space and
    /// SteamVR; disabling disposes SteamVR. When _reinitSceneNeeded is set and the toggle took
    /// effect, the active scene is unloaded and reloaded by name. Exceptions are swallowed, so
    /// callers check XRSettings themselves.
    /// </summary>
    void SetVRSettings(bool enable, bool awake = false)
    {
        try
        {
            UnityEngine.XR.InputTracking.disablePositionalTracking = true;
            if (UnityEngine.XR.XRSettings.enabled != enable || awake)
            {
                if (enable)
                {
                    UnityEngine.XR.XRDevice.SetTrackingSpaceType(UnityEngine.XR.TrackingSpaceType.Stationary);
                    if (!SteamVR.enabled)
                    {
                        SteamVR.enabled = true;
                    }

                    UnityEngine.XR.XRSettings.enabled = true;
                }
                else
                {
                    if (SteamVR.enabled)
                    {
                        SteamVR.SafeDispose();
                    }

                    UnityEngine.XR.XRSettings.enabled = false;
                }

                if (UnityEngine.XR.XRSettings.enabled == enable && _reinitSceneNeeded)
                {
                    if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().isLoaded)
                    {
                        string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
                        UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
                        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
                        _reinitSceneNeeded = false;
                    }
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// SetMode may fall back when hardware is missing, so the mouse style, the hand and the saved
    /// setting are applied only when the requested mode was actually reached. Example: requesting
    /// VRControllerMode without a controller ends in remote, gaze or mouse mode, and nothing is
    /// stored. With save, choosing mouse also sets _MouseChoosen.
    /// </summary>
    public void SetInputType(InputMode newMode, MouseMode newMouseMode = MouseMode.GrabAndMove, VRContollerInputManager.eVRHand newControllerHand = VRContollerInputManager.eVRHand.right, bool save = false)
    {
        SetMode(newMode);

        if (newMode == _Mode)
        {
            _MouseMode = newMouseMode;
            _VRControllerHand = newControllerHand;
            if (save)
            {
                if (_Mode == InputMode.MouseMode)
                {
                    _MouseChoosen = true;
                }
                SettingsManager.Instance.SetSetting("input", "saved_mode", ModeToString());
            }
        }
    }

    /// <summary>
    /// The mouse style is compared only in mouse mode, and the hand only in controller mode. For
    /// other modes a matching mode is enough.
    /// </summary>
    public bool IsCurrentInputType(InputMode checkMode, MouseMode checkMouseMode = MouseMode.GrabAndMove, VRContollerInputManager.eVRHand checkControllerHand = VRContollerInputManager.eVRHand.right)
    {
        if (checkMode == _Mode)
        {
            if (_Mode == InputMode.MouseMode)
            {
                return (checkMouseMode == _MouseMode);
            }

            if (_Mode == InputMode.VRControllerMode)
            {
                return (_VRControllerHand == checkControllerHand);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// With alsoCheckIfCurrent false, the current mode counts as possible without any check.
    /// Otherwise mouse mode is always possible and every other mode needs an XR device. Remote and
    /// controller modes also need their hardware; gaze and the remaining values need only the
    /// device.
    /// </summary>
    public bool IsInputTypePossible(InputMode checkMode, bool alsoCheckIfCurrent = false)
    {
        bool ret = (checkMode == _Mode && !alsoCheckIfCurrent);

        if (!ret)
        {
            if (checkMode == InputMode.MouseMode)
            {
                ret = true;
            }
            else if (!UnityEngine.XR.XRDevice.isPresent)
            {
                ret = false;
            }
            else if (checkMode == InputMode.VRRemoteMode)
            {
                ret = IsRemoteInputActive();
            }
            else if (checkMode == InputMode.VRControllerMode)
            {
                ret = IsVRControllerInputActive();
            }
            else
            {
                ret = true;
            }
        }
        return ret;
    }


    /// <summary>
    /// Falls back step by step. Controller needs an active XR device and a controller, else remote;
    /// remote needs the device and a remote, else gaze; gaze needs the device, else mouse; mouse
    /// needs nothing. WebVR replaces controller and remote with gaze. The recursion ends after at
    /// most three steps, because mouse mode has no fallback. Values no branch handles leave _Mode
    /// unchanged.
    /// </summary>
    void SetMode(InputMode NewMode)
    {
        // On phones and tablets other than the IsOculusGo device, only gaze and touch exist.
        // Headsets and gaze requests get XR switched on; anything else turns XR off and uses
        // touch. The early return skips the field-of-view reset below.
        if (DeviceDetector.IsAndroid || DeviceDetector.IsIOS)
        {
            if (!DeviceDetector.IsOculusGo)
            {
                if (NewMode == InputMode.VRLookMode || DeviceDetector.IsAndroidHMD)
                {
                    SetVRSettings(true);
                    _Mode = InputMode.VRLookMode;
                    Debug.Log("InputManager: Set Mobile mode to VRLookMode");
                }
                else
                {
                    SetVRSettings(false);
                    _Mode = InputMode.MobileTouchMode;
                    Debug.Log("InputManager: Set Mobile mode to MobileTouchMode");
                }
                return;
            }
        }


        InputMode prevMode = _Mode;

        // Leaving mouse or touch mode resets the zoom, so a zoomed field of view does not carry
        // into the VR modes.
        if (prevMode == InputMode.MouseMode || prevMode == InputMode.MobileTouchMode)
        {
            SetFieldOfView(_FieldOfViewDefault);
        }


        if (NewMode == InputMode.MouseMode)
        {
            // WebVR keeps XR enabled even in mouse mode.
            if (!DeviceDetector.IsWebVR)
            {
                SetVRSettings(false);
            }
            _Mode = NewMode;
            SetFieldOfView(MouseFieldOfView);

            if (_VRLookIcon)
            {
                _VRLookIcon.gameObject.SetActive(true);
            }

            if (_OculusControllerModel)
            {
                _OculusControllerModel.SetActive(false);
            }
            if (_ViveControllerModel)
            {
                _ViveControllerModel.SetActive(false);
            }
        }
        else if (NewMode == InputMode.VRLookMode)
        {
            if (DeviceDetector.IsWebVR)
            {
                _Mode = InputMode.VRLookMode;
                if (_VRLookIcon)
                {
                    _VRLookIcon.gameObject.SetActive(true);
                }

                if (_OculusControllerModel)
                {
                    _OculusControllerModel.SetActive(false);
                }
                if (_ViveControllerModel)
                {
                    _ViveControllerModel.SetActive(false);
                }
            }
            else
            {

                SetVRSettings(true);
                // XR may fail to start, so the active-device check decides whether gaze is usable.
                if (UnityEngine.XR.XRSettings.isDeviceActive)
                {
                    _Mode = InputMode.VRLookMode;

                    if (_VRLookIcon)
                    {
                        _VRLookIcon.gameObject.SetActive(true);
                    }

                    if (_OculusControllerModel)
                    {
                        _OculusControllerModel.SetActive(false);
                    }
                    if (_ViveControllerModel)
                    {
                        _ViveControllerModel.SetActive(false);
                    }
                }
                else
                {
                    SetMode(InputMode.MouseMode);
                }
            }
        }
        else if (NewMode == InputMode.VRRemoteMode)
        {
            if (DeviceDetector.IsWebVR)
            {
                SetMode(InputMode.VRLookMode);
            }
            else
            {
                SetVRSettings(true);
                if (UnityEngine.XR.XRSettings.isDeviceActive && IsRemoteInputActive())
                {
                    _Mode = InputMode.VRRemoteMode;

                    if (_VRLookIcon)
                    {
                        _VRLookIcon.gameObject.SetActive(true);
                    }

                    if (_OculusControllerModel)
                    {
                        _OculusControllerModel.SetActive(false);
                    }
                    if (_ViveControllerModel)
                    {
                        _ViveControllerModel.SetActive(false);
                    }
                }
                else
                {
                    SetMode(InputMode.VRLookMode);
                }
            }
        }
        else
        if (NewMode == InputMode.VRControllerMode)
        {
            if (DeviceDetector.IsWebVR)
            {
                SetMode(InputMode.VRLookMode);
            }
            else
            {
                SetVRSettings(true);

                if (UnityEngine.XR.XRSettings.isDeviceActive && IsVRControllerInputActive())
                {
                    ActivateVRController();
                    _Mode = InputMode.VRControllerMode;

                    if (_VRLookIcon)
                    {
                        _VRLookIcon.gameObject.SetActive(true);
                    }
                }
                else
                {
                    SetMode(InputMode.VRRemoteMode);
                }
            }
        }
    }

    /// <summary>
    /// The cursor's animator is disabled during the fill and re-enabled afterwards. fillAmount
    /// rises linearly: with a 2 s duration it is 0.5 after one second. On completion _VRLookIsClick
    /// turns true, which HandleVRLookMode treats as the click.
    /// </summary>
    IEnumerator FillVRLookRadial()
    {
        if (_VRLookFillIcon)
        {
            Animator anim = null;
            GameObject waitCursor = GameObject.Find("VR Look Icon Fill");
            if (waitCursor)
            {
                anim = waitCursor.GetComponent<Animator>();
                if (anim)
                {
                    anim.enabled = false;
                }
            }

            float timer = 0f;

            _VRLookFillIcon.fillAmount = 0;

            while (timer < _VRLookDurationInSeconds)
            {
                _VRLookFillIcon.fillAmount = (timer / _VRLookDurationInSeconds);

                timer += Time.deltaTime;

                yield return null;
            }

            timer = 0;
            _VRLookIsClick = true;

            if (anim)
            {
                anim.enabled = true;
            }
        }
    }

    /// <summary>
    /// Counts down from full to empty over the look duration, but restarts whenever the ray turns
    /// more than 0.2 degrees between two frames. The fill empties, and _VRLookIsClick clears, only
    /// after the gaze has been held steady for the whole duration, so a gaze drag continues until
    /// then.
    /// </summary>
    IEnumerator UnFillVRLookRadial()
    {
        if (_VRLookFillIcon)
        {
            float timer = 0f;

            _VRLookFillIcon.fillAmount = 1;
            Vector3 LastForward = _CurrentRay.direction;

            while (timer < _VRLookDurationInSeconds)
            {
                _VRLookFillIcon.fillAmount = 1 - (timer / _VRLookDurationInSeconds);

                timer += Time.deltaTime;
                float angle = Vector3.Angle(_CurrentRay.direction, LastForward);
                LastForward = _CurrentRay.direction;

                if (angle > 0.2f)
                {
                    timer = 0;
                }

                yield return null;
            }

            timer = 0;
            _VRLookFillIcon.fillAmount = 0;
            _VRLookIsClick = false;
        }
    }


    /// <summary>
    /// Acts only after a completed gaze fill has left _VRLookIsClick set. It shows a quarter
    /// segment whose fillOrigin steps 3, 2, 1, 0 every 0.25 s of real time, one full turn per
    /// second. Example: at t = 10.6 s, f = 42.4 % 4 = 2.4, so fillOrigin = 1. The current origin is
    /// saved first, for ActivateWaitState to restore.
    /// </summary>
    private void FillIconWaiting()         // "Wait State"
    {
        if (_VRLookFillIcon && _VRLookIsClick)
        {
            _waitstateOrigFillOrigin = _VRLookFillIcon.fillOrigin;

            float f = (Time.realtimeSinceStartup / 0.25f) % 4f;
            _VRLookFillIcon.fillOrigin = 2;
            _VRLookFillIcon.fillAmount = 0.25f;
            _VRLookFillIcon.fillOrigin = 3 - (int)f; //TurnIcon
        }
    }

    public Ray GetCurrentRay()
    {
        return _CurrentRay;
    }

    public RaycastHit GetLastRaycastHit()
    {
        return _lastRaycastHit;
    }

    /// <summary>
    /// No item is hit-tested while waiting; only the ray and the cursor follow input. WebVR
    /// overrides the ray with one through the viewport center.
    /// </summary>
    void HandleWaitState()
    {
        UpdateCurrentRay();

        if (DeviceDetector.IsWebVR)
        {
            _CurrentRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        }

        DrawCursor();

        FillIconWaiting();
    }

    /// <summary>
    /// Handles three things. Items receive hover and drag calls while the camera is not being
    /// dragged. While it is, the camera rotates and a double click resets the view. Finally, an
    /// activity timestamp is kept for RotateCamera.
    /// </summary>
    void HandleMouseMode()
    {
        UpdateCurrentRay();

        DrawCursor();

        bool MouseDown = Input.GetMouseButton(0);

        // A false return from Invoke_Drag ends a drag by clearing _CurrentItem. When the ray
        // reaches a different item while the button is held over a drag-capable current item, the
        // drag is forwarded with the new target and the current item is kept.
        if (!_MouseMovingCam)
        {
            if (Physics.Raycast(_CurrentRay, out _lastRaycastHit, _RayLength))
            {
                InputItem item = _lastRaycastHit.collider.GetComponent<InputItem>();
                if (!(_CurrentItem && _CurrentItem.IsDragging())) // can not change item when item is draging
                {
                    if (item != _CurrentItem)
                    {
                        if (_CurrentItem != null)
                        {
                            if (MouseDown && _CurrentItem.IsDraggingActive())
                            {
                                _CurrentItem.Invoke_Drag(MouseDown, item);
                            }
                            else
                            {
                                _CurrentItem.Invoke_Leave(false);
                                _CurrentItem = item;
                                if (item)
                                {
                                    item.Invoke_Over(MouseDown);
                                }
                            }
                        }
                        else
                        {
                            _CurrentItem = item;
                            if (item)
                            {
                                item.Invoke_Over(MouseDown);
                            }
                        }
                    }
                    else if (item)
                    {
                        item.Invoke_Over(MouseDown);
                    }
                }
                else if (!_CurrentItem.Invoke_Drag(MouseDown, item))
                {
                    _CurrentItem = null;
                }
            }
            else if (_CurrentItem != null)
            {
                if (!_CurrentItem.IsDragging())
                {
                    if (MouseDown && _CurrentItem.IsDraggingActive())
                    {
                        _CurrentItem.Invoke_Drag(MouseDown, null);
                    }
                    else
                    {
                        _CurrentItem.Invoke_Leave(false);
                        _CurrentItem = null;
                    }
                }
                else if (!_CurrentItem.Invoke_Drag(MouseDown, null))
                {
                    _CurrentItem = null;
                }
            }

            // A camera drag starts only when nothing is hovered and the button is down. From then
            // on, hover testing is skipped until release.
            if (!_CurrentItem) // only drag the camera when no item active
            {
                _MouseMovingCam = MouseDown && _Mode == InputMode.MouseMode;
            }
        }

        if (_MouseMovingCam)
        {
            if (MouseDown)
            {
                // The press frame only updates the double-click timer. Example: presses at 10.0 s
                // and 10.3 s. The first stores 10.0; the second sees 0.3 is not above 0.5 and
                // marks a double click, which resets the view on release.
                if (Input.GetMouseButtonDown(0))
                {
                    if (_MouseDelayForDoubleClick < Time.time - _MouseTimerForDoubleClick)
                    {
                        _MouseTimerForDoubleClick = Time.time;
                    }
                    else
                    {
                        _MouseDoubleClicked = true;
                        _MouseTimerForDoubleClick = 0;
                    }
                }
                else
                {
                    Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    // The first moving frame only records the cursor; rotation starts with the
                    // next frame.
                    if ((_MouseLastAxis.x == 0f) && (_MouseLastAxis.y == 0f))
                    {
                        _MouseLastAxis = mousePos;
                    }
                    else
                    {
                        Vector2 Distance = new Vector2(_MouseLastAxis.x - mousePos.x, _MouseLastAxis.y - mousePos.y);
                        _MouseLastAxis = mousePos;

                        // Example: the cursor moves 10 px right, so Distance.x = -10. LookAround
                        // adds 2 degrees of yaw, while GrabAndMove subtracts 2.
                        if (_MouseMode == MouseMode.LookAround)
                        {
                            _MouseCameraX += _MouseSpeed * Distance.y;
                            _MouseCameraY -= _MouseSpeed * Distance.x;
                        }
                        else
                        {
                            _MouseCameraX -= _MouseSpeed * Distance.y;
                            _MouseCameraY += _MouseSpeed * Distance.x;
                        }

                        foreach (Camera camera in _Cameras)
                        {
                            camera.transform.eulerAngles = new Vector3(_MouseCameraX, _MouseCameraY, 0);
                        }
                    }
                }
            }
            else
            {
                // On release, a pending double click zeroes the cameras and writes 60 to the
                // stored field of view.
                _MouseMovingCam = false;
                _MouseLastAxis.x = 0;
                _MouseLastAxis.y = 0;
                if (_MouseDoubleClicked == true)
                {
                    foreach (Camera camera in _Cameras)
                    {
                        camera.transform.SetPositionAndRotation(new Vector3(0, 0, 0), new Quaternion(0, 0, 0, 0));
                    }
                    _MouseCameraX = 0;
                    _MouseCameraY = 0;
                    MouseFieldOfView = _FieldOfViewDefaultMouse;
                    SetFieldOfView(MouseFieldOfView);
                    _MouseDoubleClicked = false;
                }
            }
        }

        // Any press, camera drag, item drag or cursor move of more than one pixel inside the
        // window counts as activity and postpones the idle rotation.
        if (MouseDown || _MouseMovingCam || ((_CurrentItem != null) && _CurrentItem.IsDragging()) || (_lastMouseActionPosition - Input.mousePosition).magnitude > 1)
        {
            Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);

            if (screenRect.Contains(Input.mousePosition))
            {
                _lastMouseActionPosition = Input.mousePosition;
                _lastMouseActionTimestamp = Time.realtimeSinceStartup;
            }
        }
    }

    /// <summary>
    /// A drag-capable interactable item shows the drag-hover image, and any other interactable item
    /// shows the hover image in the active color. With nothing interactable, the hover image stays
    /// visible in the background color.
    /// </summary>
    void DrawCursorHoverState()
    {
        if (_CurrentItem != null && _CurrentItem.IsInteractable())
        {
            if (_CurrentItem.IsDraggingActive())
            {
                if (_VRLookDragOverIcon != null)
                {
                    _VRLookDragOverIcon.gameObject.SetActive(true);
                }
                if (_VRLookOverIcon != null)
                {
                    _VRLookOverIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                if (_VRLookDragOverIcon != null)
                {
                    _VRLookDragOverIcon.gameObject.SetActive(false);
                }
                if (_VRLookOverIcon != null)
                {
                    _VRLookOverIcon.gameObject.SetActive(true);
                    _VRLookOverIcon.color = Colors.ActiveColor;
                }
            }
        }
        else
        {
            if (_VRLookDragOverIcon != null)
            {
                _VRLookDragOverIcon.gameObject.SetActive(false);
            }
            if (_VRLookOverIcon != null)
            {
                _VRLookOverIcon.gameObject.SetActive(true);
                _VRLookOverIcon.color = Colors.HoverBGColor;
            }
        }
    }

    /// <summary>
    /// Toggles the cursor's parent, the object that DrawCursor moves.
    /// </summary>
    public void ShowCursor(bool show)
    {
        if (_VRLookIcon)
        {
            _VRLookIcon.transform.parent.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// The cursor sits _VRIconDistance units along the ray direction. Outside WebVR this is
    /// measured from the world origin rather than the ray origin. LookRotation of that position
    /// points it along the line from the origin.
    /// </summary>
    void DrawCursor()
    {
        ShowCursor(true);
        if (_VRLookIcon)
        {
            Vector3 forward = Vector3.Normalize(_CurrentRay.direction);
            if (DeviceDetector.IsWebVR)
            {
                _VRLookIcon.transform.parent.transform.position = _CurrentRay.origin + (_VRIconDistance * forward);
            }
            else
            {
                _VRLookIcon.transform.parent.transform.position = _VRIconDistance * forward;
            }
            _VRLookIcon.transform.parent.transform.rotation = Quaternion.LookRotation(_VRLookIcon.transform.parent.transform.position);
        }
    }

    /// <summary>
    /// Touch mode takes the first touch that is not canceled and leaves _CurrentRay untouched when
    /// there is none; HandleMobileTouchMode presets a zero ray to detect that. Controller mode also
    /// moves the visible model of the cached type to the hand pose. Gaze and remote modes cast from
    /// the camera along its forward.
    /// </summary>
    void UpdateCurrentRay()
    {
        if (_Mode == InputMode.MouseMode)
        {
            if (_MainCamera != null)
            {
                _CurrentRay = _MainCamera.ScreenPointToRay(Input.mousePosition);
            }
        }
        else if (_Mode == InputMode.VRControllerMode)
        {
            Vector3 handPosition = _VRControllerInputManager.GetHandPostion(_VRControllerHand);
            Quaternion handRotation = _VRControllerInputManager.GetHandRotation(_VRControllerHand);

            _CurrentRay = new Ray(handPosition, handRotation * Vector3.forward);

            if (_OculusControllerModel && _VRControllerType == VRContollerInputManager.VRControllerType.Oculus)
            {
                _OculusControllerModel.transform.SetPositionAndRotation(handPosition, handRotation);
            }
            else if (_ViveControllerModel && _VRControllerType == VRContollerInputManager.VRControllerType.Vive)
            {
                _ViveControllerModel.transform.SetPositionAndRotation(handPosition, handRotation);
            }
        }
        else if (_Mode == InputMode.MobileTouchMode)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase != TouchPhase.Canceled )
                {
                    _CurrentRay = Camera.main.ScreenPointToRay(touch.position);
                    break;
                }
            }
        }
        else
        {
            _CurrentRay = new Ray(_MainCamera.transform.position, _MainCamera.transform.forward);
        }
    }

    /// <summary>
    /// The manual overlay closes on the first touch, which is consumed for this frame, or on its
    /// own three seconds after the level loaded.
    /// </summary>
    void HandleMobileTouchMode()
    {
        if (_mobileSwitchManualObject != null && _mobileSwitchManualObject.activeInHierarchy)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    _mobileSwitchManualObject.SetActive(false);
                    _mobileSwitchManualObject = null;
                    return;
                }
            }
            if (Time.timeSinceLevelLoad > 3)
            {
                _mobileSwitchManualObject.SetActive(false);
                _mobileSwitchManualObject = null;
            }
        }

        // In the wait state only a center ray and the waiting cursor are drawn; no items are
        // handled.
        if (_waitStateActive)
        {
            _CurrentRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            DrawCursor();
            FillIconWaiting();
            return;
        }

        if (_Mode == InputMode.MobileTouchMode)
        {
            ShowCursor(false);
        }
        // A zero direction after UpdateCurrentRay means there was no usable touch this frame, and
        // all item and swipe handling is skipped.
        _CurrentRay = new Ray(Vector3.zero, Vector3.zero);
        UpdateCurrentRay();

        bool TouchDown = false;

        if (_CurrentRay.direction != Vector3.zero)
        {
            // Moved touches add to the camera offset, rotated by the current gyro rotation; a 100
            // px upward swipe adds 5 degrees of pitch. Any movement also clears the double-tap
            // timer.
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    TouchDown = true;
                    break;
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    Vector2 dir = touch.deltaPosition;
                    dir = _mobileCurrentRotation * dir;

                    _mobileTouchCamOffset.x += _mobileTouchSpeed * dir.y;
                    _mobileTouchCamOffset.y -= _mobileTouchSpeed * dir.x;

                    _mobileTouchTimerForDoubleClick = 0;
                }
            }

            if (Physics.Raycast(_CurrentRay, out _lastRaycastHit, _RayLength))
            {
                InputItem item = _lastRaycastHit.collider.GetComponent<InputItem>();
                if (!(_CurrentItem && _CurrentItem.IsDragging())) // can not change item when item is draging
                {

                    if (item != _CurrentItem)
                    {
                        if (_CurrentItem != null)
                        {
                            if (TouchDown && _CurrentItem.IsDraggingActive())
                            {
                                _CurrentItem.Invoke_Drag(TouchDown, item);
                            }
                            else
                            {
                                _CurrentItem.Invoke_Leave(false);
                                _CurrentItem = item;
                                if (item)
                                {
                                    item.Invoke_Over(TouchDown);
                                }
                            }
                        }
                        else
                        {
                            _CurrentItem = item;
                            if (item)
                            {
                                item.Invoke_Over(TouchDown);
                            }
                        }
                    }
                    else if (item)
                    {
                        item.Invoke_Over(TouchDown);
                    }
                }
                else if (!_CurrentItem.Invoke_Drag(TouchDown, item))
                {
                    _CurrentItem = null;
                }
            }
            else if (TouchDown)
            {
                // Only a tap that hits no collider reaches here. An active item is left or dragged
                // as in the other modes. On empty space, single taps feed the double-tap timer,
                // and a second finger cancels it.
                if (_CurrentItem != null)
                {
                    if (!_CurrentItem.IsDragging())
                    {
                        if (TouchDown && _CurrentItem.IsDraggingActive())
                        {
                            _CurrentItem.Invoke_Drag(TouchDown, null);
                        }
                        else
                        {
                            _CurrentItem.Invoke_Leave(false);
                            _CurrentItem = null;
                        }
                    }
                    else if (!_CurrentItem.Invoke_Drag(TouchDown, null))
                    {
                        _CurrentItem = null;
                    }
                }
                else
                {
                    // Example: taps at 5.0 s and 5.4 s on empty space mark a double tap. Taps at
                    // 5.0 s and 5.6 s only restart the timer.
                    if (Input.touchCount == 1)
                    {
                        if (_mobileTouchDelayForDoubleClick < Time.time - _mobileTouchTimerForDoubleClick)
                        {
                            _mobileTouchTimerForDoubleClick = Time.time;
                        }
                        else
                        {
                            _mobileTouchDoubleClicked = true;
                            _mobileTouchTimerForDoubleClick = 0;
                        }
                    }
                    else
                    {
                        _mobileTouchDoubleClicked = false;
                        _mobileTouchTimerForDoubleClick = 0;
                    }
                }
            }
        }

        // A double tap re-bases the gyro and clears the swipe offset and zoom.
        if (_mobileTouchDoubleClicked)
        {
            ResetMobile();
            _mobileTouchDoubleClicked = false;
        }
    }


    /// <summary>
    /// On touch devices a tap clicks the item under the finger directly, independent of the gaze
    /// fill.
    /// </summary>
    void HandleVRLookMode()
    {
        if (DeviceDetector.IsMobileTouchable)
        {
            foreach (Touch t in Input.touches)
            {
                if (t.phase == TouchPhase.Began)
                {
                    Ray tapRay = Camera.main.ScreenPointToRay(t.position);
                    RaycastHit tapHit = new RaycastHit();
                    if (Physics.Raycast(tapRay, out tapHit, _RayLength))
                    {
                        InputItem item = tapHit.collider.GetComponent<InputItem>();
                        if (item != null)
                        {
                            item.Invoke_ClickExtern();
                        }
                    }
                    break;
                }
            }
        }
        UpdateCurrentRay();

        DrawCursor();

        // Changing the gazed item leaves the old one and restarts the fill, unless the old one is
        // dragging. A dragging item gets the new target instead, and while the drag continues the
        // frame ends here, so the fill logic does not run.
        if (Physics.Raycast(_CurrentRay, out _lastRaycastHit, _RayLength))
        {
            InputItem item = _lastRaycastHit.collider.GetComponent<InputItem>();
            if (item != _CurrentItem)
            {
                if (_CurrentItem && !_CurrentItem.IsDragging())
                {
                    _CurrentItem.Invoke_Leave(false);
                    _CurrentItem = item;
                    _VRCurrentItemWasClicked = false;
                    ResetVRClick();
                }
                else if (_CurrentItem && _CurrentItem.IsDragging())
                {
                    if (!_CurrentItem.Invoke_Drag(_VRLookIsClick, item))
                    {
                        _CurrentItem = null;
                        _VRCurrentItemWasClicked = false;
                        ResetVRClick();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    _CurrentItem = item;
                    _VRCurrentItemWasClicked = false;
                    ResetVRClick();
                }
            }
            else if (_CurrentItem && _CurrentItem.IsDragging())
            {
                if (!_CurrentItem.Invoke_Drag(_VRLookIsClick, item))
                {
                    _CurrentItem = null;
                    _VRCurrentItemWasClicked = false;
                    ResetVRClick();
                }
                else
                {
                    return;
                }
            }

            // The gazed item gets Over every frame, and the fill starts once. After the fill
            // completes, a drag-capable item continues the drag, with the steady-gaze unfill to
            // release it; any other item is clicked. A VRAutoFire item is reset at once and fires
            // again after every fill duration, 2 s by default. Other items fire once, until the
            // gaze leaves.
            if (_CurrentItem)
            {
                _CurrentItem.Invoke_Over(_VRLookIsClick);

                if (!_VRLookIsClick && !_VRCurrentItemWasClicked && _CurrentItem.IsInteractable())
                {
                    if (_VRLookFillRoutine == null)
                    {
                        _VRLookFillRoutine = StartCoroutine(FillVRLookRadial());
                    }
                }
                else
                {
                    if (!_VRCurrentItemWasClicked && _CurrentItem.IsInteractable())
                    {
                        if (_CurrentItem.IsDraggingActive())
                        {
                            if (!_CurrentItem.Invoke_Drag(_VRLookIsClick, null))
                            {
                                _CurrentItem = null;
                                _VRCurrentItemWasClicked = false;
                                ResetVRClick();
                            }
                            else
                            {
                                if (_VRLookUnFillRoutine == null)
                                {
                                    _VRLookUnFillRoutine = StartCoroutine(UnFillVRLookRadial());
                                }
                            }
                        }
                        else
                        {
                            _CurrentItem.Invoke_ClickExtern();
                            _VRCurrentItemWasClicked = !_CurrentItem.VRAutoFire;

                            if (!_VRCurrentItemWasClicked)
                            {
                                ResetVRClick();
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // With nothing hit, a dragging item keeps dragging with no target until Invoke_Drag
            // returns false, and a non-dragging item is left. Every path that reaches the end
            // resets the fill.
            if (_CurrentItem)
            {
                if (_CurrentItem.IsDragging())
                {
                    if (!_CurrentItem.Invoke_Drag(_VRLookIsClick, null))
                    {
                        _CurrentItem = null;
                        _VRCurrentItemWasClicked = false;
                        ResetVRClick();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    _CurrentItem.Invoke_Leave(false);
                    _CurrentItem = null;
                    _VRCurrentItemWasClicked = false;
                }
            }
            ResetVRClick();
        }
    }

    /// <summary>
    /// The fill image mirrors the remote button: full while held, empty otherwise. D-pad releases
    /// go to the receiver from RegisterForSceneEvents, if one is set. Item handling matches mouse
    /// mode, with the button as the press.
    /// </summary>
    void HandleVRRemoteMode()
    {
        UpdateCurrentRay();

        DrawCursor();

        bool RemoteDown = _VRControllerInputManager.IsOculusRemoteDown();

        if (RemoteDown)
        {
            if (_VRLookFillIcon)
            {
                _VRLookFillIcon.fillAmount = 1;
            }
        }
        else
        {
            if (_VRLookFillIcon)
            {
                _VRLookFillIcon.fillAmount = 0;
            }
        }

        _VRControllerInputManager.UpdateOculusRemote();

        bool RemoteDpadLeftUp = _VRControllerInputManager.IsOculusRemoteDpadLeftUp();
        if (RemoteDpadLeftUp && _sceneEvents != null)
        {
            _sceneEvents.OnDpadLeftUp();
        }

        bool RemoteDpadRightUp = _VRControllerInputManager.IsOculusRemoteDpadRightUp();
        if (RemoteDpadRightUp && _sceneEvents != null)
        {
            _sceneEvents.OnDpadRightUp();
        }

        if (Physics.Raycast(_CurrentRay, out _lastRaycastHit, _RayLength))
        {
            InputItem item = _lastRaycastHit.collider.GetComponent<InputItem>();
            if (!(_CurrentItem && _CurrentItem.IsDragging())) // can not change item when item is draging
            {
                if (item != _CurrentItem)
                {
                    if (_CurrentItem != null)
                    {
                        if (RemoteDown && _CurrentItem.IsDraggingActive())
                        {
                            _CurrentItem.Invoke_Drag(RemoteDown, item);
                        }
                        else
                        {
                            _CurrentItem.Invoke_Leave(false);
                            _CurrentItem = item;

                            if (item)
                            {
                                item.Invoke_Over(RemoteDown);
                            }
                        }
                    }
                    else
                    {
                        _CurrentItem = item;

                        if (item)
                        {
                            item.Invoke_Over(RemoteDown);
                        }
                    }
                }
                else if (item)
                {
                    item.Invoke_Over(RemoteDown);
                }
            }
            else if (!_CurrentItem.Invoke_Drag(RemoteDown, item))
            {
                _CurrentItem = null;
            }
        }
        else if (_CurrentItem != null)
        {
            if (!_CurrentItem.IsDragging())
            {
                if (RemoteDown && _CurrentItem.IsDraggingActive())
                {
                    _CurrentItem.Invoke_Drag(RemoteDown, null);
                }
                else
                {
                    _CurrentItem.Invoke_Leave(false);
                    _CurrentItem = null;
                }
            }
            else if (!_CurrentItem.Invoke_Drag(RemoteDown, null))
            {
                _CurrentItem = null;
            }
        }

    }

    /// <summary>
    /// Uses the same item handling as remote mode, with the selected hand's trigger as the press
    /// and the ray from that hand.
    /// </summary>
    void HandleVRControllerMode()
    {
        UpdateCurrentRay();

        DrawCursor();

        bool triggerDown = _VRControllerInputManager.IsVRControllerDown(_VRControllerHand);

        if (triggerDown)
        {
            if (_VRLookFillIcon)
            {
                _VRLookFillIcon.fillAmount = 1;
            }
        }
        else
        {
            if (_VRLookFillIcon)
            {
                _VRLookFillIcon.fillAmount = 0;
            }
        }

        if (Physics.Raycast(_CurrentRay, out _lastRaycastHit, _RayLength))
        {
            InputItem item = _lastRaycastHit.collider.GetComponent<InputItem>();
            if (!(_CurrentItem && _CurrentItem.IsDragging())) // can not change item when item is draging
            {
                if (item != _CurrentItem)
                {
                    if (_CurrentItem != null)
                    {
                        if (triggerDown && _CurrentItem.IsDraggingActive())
                        {
                            _CurrentItem.Invoke_Drag(triggerDown, item);
                        }
                        else
                        {
                            _CurrentItem.Invoke_Leave(false);
                            _CurrentItem = item;

                            if (item)
                            {
                                item.Invoke_Over(triggerDown);
                            }
                        }
                    }
                    else
                    {
                        _CurrentItem = item;

                        if (item)
                        {
                            item.Invoke_Over(triggerDown);
                        }
                    }
                }
                else if (item)
                {
                    item.Invoke_Over(triggerDown);
                }
            }
            else if (!_CurrentItem.Invoke_Drag(triggerDown, item))
            {
                _CurrentItem = null;
            }
        }
        else if (_CurrentItem != null)
        {
            if (!_CurrentItem.IsDragging())
            {
                if (triggerDown && _CurrentItem.IsDraggingActive())
                {
                    _CurrentItem.Invoke_Drag(triggerDown, null);
                }
                else
                {
                    _CurrentItem.Invoke_Leave(false);
                    _CurrentItem = null;
                }
            }
            else if (!_CurrentItem.Invoke_Drag(triggerDown, null))
            {
                _CurrentItem = null;
            }
        }

    }

    Quaternion GetRotFix()
    {
        return (Quaternion.identity);
    }


    /// <summary>
    /// Runs every frame. When the hardware for the current mode disappears, SetMode falls back
    /// along its chain; a mode that is still possible is left as is.
    /// </summary>
    void CheckMode()
    {
        if (!IsInputTypePossible(_Mode, true))
        {
            SetMode(_Mode);
        }
    }
    /// <summary>
    /// Applies to every active GameObject tagged MainCamera that has a Camera, which can include
    /// cameras not in _Cameras.
    /// </summary>
    void SetFieldOfView(float fieldOfView)
    {
        GameObject[] arMainCamera = GameObject.FindGameObjectsWithTag("MainCamera");
        foreach (GameObject mainCamera in arMainCamera)
        {
            if (mainCamera.GetComponent<Camera>() != null)
            {
                mainCamera.GetComponent<Camera>().fieldOfView = fieldOfView;
            }
        }
    }

    /// <summary>
    /// Clamps each camera to 10 to 150 degrees after adding the delta. Example: fingers spreading
    /// from 200 to 300 px give deltaMagnitudeDiff = -100; times 0.2 that is -20 degrees, narrowing
    /// the view.
    /// </summary>
    void IncreaseFieldOfView(float fieldOfViewDelta, float MaxValue = 150, float MinValue = 10)
    {
        GameObject[] arMainCamera = GameObject.FindGameObjectsWithTag("MainCamera");
        foreach (GameObject mainCamera in arMainCamera)
        {
            if (mainCamera.GetComponent<Camera>() != null)
            {
                mainCamera.GetComponent<Camera>().fieldOfView += fieldOfViewDelta;
                mainCamera.GetComponent<Camera>().fieldOfView = Mathf.Clamp(mainCamera.GetComponent<Camera>().fieldOfView, MinValue, MaxValue);
            }
        }
    }

    /// <summary>
    /// Applies only to the vrxplayer product, in a play scene, in mouse mode. After 3 s idle the
    /// cameras spin around world Y, ramping up over one second: at 3.5 s idle the rate is 3 × 0.5 =
    /// 1.5 degrees per second, and from 4 s on it is a steady 3. The mouse angles are then taken
    /// from the main camera, so a later drag continues from the rotated view.
    /// </summary>
    void RotateCamera()
    {
        if (BuildProductInfo.ProductType == BuildProductInfo.eProductType.vrxplayer && _isPlayScene && _Mode == InputMode.MouseMode && _MainCamera != null)
        {
            float idleTimeSinceLastActivtiy = Time.realtimeSinceStartup - _lastMouseActionTimestamp;
            if (idleTimeSinceLastActivtiy > _delayBeforeCameraRotates)
            {

                if (idleTimeSinceLastActivtiy < (_delayBeforeCameraRotates + 1))
                {
                    foreach (Camera camera in _Cameras)
                    {
                        camera.transform.Rotate(new Vector3(0, Time.deltaTime * 3 * (idleTimeSinceLastActivtiy - _delayBeforeCameraRotates) / 1f, 0), Space.World);
                    }
                }
                else
                {
                    foreach (Camera camera in _Cameras)
                    {
                        camera.transform.Rotate(new Vector3(0, Time.deltaTime * 3, 0), Space.World);
                    }
                }

                _MouseCameraX = _MainCamera.transform.eulerAngles.x;
                _MouseCameraY = _MainCamera.transform.eulerAngles.y;
            }
        }
    }

    /// <summary>
    /// Marks that the user picked mouse mode, through F2, SetInputType with save, or a mouse start
    /// mode. Until then, Update moves from mouse to controller mode whenever an XR device is
    /// present.
    /// </summary>
    private bool _MouseChoosen = false;

    /// <summary>
    /// Per frame, in order: reapply the mode after a scene load, switch to the headset
    /// automatically, handle function keys or scroll zoom, apply gyro and pinch on phones, check
    /// the headset back button, run CheckMode, run the current mode's handler, make the one-time
    /// tracking call and refresh the wait message.
    /// </summary>
    void Update()
    {
        if (_ReInitMode)
        {
            SetMode(_Mode);
            _ReInitMode = false;
        }
        if (DeviceDetector.IsWebVR)
        {

        }
        else if (_Mode == InputMode.MouseMode && !_MouseChoosen && UnityEngine.XR.XRDevice.isPresent)
        {
            // The rest of this frame is skipped after the switch.
            SetMode(InputMode.VRControllerMode);
            return;
        }

        // F2 to F5 select mouse, gaze, remote and controller mode, marking a scene reload when
        // switching between mouse and VR. F6 switches the hand or the mouse style, F7 saves the
        // mode, and F8 toggles the wait state.
        if (Input.GetKeyDown(KeyCode.F2))
        {
            _MouseChoosen = true;
            if (_Mode != InputMode.MouseMode)
            {
                _reinitSceneNeeded = true;
                SetMode(InputMode.MouseMode);
            }
        }
        else if (Input.GetKeyDown(KeyCode.F3))
        {
            if (_Mode != InputMode.VRLookMode)
            {
                _reinitSceneNeeded = (_Mode == InputMode.MouseMode);
                SetMode(InputMode.VRLookMode);
            }
        }
        else if (Input.GetKeyDown(KeyCode.F4))
        {
            if (_Mode != InputMode.VRRemoteMode)
            {
                _reinitSceneNeeded = (_Mode == InputMode.MouseMode);
                SetMode(InputMode.VRRemoteMode);
            }
        }
        else if (Input.GetKeyDown(KeyCode.F5))
        {
            if (_Mode != InputMode.VRControllerMode)
            {
                _reinitSceneNeeded = (_Mode == InputMode.MouseMode);
                SetMode(InputMode.VRControllerMode);
            }
        }
        else if (Input.GetKeyDown(KeyCode.F6))
        {
            if (_Mode == InputMode.VRControllerMode)
            {
                SwitchHand();
            }
            else
            {
                ReverseMouse();
            }
        }
        else if (Input.GetKeyDown(KeyCode.F7))
        {
            SettingsManager.Instance.SetSetting("input", "saved_mode", ModeToString());
        }
        else if (Input.GetKeyDown(KeyCode.F8))
        {
            ActivateWaitState(!_waitStateActive, "Waiting");
        }

        else if (_Mode == InputMode.MouseMode && Application.isFocused)
        {
            // mouse zoom
            // mousescrollwheel forward & backward
            if (Input.mouseScrollDelta.y > 0)
            {
                // Scrolling forward narrows the stored field of view by one degree, down to 10;
                // scrolling backward widens it, up to 150. Each step is persisted through
                // MouseFieldOfView and then applied.
                if (MouseFieldOfView > 10)
                {
                    MouseFieldOfView--;
                }

                SetFieldOfView(MouseFieldOfView);
            }
            else if (Input.mouseScrollDelta.y < 0)
            {
                if (MouseFieldOfView < 150)
                {
                    MouseFieldOfView++;
                }

                SetFieldOfView(MouseFieldOfView);
            }
        }

        // On phones without a headset: outside touch mode, the unbiased gyro rate is added to the
        // accumulated angles each frame. In touch mode the camera takes the gyro attitude relative
        // to _mobileOrigin plus the swipe offset, or the swipe offset alone when the gyro is off.
        if (DeviceDetector.IsAndroid || DeviceDetector.IsIOS)
        {
            if (!DeviceDetector.IsAndroidHMD)
            {
                if (_Mode != InputMode.MobileTouchMode)
                {
                    _MouseCameraY += -Input.gyro.rotationRateUnbiased.y;
                    _MouseCameraX += -Input.gyro.rotationRateUnbiased.x;
                    foreach (Camera camera in _Cameras)
                    {
                        camera.transform.eulerAngles = new Vector3(_MouseCameraX, _MouseCameraY, 0);
                    }
                }
                else
                {
                    if (IsGyroActive())
                    {
                        Quaternion gyroAttitude = Input.gyro.attitude;
                        gyroAttitude = new Quaternion(-gyroAttitude.x, -gyroAttitude.y, gyroAttitude.z, gyroAttitude.w);

                        _mobileCurrentRotation = Quaternion.Inverse(_mobileOrigin) * gyroAttitude;
                        foreach (Camera camera in _Cameras)
                        {
                            camera.transform.rotation = _mobileCurrentRotation;
                            camera.transform.eulerAngles = new Vector3(camera.transform.eulerAngles.x + _mobileTouchCamOffset.x, camera.transform.eulerAngles.y + _mobileTouchCamOffset.y, camera.transform.eulerAngles.z);
                        }
                    }
                    else
                    {
                        foreach (Camera camera in _Cameras)
                        {
                            camera.transform.eulerAngles = new Vector3(_mobileTouchCamOffset.x, _mobileTouchCamOffset.y, 0);
                        }
                    }

                    // Pinch zoom uses the change in finger spread since the last frame, applied as
                    // orthographic size (never below 0.1) or as field of view.
                    if (Input.touchCount == 2)
                    {
                        Touch touchZero = Input.GetTouch(0);
                        Touch touchOne = Input.GetTouch(1);

                        Vector2 touchZeroPreviousPosition = touchZero.position - touchZero.deltaPosition;
                        Vector2 touchOnePreviousPosition = touchOne.position - touchOne.deltaPosition;

                        float prevTouchDeltaMag = (touchZeroPreviousPosition - touchOnePreviousPosition).magnitude;
                        float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                        float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
                        if (Camera.main.orthographic)
                        {
                            Camera.main.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;
                            Camera.main.orthographicSize = Mathf.Max(Camera.main.orthographicSize, 0.1f);
                        }
                        else
                        {
                            IncreaseFieldOfView(deltaMagnitudeDiff * perspectiveZoomSpeed);
                        }
                    }
                }
            }
        }

        // On an Android headset, OVRInput is updated here when no OVRManager instance exists, and
        // the back button opens the platform quit confirmation.
        if (DeviceDetector.IsAndroidHMD)
        {
            if (OVRManager.instance == null)
            {
                OVRInput.Update();
            }

            bool androidBackPressed = _VRControllerInputManager.IsAndroidHMDBackPressed();
            if (androidBackPressed)
            {
                OVRManager.PlatformUIConfirmQuit();
            }
        }

        CheckMode();

        // Touch mode handles the wait state itself, so it is excluded here. Only the non-touch
        // modes draw the hover state.
        if (_waitStateActive && _Mode != InputMode.MobileTouchMode)
        {
            HandleWaitState();
        }
        else if (_Mode == InputMode.MouseMode)
        {
            HandleMouseMode();
            DrawCursorHoverState();

            RotateCamera();
        }
        else if (_Mode == InputMode.VRLookMode)
        {
            HandleVRLookMode();
            DrawCursorHoverState();
        }
        else if (_Mode == InputMode.VRRemoteMode)
        {
            HandleVRRemoteMode();
            DrawCursorHoverState();
        }
        else if (_Mode == InputMode.VRControllerMode)
        {
            HandleVRControllerMode();
            DrawCursorHoverState();
        }
        else if (_Mode == InputMode.MobileTouchMode)
        {
            HandleMobileTouchMode();
        }

        // Reported once, on the first frame after 60 s of real time.
        if (!_ModeTracked && Time.realtimeSinceStartup > 60f)
        {
            UATracker.Instance.Track_ControlMode(ModeToString());
            _ModeTracked = true;
        }

        RefreshWaitStateMessage();
    }

    /// <summary>
    /// Editor-only label naming the current mode and, for mouse and controller mode, its style or
    /// hand.
    /// </summary>
    void OnGUI()
    {
        if (Application.isEditor)
        {
            if (_Mode == InputMode.MouseMode)
            {
                if (_MouseMode == MouseMode.LookAround)
                {
                    GUI.TextArea(new Rect(10, 10, Screen.width, 20), "InputMode.MouseMode - LookAround");
                }
                else
                {
                    GUI.TextArea(new Rect(10, 10, Screen.width, 20), "InputMode.MouseMode - GrabAndMove");
                }
            }
            else if (_Mode == InputMode.VRLookMode)
            {
                GUI.TextArea(new Rect(10, 10, Screen.width, 20), "InputMode.VRLookMode");
            }
            else if (_Mode == InputMode.VRRemoteMode)
            {
                GUI.TextArea(new Rect(10, 10, Screen.width, 20), "InputMode.VRRemoteMode");
            }
            else if (_Mode == InputMode.VRControllerMode)
            {
                if (_VRControllerHand == VRContollerInputManager.eVRHand.left)
                {
                    GUI.TextArea(new Rect(10, 10, Screen.width, 20), "InputMode.VRControllerMode - Left Hand");
                }
                else
                {
                    GUI.TextArea(new Rect(10, 10, Screen.width, 20), "InputMode.VRControllerMode - Right Hand");
                }
            }
            else if (_Mode == InputMode.MobileTouchMode)
            {
                GUI.TextArea(new Rect(10, 10, Screen.width, 20), "InputMode.MobileTouchMode");
            }
        }
    }
}
