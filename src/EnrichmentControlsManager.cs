/*
 * Shows fading overlay controls over an enrichment. A Video manager drives an IVideoPlayer through
 * play, pause and replay buttons, and a ClickAction manager opens its Link through a single link
 * button. Set Type, VideoPlayer and Link first, then call Activate, which wires the button and
 * hover listeners and caches each button's collider, image and input item. Hover enter and leave
 * start a colour fade that Update advances every frame, and a fade-out deactivates the buttons
 * when it finishes. The flags _isPlaying, _isHideOrHiding and _hidePlayControls tie the event
 * handlers to Update, which also rewinds a finished non-looping video and, in VR look mode, hides
 * the controls after two seconds of playback.
 */
using UnityEngine;
using UnityEngine.UI;
using Diagnostics = System.Diagnostics;

public class EnrichmentControlsManager : MonoBehaviour
{
    /// <summary>
    /// Selects the button set. Video uses the play, pause and replay children, and ClickAction uses
    /// only the link child.
    /// </summary>
    public enum ManagerType
    {
        Video = 0,
        ClickAction = 1
    }

    /// <summary>
    /// True while the controls are hidden or fading out. OnEnter acts only while this is true, and
    /// the fade-in paths clear it.
    /// </summary>
    private bool _isHideOrHiding = true;
    private bool _isAutoplay;
    private bool _isPlaying;
    private bool _animate;

    private InputItem _inputItem;
    private GameObject _playButtonGameObject;
    private GameObject _pauseButtonGameObject;
    private GameObject _replayButtonGameObject;
    private GameObject _linkButtonGameObject;

    private Collider _playCollider;
    private Collider _pauseCollider;
    private Collider _replayCollider;
    private Collider _linkCollider;

    private Image _backgroundImage;
    private RawImage _playImage;
    /// <summary>
    /// Endpoints of the icon fade: the transparent colour when hidden and the pressed colour when
    /// shown.
    /// </summary>
    private Color _hideColor = Colors.TransparentIconColor;
    private Color _showColor = Colors.PressedIconColor;
    private RawImage _pauseImage;
    private RawImage _replayImage;
    private RawImage _linkImage;

    private Color _backgroundHideColor = Colors.TransparentBGColor1;
    private Color _backgroundShowColor = Colors.TransparentBGColor2;

    private InputItem _playInputItem;
    private InputItem _pauseInputItem;
    private InputItem _replayInputItem;
    private InputItem _linkInputItem;

    /// <summary>
    /// Lerp step added once per frame, so a fade of 0 to 1 takes about 20 frames and its duration
    /// depends on frame rate.
    /// </summary>
    private float _animationOffset = 0.05f;
    private Color _animationStartColor = Colors.PressedIconColor;
    private Color _animationEndColor = Colors.PressedIconColor;
    private Color _backgroundAnimationStartColor = Colors.TransparentBGColor1;
    private Color _backgroundAnimationEndColor = Colors.TransparentBGColor1;

    private IVideoPlayer _videoPlayer;
    private IEnrichmentProps _videoEnrichment;

    private float _animationValue;
    private float _backgroundAnimationValue;
    /// <summary>
    /// Set for fade-outs so that Update deactivates every button once the fade reaches its end
    /// colour.
    /// </summary>
    private bool _hideAfterAnimation;

    private ManagerType _type;

    /// <summary>
    /// Used only in VR look mode. Update hides the controls once it has run for more than 2000 ms
    /// while playing, and Reset stops it and zeroes it, so OnLeave cancels the countdown.
    /// </summary>
    private Diagnostics.Stopwatch _timer = new Diagnostics.Stopwatch();
    /// <summary>
    /// When true, OnEnter does nothing. Play and the VR auto-hide set it, and the next OnLeave
    /// clears it, so hover is ignored until the pointer has left once.
    /// </summary>
    private bool _hidePlayControls;

    /// <summary>
    /// Passed unchanged to Application.OpenURL when the link button is pressed.
    /// </summary>
    private string _link = string.Empty;

    public bool IsAutoplay
    {
        get { return _isAutoplay; }
        set { _isAutoplay = value; }
    }

    /// <summary>
    /// The setter reads EnrichmentGuid from the new value to look up its enrichment, so assigning
    /// null throws. Update needs that enrichment to detect the end of the clip.
    /// </summary>
    public IVideoPlayer VideoPlayer
    {
        get {return _videoPlayer;}
        set {_videoPlayer = value;
            _videoEnrichment = Experience.Instance.GetEnrichment(_videoPlayer.EnrichmentGuid);}
    }

    public ManagerType Type
    {
        get { return _type; }
        set { _type = value; }
    }

    public string Link
    {
        get { return _link; }
        set { _link = value; }
    }

    /// <summary>
    /// Lazily cached from this object. While the cached value compares equal to null, the lookup
    /// runs again on each access.
    /// </summary>
    public Image BackgroundImage
    {
        get
        {
            if (_backgroundImage == null)
            {
                _backgroundImage = this.GetComponent<Image>();
            }

            return _backgroundImage;
        }
    }

    public InputItem InputItem
    {
        get
        {
            if (_inputItem == null)
            {
                _inputItem = this.GetComponent<InputItem>();
            }

            return _inputItem;
        }
    }

    /// <summary>
    /// Child lookups by fixed name, cached the same way as BackgroundImage. The pause, replay and
    /// link buttons follow the same pattern.
    /// </summary>
    public GameObject PlayButtonGameObject
    {
        get
        {
            if (_playButtonGameObject == null)
            {
                _playButtonGameObject = GUIHelper.Instance.GetChildFromGameObject(this.gameObject, "EnrichmentVideoPlayBtn");
            }

            return _playButtonGameObject;
        }
    }

    public GameObject PauseButtonGameObject
    {
        get
        {
            if (_pauseButtonGameObject == null)
            {
                _pauseButtonGameObject = GUIHelper.Instance.GetChildFromGameObject(this.gameObject, "EnrichmentVideoPauseBtn");
            }

            return _pauseButtonGameObject;
        }
    }

    public GameObject ReplayButtonGameObject
    {
        get
        {
            if (_replayButtonGameObject == null)
            {
                _replayButtonGameObject = GUIHelper.Instance.GetChildFromGameObject(this.gameObject, "EnrichmentVideoReplayBtn");
            }

            return _replayButtonGameObject;
        }
    }

    public GameObject LinkButtonGameObject
    {
        get
        {
            if (_linkButtonGameObject == null)
            {
                _linkButtonGameObject = GUIHelper.Instance.GetChildFromGameObject(this.gameObject, "EnrichmentLinkBtn");
            }

            return _linkButtonGameObject;
        }
    }

    /// <summary>
    /// Applies one fade frame. For Video, the play icon is tinted when paused and the pause icon
    /// when playing, and the replay icon is tinted either way. For ClickAction, only the link icon
    /// is tinted.
    /// </summary>
    public void SetAnimationColor(Color iconColor, Color backgroundColor)
    {
        if (_type == ManagerType.Video)
        {
            if (_isPlaying)
            {
                if (_pauseImage != null)
                {
                    _pauseImage.color = iconColor;
                }
            }
            else
            {
                if (_playImage != null)
                {
                    _playImage.color = iconColor;
                }
            }

            if (_replayImage != null)
            {
                _replayImage.color = iconColor;
            }
        }
        else if (_type == ManagerType.ClickAction)
        {
            if (_linkImage != null)
            {
                _linkImage.color = iconColor;
            }
        }

        if (BackgroundImage != null)
        {
            BackgroundImage.color = backgroundColor;
        }

        // All four InputItem state colours get the same background value, so the background tint
        // is the same in every state.
        if (this.InputItem != null)
        {
            this.InputItem.ColorDefault = backgroundColor;
            this.InputItem.ColorActivated = backgroundColor;
            this.InputItem.ColorOver = backgroundColor;
            this.InputItem.ColorDown = backgroundColor;
        }
    }

    /// <summary>
    /// Each child of "ChildContainer" is searched for a cloned manager object. Any manager found is
    /// activated by GetManagerFromGameObject, and children without one are skipped.
    /// </summary>
    public static System.Collections.Generic.List<EnrichmentControlsManager> GetChildManagersFromContainer(GameObject containerGameObject)
    {
        System.Collections.Generic.List<EnrichmentControlsManager> result = new System.Collections.Generic.List<EnrichmentControlsManager>();

        GameObject childContainerGameobject = GUIHelper.Instance.GetChildFromGameObject(containerGameObject, "ChildContainer");
        System.Collections.Generic.List<GameObject> buttonContainerGameObjects = GUIHelper.Instance.GetChildsFromGameObject(childContainerGameobject);

        foreach (GameObject buttonContainerGameObject in buttonContainerGameObjects)
        {
            GameObject enrichmentControlsManagerGameObject = GUIHelper.Instance.GetChildFromGameObject(buttonContainerGameObject, "EnrichmentControlsManager(Clone)");

            EnrichmentControlsManager controlsManager = EnrichmentControlsManager.GetManagerFromGameObject(enrichmentControlsManagerGameObject);
            if (controlsManager != null)
            {
                result.Add(controlsManager);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the first manager on the object or its children, or null for a null object, and
    /// activates the GameObject that holds it.
    /// </summary>
    public static EnrichmentControlsManager GetManagerFromGameObject(GameObject gameObject)
    {
        EnrichmentControlsManager result = null;

        if (gameObject != null)
        {
            result = gameObject.GetComponentInChildren<EnrichmentControlsManager>();
        }

        if (result != null)
        {
            result.gameObject.SetActive(true);
        }

        return result;
    }

    public void SetParent(GameObject parentGameObject)
    {
        if (parentGameObject == null)
        {
            return;
        }

        this.transform.SetParent(parentGameObject.transform);
    }

    /// <summary>
    /// Keeps the collider depth. For example, (2, 1) with a collider depth of 0.1 gives a collider
    /// size of (2, 1, 0.1).
    /// </summary>
    public void SetWidthAndHeight(float width, float height)
    {
        RectTransform rectTransform = this.gameObject.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            rectTransform.sizeDelta = new Vector2(width, height);
        }

        BoxCollider boxCollider = this.gameObject.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            boxCollider.size = new Vector3(width, height, boxCollider.size.z);
        }
    }
    /// <summary>
    /// GetBoxColliders runs first so the link collider is cached. The cast requires the link
    /// button's collider to be a BoxCollider, otherwise it throws.
    /// </summary>
    public void SetLinkColliderWidthAndHeight(float width, float height)
    {
        GetBoxColliders();

        if (_linkCollider != null)
        {
            BoxCollider linkBoxCollider = (BoxCollider)_linkCollider;
            linkBoxCollider.size = new Vector3(width, height, linkBoxCollider.size.z);
        }
    }

    /// <summary>
    /// Each call adds another set of listeners, so call it once, after Type is set.
    /// </summary>
    public void Activate()
    {
        if (_type == ManagerType.Video)
        {
            this.ActivateOnPlayEvent();
            this.ActivateOnPauseEvent();
            this.ActivateOnReplayEvent();
        }
        else if (_type == ManagerType.ClickAction)
        {
            this.ActivateOnOpenLinkEvent();
        }
        
        // Caching must come before the colour and listener steps. SetAnimationColor needs the
        // images, and ActivateOnEnterEvent and ActivateOnLeaveEvent need _linkInputItem from
        // GetInputItems.
        GetBoxColliders();
        GetRawImages();
        GetInputItems();

        SetAnimationColor(_hideColor, _backgroundHideColor);
        HideControls();

        ActivateOnEnterEvent();
        ActivateOnLeaveEvent();
    }

    public void SetLocalPosition(Vector3 position)
    {
        this.transform.localPosition = position;
    }
    public void SetLocalRotation(Vector3 rotation)
    {
        this.transform.localRotation = Quaternion.Euler(rotation);
    }

    public void SetLocalScale(Vector3 scaleValues)
    {
        this.transform.localScale = scaleValues;
    }

    /// <summary>
    /// Sets the pressed and shown colours at once. Only Video managers are paused.
    /// </summary>
    public void SetPauseExternalAndColors()
    {
        this.SetAnimationColor(Colors.PressedIconColor, Colors.TransparentBGColor2);

        if (this.Type == ManagerType.Video)
        {
            this.Pause();
        }
    }

    /// <summary>
    /// Runs on hover entry of the background or, for ClickAction, the link button.
    /// </summary>
    private void OnEnter()
    {
        // Returns when the controls are already shown or fading in, and when hover is suppressed
        // after Play or the VR auto-hide.
        if (!_isHideOrHiding)
        {
            return;
        }
        if (_hidePlayControls)
        {
            return;
        }
        // Restarts the two-second VR auto-hide countdown while playing.
        if (InputManager.Instance.GetInputMode() == InputManager.InputMode.VRLookMode && _isPlaying)
        {
            _timer.Reset();
            _timer.Start();
        }

        // A playing video fades in its pause and replay buttons. A paused video only switches
        // which buttons are active, with no fade and no state change.
        if (_type == ManagerType.Video)
        {
            if (_isPlaying)
            {
                _isHideOrHiding = false;

                _animate = true;
                _animationValue = 0;
                _backgroundAnimationValue = 0;
                _animationStartColor = _hideColor;
                _animationEndColor = _showColor;
                _backgroundAnimationStartColor = _backgroundHideColor;
                _backgroundAnimationEndColor = _backgroundShowColor;
                _hideAfterAnimation = false;

                GUIHelper.Instance.HideGameObject(PlayButtonGameObject);
                GUIHelper.Instance.ShowGameObject(PauseButtonGameObject);
                GUIHelper.Instance.ShowGameObject(ReplayButtonGameObject);
            }
            else
            {
                GUIHelper.Instance.ShowGameObject(PlayButtonGameObject);
                GUIHelper.Instance.HideGameObject(PauseButtonGameObject);
                GUIHelper.Instance.HideGameObject(ReplayButtonGameObject);
            }

        }
        else if (_type == ManagerType.ClickAction)
        {
            _isHideOrHiding = false;

            _animate = true;
            _animationValue = 0;
            _backgroundAnimationValue = 0;
            _animationStartColor = _hideColor;
            _animationEndColor = _showColor;
            _backgroundAnimationStartColor = _backgroundHideColor;
            _backgroundAnimationEndColor = _backgroundShowColor;
            _hideAfterAnimation = false;

            GUIHelper.Instance.ShowGameObject(LinkButtonGameObject);
        }
    }

    /// <summary>
    /// Runs on hover exit. In VR look mode this also cancels the auto-hide countdown.
    /// </summary>
    private void OnLeave()
    {
        if (InputManager.Instance.GetInputMode() == InputManager.InputMode.VRLookMode)
        {
            _timer.Reset();
        }

        // A paused video keeps its controls, so the play button stays reachable.
        if (_type == ManagerType.Video && !_isPlaying)
        {
            return;
        }

        // The pointer ray decides whether the pointer has only moved from the background onto one
        // of this manager's own buttons. In that case the controls stay shown.
        bool hide = true;
        if (_type == ManagerType.Video)
        {
            hide = !IsVideoColliderHit();
        }
        else if (_type == ManagerType.ClickAction)
        {
            hide = !IsLinkColliderHit();
        }

        // Fades out only if the controls are not suppressed and not already fading out.
        if (hide && !_hidePlayControls && !_isHideOrHiding)
        {
            SetValuesToHideControls();
        }

        // Ends the suppression set by Play or the VR auto-hide, so the next hover can show the
        // controls again.
        _hidePlayControls = false;
    }

    private void OnPlay()
    {
        Play();
    }

    private void OnPause()
    {
        Pause();
    }

    private void OnReplay()
    {
        Replay();
    }

    private void OnOpenLink()
    {
        OpenLink();
    }

    /// <summary>
    /// Starts a fade from shown to hidden and marks the controls as hiding. Update deactivates the
    /// buttons at the end of the fade.
    /// </summary>
    private void SetValuesToHideControls()
    {
        _isHideOrHiding = true;
        _animate = true;
        _animationValue = 0;
        _backgroundAnimationValue = 0;
        _animationStartColor = _showColor;
        _animationEndColor = _hideColor;
        _backgroundAnimationStartColor = _backgroundShowColor;
        _backgroundAnimationEndColor = _backgroundHideColor;
        _hideAfterAnimation = true;
    }

    private InputItem GetInputItem(GameObject gameObject)
    {
        InputItem result = null;

        if (gameObject != null)
        {
            result = gameObject.GetComponent<InputItem>();
        }

        return result;
    }

    /// <summary>
    /// For Video, all three colliders are fetched again if any of them is missing.
    /// </summary>
    private void GetBoxColliders()
    {
        if (_type == ManagerType.Video)
        {
            if (_playCollider == null || _pauseCollider == null || _replayCollider == null)
            {
                _playCollider = PlayButtonGameObject.GetComponent<Collider>();
                _pauseCollider = PauseButtonGameObject.GetComponent<Collider>();
                _replayCollider = ReplayButtonGameObject.GetComponent<Collider>();
            }
        }
        else if (_type == ManagerType.ClickAction)
        {
            if (_linkCollider == null)
            {
                _linkCollider = LinkButtonGameObject.GetComponent<Collider>();
            }
        }
    }

    /// <summary>
    /// Unlike the colliders, the images are fetched again on every call.
    /// </summary>
    private void GetRawImages()
    {
        if (_type == ManagerType.Video)
        {
            _playImage = PlayButtonGameObject.GetComponent<RawImage>();
            _pauseImage = PauseButtonGameObject.GetComponent<RawImage>();
            _replayImage = ReplayButtonGameObject.GetComponent<RawImage>();
        }
        else if (_type == ManagerType.ClickAction)
        {
            _linkImage = LinkButtonGameObject.GetComponent<RawImage>();
        }
    }

    private void GetInputItems()
    {
        if (_type == ManagerType.Video)
        {
            _playInputItem = PlayButtonGameObject.GetComponent<InputItem>();
            _pauseInputItem = PauseButtonGameObject.GetComponent<InputItem>();
            _replayInputItem = ReplayButtonGameObject.GetComponent<InputItem>();
        }
        else if (_type == ManagerType.ClickAction)
        {
            _linkInputItem = LinkButtonGameObject.GetComponent<InputItem>();
        }
    }

    /// <summary>
    /// Deactivates all four buttons whatever the type.
    /// </summary>
    private void HideControls()
    {
        GUIHelper.Instance.HideGameObject(PauseButtonGameObject);
        GUIHelper.Instance.HideGameObject(PlayButtonGameObject);
        GUIHelper.Instance.HideGameObject(ReplayButtonGameObject);
        GUIHelper.Instance.HideGameObject(LinkButtonGameObject);
    }

    /// <summary>
    /// The link button gets its own enter and leave listeners, because it can be hovered separately
    /// from the background.
    /// </summary>
    private void ActivateOnEnterEvent()
    {
        if (this.InputItem != null)
        {
            this.InputItem.OnEnter.AddListener(() => { OnEnter(); });
        }

        if (_linkInputItem != null)
        {
            _linkInputItem.OnEnter.AddListener(() => { OnEnter(); });
        }
    }

    private void ActivateOnLeaveEvent()
    {
        if (this.InputItem != null)
        {
            this.InputItem.OnLeave.AddListener(() => { OnLeave(); });
        }

        if (_linkInputItem != null)
        {
            _linkInputItem.OnLeave.AddListener(() => { OnLeave(); });
        }
    }

    private void ActivateOnPlayEvent()
    {
        InputItem playInputItem = GetInputItem(PlayButtonGameObject);
        if (playInputItem != null)
        {
            playInputItem.OnClick.AddListener(() => { OnPlay(); });
        }
    }

    private void ActivateOnPauseEvent()
    {
        InputItem pauseInputItem = GetInputItem(PauseButtonGameObject);
        if (pauseInputItem != null)
        {
            pauseInputItem.OnClick.AddListener(() => { OnPause(); });
        }
    }

    private void ActivateOnReplayEvent()
    {
        InputItem replayInputItem = GetInputItem(ReplayButtonGameObject);
        if (replayInputItem != null)
        {
            replayInputItem.OnClick.AddListener(() => { OnReplay(); });
        }
    }

    private void ActivateOnOpenLinkEvent()
    {
        InputItem linkInputItem = GetInputItem(LinkButtonGameObject);
        if (linkInputItem != null)
        {
            // The link opens on press-down, not on click.
            linkInputItem.OnDown.AddListener(() => { OnOpenLink(); });
        }
    }

    /// <summary>
    /// Does nothing without a player. Otherwise it marks the video as playing and starts it.
    /// </summary>
    private void Play()
    {
        if (VideoPlayer != null)
        {
            _isPlaying = true;
            VideoPlayer.Play();

            // The buttons go off immediately, and a fade-out is also queued. _hidePlayControls
            // then stops the same hover from showing them again until the pointer leaves.
            HideControls();
            SetValuesToHideControls();
            _hidePlayControls = true;

            if (InputManager.Instance.GetInputMode() == InputManager.InputMode.VRLookMode)
            {
                _timer.Reset();
                _timer.Start();
            }
        }
    }

    /// <summary>
    /// Shows only the play button. The timer restarts, but Update's auto-hide needs _isPlaying, so
    /// it does not fire while paused.
    /// </summary>
    private void Pause()
    {
        if (VideoPlayer != null)
        {
            _isPlaying = false;
            VideoPlayer.Pause();

            GUIHelper.Instance.ShowGameObject(PlayButtonGameObject);
            GUIHelper.Instance.HideGameObject(PauseButtonGameObject);
            GUIHelper.Instance.HideGameObject(ReplayButtonGameObject);

            if (InputManager.Instance.GetInputMode() == InputManager.InputMode.VRLookMode)
            {
                _timer.Reset();
                _timer.Start();
            }
        }
    }

    /// <summary>
    /// Rewinds to 0, keeping the player in its current play or pause state.
    /// </summary>
    private void Replay()
    {
        if (VideoPlayer != null)
        {
            if (_isPlaying)
            {
                VideoPlayer.Seek(0d, PlayMachine.PlayState.Playing);
            }
            else
            {
                VideoPlayer.Seek(0d, PlayMachine.PlayState.Pausing);
            }

            // The component then treats the video as stopped and shows only the play button.
            _isPlaying = false;

            GUIHelper.Instance.ShowGameObject(PlayButtonGameObject);
            GUIHelper.Instance.HideGameObject(PauseButtonGameObject);
            GUIHelper.Instance.HideGameObject(ReplayButtonGameObject);

            if (InputManager.Instance.GetInputMode() == InputManager.InputMode.VRLookMode)
            {
                _timer.Reset();
                _timer.Start();
            }
        }
    }

    private void OpenLink()
    {
        Application.OpenURL(_link);
    }

    /// <summary>
    /// True only when all three video colliders exist and the first collider the current input ray
    /// hits is one of them. Any other collider in front gives false.
    /// </summary>
    private bool IsVideoColliderHit()
    {
        bool result = false;

        // The replay check uses Unity's object-to-bool conversion, which is false for null or
        // destroyed colliders.
        if (_playCollider != null && _pauseCollider != null && _replayCollider)
        {

            Ray ray = InputManager.Instance.GetCurrentRay();
            if (UnityEngine.Physics.Raycast(ray, out RaycastHit hit))
            {
                if (hit.collider == _playCollider || hit.collider == _pauseCollider || hit.collider == _replayCollider)
                {
                    result = true;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same test against the single link collider.
    /// </summary>
    private bool IsLinkColliderHit()
    {
        bool result = false;

        if (_linkCollider != null)
        {

            Ray ray = InputManager.Instance.GetCurrentRay();
            if (UnityEngine.Physics.Raycast(ray, out RaycastHit hit))
            {
                if (hit.collider == _linkCollider)
                {
                    result = true;
                }
            }
        }

        return result;
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Every button starts hidden, and the playing state comes from IsAutoplay. A Video manager
    /// that is not autoplaying fades in its play button at once.
    /// </summary>
    private void Start()
    {
        HideControls();

        _isPlaying = _isAutoplay;
        if (_type == ManagerType.Video)
        {
            if (!_isPlaying)
            {
                _isHideOrHiding = false;

                _animate = true;
                _animationValue = 0;
                _backgroundAnimationValue = 0;
                _animationStartColor = _hideColor;
                _animationEndColor = _showColor;
                _backgroundAnimationStartColor = _backgroundHideColor;
                _backgroundAnimationEndColor = _backgroundShowColor;
                _hideAfterAnimation = false;

                GUIHelper.Instance.ShowGameObject(PlayButtonGameObject);
                GUIHelper.Instance.HideGameObject(PauseButtonGameObject);
                GUIHelper.Instance.HideGameObject(ReplayButtonGameObject);
            }
        }
    }

    /// <summary>
    /// Advances any running fade, detects the end of a non-looping clip, and runs the VR look-mode
    /// auto-hide.
    /// </summary>
    private void Update()
    {
        if (_animate)
        {
            // Color.Lerp clamps its factor to [0, 1]. After about 20 steps of 0.05, the colour
            // equals the end colour exactly.
            _animationValue += _animationOffset;
            _backgroundAnimationValue += _animationOffset;
            Color color = Color.Lerp(_animationStartColor, _animationEndColor, _animationValue);
            Color backgroundColor = Color.Lerp(_backgroundAnimationStartColor, _backgroundAnimationEndColor, _backgroundAnimationValue);
            // Only the icon colour is checked for completion. The background uses the same step,
            // so it reaches its end on the same frame.
            if (color == _animationEndColor)
            {
                _animate = false;
                _animationValue = 0;
                _backgroundAnimationValue = 0;
                if (_hideAfterAnimation)
                {
                    HideControls();
                }
            }

            SetAnimationColor(color, backgroundColor);
        }

        //WORKAROUND to detect end of video in video playback with Play status
        if (VideoPlayer != null && _videoEnrichment != null && !_videoEnrichment.IsLoop && _videoEnrichment.Clip.SourceDuration > 0d && VideoPlayer.ActualPosition >= _videoEnrichment.Clip.SourceDuration)
        {
            // Example: for a clip whose SourceDuration is 10 and whose position reaches 10 or
            // more, _isPlaying is cleared first, so Replay seeks to 0 in the Pausing state and
            // shows the play button. A duration of 0 or less, or a looping clip, skips this.
            _isPlaying = false;

            this.SetAnimationColor(Colors.PressedIconColor, Colors.TransparentBGColor2);

            this.Replay();
        }

        if (InputManager.Instance.GetInputMode() == InputManager.InputMode.VRLookMode)
        {
            // Fires once the countdown passes 2000 ms during playback. Resetting the timer stops
            // it, so this runs once per countdown.
            if (_timer.ElapsedMilliseconds > 2000 && _isPlaying)
            {
                if (InputManager.Instance.GetInputMode() == InputManager.InputMode.VRLookMode)
                {
                    _timer.Reset();
                }
                // Uses the video colliders, so the controls stay up while the pointer is on a
                // video button.
                bool hide = !IsVideoColliderHit();

                if (hide && !_hidePlayControls && !_isHideOrHiding)
                {
                    SetValuesToHideControls();
                }

                // Set even when the controls were not hidden, so hover is ignored until the next
                // OnLeave.
                _hidePlayControls = true;
            }
        }
    }
}
