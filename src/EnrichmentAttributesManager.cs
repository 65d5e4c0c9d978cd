/*
 * Links a scene object to one enrichment record in the experience and keeps the two in sync.
 * InitFromEnrichment must run first. It stores the room and enrichment ids that the lazily fetched
 * Enrichment and EnrichmentPlayer use, places the object from the stored pose or a default one,
 * and wires it to a ContainerViewModel. A container builds its own view model and activates its
 * control panel. Any other enrichment borrows the view model from the manager on its parent object
 * and registers with it as the active child. Most properties read from and write to the enrichment
 * record, returning defaults and ignoring writes when it cannot be resolved, and background colour
 * and transparency edits go both to the container's RawImage and to the container record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EnrichmentAttributesManager : MonoBehaviour, IContainerChildEvent {
    /// <summary>
    /// Name of the inactive child object that InitFromEnrichment searches for and activates as a
    /// container's control panel.
    /// </summary>
    public const string EnrichmetnCtrlsName = "Ctrls_Enrichment";

    private EnrichmentPropsImpl _enrichment;
    private IEnrichmentPlayer _enrichmentPlayer;
    /// <summary>
    /// Set for containers (their own model) and for children of a container (the parent's model),
    /// and null otherwise; subclasses read it after the base initialisation.
    /// </summary>
    protected ContainerViewModel _containerViewModel; //ist relevant für den Orientation Marker
    private GameObject _MainCanvas;
    /// <summary>
    /// Minimized starts false and Visible starts true; InitFromEnrichment sets both from the
    /// record's VisibilityMode, and the flags live only on this component.
    /// </summary>
    private bool _flagMinimized = false;

    private GameObject _canvasObject;
    private Guid _enrichmentID = Guid.Empty;
    private Guid _roomID = Guid.Empty;
    protected Vector3 _minScale = Vector3.one;

    // temp minsize
    private Vector2 _minSize = Vector2.one;
    private bool _flagVisible = true;
    #region Properties
    public Guid EnrichmentID {
        get {
            return _enrichmentID;
        }
    }

    public Guid RoomID {
        get {
            return _roomID;
        }
        set {
            _roomID = value;
        }
    }

    /// <summary>
    /// The minimum only ever shrinks: each call keeps the smaller of the stored value and the
    /// current rect. For example, a stored (200,100) and a 150x300 rect give (150,100). Without a
    /// RectTransform the stored value comes back unchanged.
    /// </summary>
    public Vector2 GetMinRectSize() {
        RectTransform currentRect = gameObject.GetComponent<RectTransform>();
        if(currentRect != null) {
            _minSize.x = Math.Min(_minSize.x, currentRect.rect.width);
            _minSize.y = Math.Min(_minSize.y, currentRect.rect.height);
        }

        return _minSize;
    }

    /// <summary>
    /// Runs every frame, but only containers refresh their view model; it does nothing while the
    /// enrichment cannot be resolved.
    /// </summary>
    private void Update() {
        if(Enrichment != null && Enrichment.Type == MediaType.EnrichmentContainer) {
            if(_containerViewModel != null) {
                _containerViewModel.UpdateContainerViewModel();
            }
        }
    }

    /// <summary>
    /// Returns null when GUIHelper finds no parent or the parent carries no manager.
    /// </summary>
    private EnrichmentAttributesManager GetContainerAttributesManagerByChild(GameObject gameObject) {
        EnrichmentAttributesManager containerAttributesManager = null;
        GameObject parentGameObject = GUIHelper.Instance.GetParentFromGameObject(gameObject);
        if(parentGameObject != null) {
            containerAttributesManager = parentGameObject.GetComponent<EnrichmentAttributesManager>();
        }
        return containerAttributesManager;
    }
    #endregion

    #region Methods
    public virtual void InitFromEnrichment(Guid roomID, Guid EnrichmentID) {
        // Captures the minimum size from the rect before any stored pose or scale is applied.
        InitComponents();
        // RoomID has to be set before SetStateMachineToEnrichmentPlayer, which looks up the room's
        // player by it.
        RoomID = roomID;
        _enrichmentID = EnrichmentID;

        if(Enrichment != null) {
            if(Enrichment.Type == MediaType.EnrichmentContainer) {
                // A container owns its view model; children created later obtain it through
                // GetContainerViewModel.
                _containerViewModel = new ContainerViewModel(gameObject, _enrichmentID);
                // The control panel starts inactive, so the search must include inactive objects.
                EnrichmentControl enrichmentControls = GUIHelper.Instance.FindInactiveObject(gameObject, EnrichmetnCtrlsName, false).GetComponent<EnrichmentControl>();

                enrichmentControls.SetActive(true);
                enrichmentControls.ContainerViewModel = _containerViewModel;
            }
            else {
                //Register this enrichment to the container manager as a child
                SetStateMachineToEnrichmentPlayer(EnrichmentPlayer);
                // The parent's view model is shared, so child and container work on the same
                // model.
                EnrichmentAttributesManager containerAttributesManager = GetContainerAttributesManagerByChild(gameObject);
                if(containerAttributesManager != null) {
                    _containerViewModel = containerAttributesManager.GetContainerViewModel();
                }

                // Without a container parent the child is registered nowhere and keeps a null view
                // model.
                if (_containerViewModel != null) {
                    _containerViewModel.SetAttributesManagerForChild(containerAttributesManager);
                    _containerViewModel.AddContainerChild(gameObject, this);
                    _containerViewModel.ActiveChild = this;
                }
            }
            // Comparing with true uses Unity's object-to-bool conversion, so this means "has a
            // RectTransform"; objects without one keep their pose untouched.
            if (gameObject.GetComponent<RectTransform>() == true) {
                // A non-zero stored position means a saved pose, which is restored, and room
                // connectors always restore, even at the origin. Otherwise a default pose is built
                // and written back, so the next load takes this branch.
                if (Enrichment.Position != Vector3.zero || Enrichment.Type == MediaType.RoomConnector) {
                    if (Enrichment.Type == MediaType.EnrichmentContainer)  // Container muss besonders behandelt werden, da er in die Szene eingebettet ist
                    {
                        // Containers use a world-space pose, other enrichments a pose local to
                        // their parent.
                        gameObject.transform.position = Enrichment.Position;
                        gameObject.transform.rotation = Enrichment.Orientation;  // so kann man die "Ausrichtung" im Raum falsch verstehen
                        if (_containerViewModel != null) {
                            // The cast holds because the type test above selected containers.
                            _containerViewModel.SetRotateValues(((ContainerEnrichment)Enrichment).ChildRotationAngle, string.Empty);
                        }
                    }
                    else {
                        gameObject.transform.localPosition = Enrichment.Position;
                        gameObject.transform.localRotation = Enrichment.Orientation;
                    }
                    gameObject.transform.localScale = Enrichment.Scale;
                }
                else {
                    if (Enrichment.Type == MediaType.EnrichmentContainer) {
                        // Default container pose: the controller's room-edit position is raised by
                        // 300 units, projected onto the sphere of radius ContainerDistance around
                        // the origin, and turned so its forward axis points outward. With the
                        // controller near the origin the raise dominates, so the container lands
                        // almost straight overhead.
                        Matrix4x4 controlMatrix = Singleton<ControllerManager>.Instance.GetRoomEditControlMatrix();
                        Vector3 controlPosition = SteamVR_Utils.GetPosition(controlMatrix);

                        Vector3 tempMove = new Vector3(0, 300);
                        Vector3 calcPosition = controlPosition + tempMove;
                        calcPosition = calcPosition.normalized * Experience.ContainerDistance; // x Meter entfernt
                        Quaternion tempOrientation = Quaternion.LookRotation(calcPosition);

                        gameObject.transform.position = calcPosition;  // so kann man die "Ausrichtung" im Raum falsch verstehen
                        gameObject.transform.rotation = tempOrientation;  // so kann man die "Ausrichtung" im Raum falsch verstehen
                        // This tiny scale becomes the stored scale only when none was saved (see
                        // below).
                        gameObject.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);

                        // Writes the computed pose back into the record so it is persisted.
                        Enrichment.Position = gameObject.transform.position;
                        Enrichment.Orientation = gameObject.transform.rotation;
                        if (_containerViewModel != null) {
                            _containerViewModel.SetRotateValues(((ContainerEnrichment)Enrichment).ChildRotationAngle , string.Empty);
                        }
                    }
                    else {
                        // Non-container default is the parent's origin; the current local rotation
                        // is kept and stored.
                        gameObject.transform.localPosition = new Vector3(0, 0, 0);
                        Enrichment.Position = gameObject.transform.localPosition;
                        Enrichment.Orientation = gameObject.transform.localRotation;
                    }
                    // A zero stored scale means none was saved, so the current local scale is
                    // taken over.
                    if (Enrichment.Scale == Vector3.zero) {
                        Enrichment.Scale = gameObject.transform.localScale;
                    }
                }
            }
            // Only enrichments with graphical properties carry the off-screen marker and auto-hide
            // settings.
            if(Enrichment is IGraphicalProps) {
                IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                OffScreenMarker = graphicalProp.OffscreenMarkerEnabled;
                AutoHide = graphicalProp.AutoHideOffscreen;
            }

            // InVisible maps to invisible and minimized, Visible to shown and expanded (the second
            // InVisible test below is not reached); other modes leave the flags unchanged.
            if (Enrichment.VisibilityMode == VisibilityMode.InVisible) {
                Visible = false;
                Minimized = true;
            }
            else if (Enrichment.VisibilityMode == VisibilityMode.Visible) {
                Visible = true;
                Minimized = false;
            }
            else if (Enrichment.VisibilityMode == VisibilityMode.InVisible) {
                Visible = true;
                Minimized = true;
            }
            SecondsForAutoShow = Enrichment.PopupDelay;

            // The room's stored z angle lies in [0, 360), so subtracting 360 maps it into [-360,
            // 0); for example, 90 becomes -270. It is passed as an explicit rotation, which skips
            // the percentage conversion, and a z of 0 needs no call.
            if(_enrichment.Type == MediaType.OrientationMarker) {
                RoomEnrichment enrichment = Singleton<Experience>.Instance.GetEnrichment(_roomID) as RoomEnrichment;
                if(enrichment != null) {
                    if(enrichment.Orientation.eulerAngles.z != 0) {
                        float pValue = enrichment.Orientation.eulerAngles.z - 360;
                        OnBackgroundRotationValueChangedClicked(float.NaN, pValue);
                    }
                }
            }
        }
        // Runs even when the enrichment wasn't found; UpdateSize then does nothing.
        UpdateSize();
    }

    public ContainerViewModel GetContainerViewModel() {
        return _containerViewModel;
    }

    /// <summary>
    /// Subclasses supply the object whose size fills in an unset enrichment width and height.
    /// </summary>
    protected void SetCanvas(GameObject canvasObject) {
        _canvasObject = canvasObject;
        UpdateSize();
    }

    /// <summary>
    /// Only containers persist their pose, in world space, matching how InitFromEnrichment restores
    /// them.
    /// </summary>
    public void UpdatePosition() {
        if(Enrichment != null) {
            if(Enrichment.Type == MediaType.EnrichmentContainer) {
                Enrichment.Orientation = transform.rotation;
                Enrichment.Position = transform.position;
            }
        }
    }

    /// <summary>
    /// Width and height are filled in only when both are zero or negative, so a saved size is never
    /// overwritten. A RectTransform supplies its rect size; otherwise a Renderer supplies its
    /// world-space bounds. The container background is refreshed whenever canvas and enrichment
    /// exist.
    /// </summary>
    public void UpdateSize() {
        if(_canvasObject != null && Enrichment != null) {
            if(Enrichment.Width <= 0 && Enrichment.Height <= 0) {
                if(_canvasObject.GetComponent<RectTransform>()) {
                    Enrichment.Width = _canvasObject.GetComponent<RectTransform>().rect.width;
                    Enrichment.Height = _canvasObject.GetComponent<RectTransform>().rect.height;
                }
                else if(_canvasObject.GetComponent<Renderer>()) {
                    Renderer renderer = _canvasObject.GetComponent<Renderer>();
                    Enrichment.Width = renderer.bounds.size.x;
                    Enrichment.Height = renderer.bounds.size.y;
                }
            }
            if(_containerViewModel != null) {
                _containerViewModel.UpdateBackground();
            }
        }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Black for enrichments without graphical properties. The setter changes only RGB and keeps
    /// the stored alpha, which Transparency owns.
    /// </summary>
    public Color Color {
        get {
            Color color = Color.black;
            if(Enrichment != null) {
                if(Enrichment is IGraphicalProps) {
                    IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                    color = graphicalProp.BackgroundColor;
                }
            }

            return color;
        }
        set {
            if(Enrichment != null) {
                if(Enrichment is IGraphicalProps) {
                    IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                    graphicalProp.BackgroundColor = new Vector4(value.r, value.g, value.b, graphicalProp.BackgroundColor.a);
                }
            }
        }
    }

    /// <summary>
    /// Parsing follows double.TryParse with the current culture; unparsable text is logged and the
    /// stored value stays as it was.
    /// </summary>
    public void SetStartMarkerPosition(string startMarkerPosition) {
        double dStartMarkerPosition = 0;
        if(double.TryParse(startMarkerPosition, out dStartMarkerPosition)) {
            StartMarkerPosition = dStartMarkerPosition;
        }
        else {
            Debug.Log("ungültige Startzeit");
        }
    }

    /// <summary>
    /// Reads 0 when the enrichment can't be resolved; the private setter is reached only through
    /// SetStartMarkerPosition.
    /// </summary>
    public double StartMarkerPosition {
        get {
            double startMarkerPosition = 0;
            if(Enrichment != null) {
                startMarkerPosition = Enrichment.StartMarkerPosition;
            }
            return startMarkerPosition;
        }
        private set {
            if(Enrichment != null) {
                Enrichment.StartMarkerPosition = value;
            }
        }
    }

    /// <summary>
    /// The end must be strictly later than the current start: with a start of 5, an end of 5 is
    /// rejected and 5.5 accepted.
    /// </summary>
    public void SetEndMarkerPosition(string endMarkerPosition) {
        double dEndMarkerPosition = 0;
        if (double.TryParse(endMarkerPosition, out dEndMarkerPosition)) {
            if (dEndMarkerPosition > StartMarkerPosition) {
                EndMarkerPosition = dEndMarkerPosition;
            }
            else {
                Debug.Log("Endzeit kleiner als Startzeit");
            }
        }
        else {
            Debug.Log("ungültige Endzeit");
        }
    }

    public double EndMarkerPosition {
        get {
            double endMarkerPosition = 0;
            if(Enrichment != null) {
                endMarkerPosition = Enrichment.EndMarkerPosition;
            }
            return endMarkerPosition;
        }
        private set {
            if(Enrichment != null) {
                Enrichment.EndMarkerPosition = value;
            }
        }
    }

    /// <summary>
    /// Same parsing rules as SetStartMarkerPosition; any parsable value is stored.
    /// </summary>
    public void SetArrangerStartOffset(string arrangerStartOffset) {
        double dArrangerStartOffset = 0;
        if (double.TryParse(arrangerStartOffset, out dArrangerStartOffset)) {
            ArrangerStartOffset = dArrangerStartOffset;
        }
        else {
            Debug.Log("ungültige Startzeit");
        }
    }

    public double ArrangerStartOffset {
        get {
            double arrangerStartOffset = 0;
            if (Enrichment != null) {
                arrangerStartOffset = Enrichment.ArrangerStartOffset;
            }
            return arrangerStartOffset;
        }
        private set {
            if (Enrichment != null) {
                Enrichment.ArrangerStartOffset = value;
            }
        }
    }

    /// <summary>
    /// Alpha of the background colour; setting it keeps RGB, so Color and Transparency can be
    /// edited independently.
    /// </summary>
    public float Transparency {
        get {
            float transparency = 0;
            if(Enrichment != null) {
                if(Enrichment is IGraphicalProps) {
                    IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                    transparency = graphicalProp.BackgroundColor.a;
                }
            }
            return transparency;
        }
        set {
            if(Enrichment != null) {
                if(Enrichment is IGraphicalProps) {
                    IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                    graphicalProp.BackgroundColor = new Vector4(graphicalProp.BackgroundColor.r, graphicalProp.BackgroundColor.g, graphicalProp.BackgroundColor.b, value);
                }
            }
        }
    }

    public void SwitchMinimized() {
        Minimized = !Minimized;
    }

    /// <summary>
    /// Setting Minimized or Visible stores the flag and then calls SetVisibilityMode.
    /// </summary>
    public bool Minimized {
        get {
            return _flagMinimized;
        }
        set {
            _flagMinimized = value;
            SetVisibilityMode();
        }
    }

    public void SwitchVisible() {
        Visible = !Visible;
    }

    public bool Visible {
        get {
            return _flagVisible;
        }
        set {
            _flagVisible = value;
            SetVisibilityMode();
        }
    }

    public void SwitchOffScreenMarker() {
        OffScreenMarker = !OffScreenMarker;
    }

    /// <summary>
    /// Reads false and ignores writes for enrichments without graphical properties; AutoHide
    /// behaves the same way.
    /// </summary>
    public bool OffScreenMarker {
        get {
            bool offScreenMarker = false;
            if (Enrichment != null) {
                if (Enrichment is IGraphicalProps) {
                    IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                    offScreenMarker = graphicalProp.OffscreenMarkerEnabled;
                }
            }
            return offScreenMarker;
        }
        set {
            if (Enrichment != null) {
                if (Enrichment is IGraphicalProps) {
                    IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                    graphicalProp.OffscreenMarkerEnabled = value;
                }
            }
        }
    }

    public void SwitchAutoHide() {
        AutoHide = !AutoHide;
    }

    public bool AutoHide {
        get {
            bool autoHide = false;
            if (Enrichment != null) {
                if (Enrichment is IGraphicalProps) {
                    IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                    autoHide = graphicalProp.AutoHideOffscreen;
                }
            }
            return autoHide;
        }
        set {
            if (Enrichment != null) {
                if (Enrichment is IGraphicalProps) {
                    IGraphicalProps graphicalProp = Enrichment as IGraphicalProps;
                    graphicalProp.AutoHideOffscreen = value;
                }
            }
        }
    }

    /// <summary>
    /// Forwards to the view model with a null argument; does nothing outside a container.
    /// </summary>
    public void SwitchScale() {
        if (_containerViewModel != null) {
            _containerViewModel.SwitchScale(null);
        }
    }

    public double SecondsForAutoShow {
        get {
            double popupDelay = 0;
            if(Enrichment != null) {
                popupDelay = Enrichment.PopupDelay;
            }
            return popupDelay;
        }
        set {
            if(Enrichment != null) {
                Enrichment.PopupDelay = value;
            }
        }
    }

    /// <summary>
    /// Resolved from the experience by _enrichmentID on first use and cached; a failed lookup, or a
    /// record that isn't an EnrichmentPropsImpl, gives null and is retried on the next access.
    /// </summary>
    public EnrichmentPropsImpl Enrichment {
        get {
            if(_enrichment == null) {
                _enrichment = Singleton<Experience>.Instance.GetEnrichment(_enrichmentID) as EnrichmentPropsImpl;
            }
            return _enrichment;
        }
    }

    /// <summary>
    /// Cached the same way as Enrichment.
    /// </summary>
    public IEnrichmentPlayer EnrichmentPlayer {
        get {
            if(_enrichmentPlayer == null) {
                _enrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_enrichmentID);
            }
            return _enrichmentPlayer;
        }
    }
    #endregion

    #region Events
    public virtual void OnChangeMediaClicked() {
    }

    public virtual void OnStartMarkerPositionClicked(string position) {
        SetStartMarkerPosition(position);
    }

    public virtual void OnEndMarkerPositionClicked(string position) {
        SetEndMarkerPosition(position);
    }

    public virtual void OnArrangerStartOffsetClicked(string position) {
        SetArrangerStartOffset(position);
    }

    public virtual void OnPlayClicked() {
    }

    public virtual void OnPauseClicked() {
    }

    public virtual void OnShowPlayCtrlsClicked() {
    }

    public virtual void OnAutoplayClicked() {
    }

    public virtual void OnVolumeChangedClicked(float value) {
    }

    public virtual void OnColorChangedClicked(Color value) {
    }

    /// <summary>
    /// Pass either a slider percentage alone or an explicit rotation. A rotation wins when both are
    /// given, and neither means 0. A percentage p maps to 180 - 3.6p degrees: 0 gives 180, 25 gives
    /// 90, 50 gives 0 and 100 gives -180.
    /// </summary>
    public virtual void OnBackgroundRotationValueChangedClicked(float percentageValue = float.NaN, float rotationValue = float.NaN) {
        List<GameObject> activeSpheres = EditSceneManager.Instance.GetActiveSphere();
        foreach (GameObject sphere in activeSpheres) {
            // Nothing happens for a sphere if the room id doesn't resolve to a RoomEnrichment.
            RoomEnrichment room = Singleton<Experience>.Instance.GetEnrichment(_roomID) as RoomEnrichment;
            if (room != null) {

                if (!float.IsNaN(percentageValue) && float.IsNaN(rotationValue)) {
                    rotationValue = (-1) * ((percentageValue * 360 / 100) - 180);
                } else if (float.IsNaN(rotationValue)) {
                    rotationValue = 0;
                }

                Quaternion rRotation = Quaternion.Euler(room.Orientation.eulerAngles.x, room.Orientation.eulerAngles.y, rotationValue);
                // LookAt resets the sphere's rotation before the relative Rotate, so repeated
                // calls don't add up; the rotation axis is this object's world position.
                sphere.transform.LookAt(new Vector3(0, 0, Experience.ContainerDistance));              
                sphere.transform.Rotate(gameObject.transform.position, rRotation.eulerAngles.z);
                // Keeps the room's x and y angles and replaces z, which InitFromEnrichment reads
                // back for orientation markers.
                room.Orientation = rRotation;              
            }
        }
    }

    /// <summary>
    /// The picked colour gets the container's stored transparency as its alpha; see
    /// UpdateBackgroundColor.
    /// </summary>
    public virtual void OnContainerBackgroundColorChangedClicked(Color newColor) {
        if(_containerViewModel != null && _containerViewModel.BackgroundGameObject != null) {
            GameObject backgroundGameObject = _containerViewModel.BackgroundGameObject;
            RawImage backgroundRawImage = backgroundGameObject.GetComponent<RawImage>();
            if(backgroundRawImage != null) {
                backgroundRawImage.color = UpdateBackgroundColor(newColor);
            }
        }
    }

    /// <summary>
    /// Keeps the image's current RGB and replaces only its alpha.
    /// </summary>
    public virtual void OnContainerBackgroundTransparentValueChangedClicked(float value) {
        if (_containerViewModel != null && _containerViewModel.BackgroundGameObject != null) {
            GameObject backgroundGameObject = _containerViewModel.BackgroundGameObject;
            RawImage backgroundRawImage = backgroundGameObject.GetComponent<RawImage>();
            if (backgroundRawImage != null) {
                backgroundRawImage.color = UpdateBackgroundTransparency(value, backgroundRawImage.color);
            }
        }
    }

    public virtual void OnTransparentValueChangedClicked(float value) {
    }

    /// <summary>
    /// Divides 7.5 by a factor chosen from the runtime subclass, using Unity's object-to-bool test
    /// on each cast. Pictures and videos get (0.5, 7.5, 0.5), room connectors (1, 1, 1), and text
    /// and other types (7.5, 7.5, 7.5).
    /// </summary>
    public Vector3 GetMinScale() {
        Vector3 minScale = new Vector3(7.5f, 7.5f, 7.5f);
        Vector3 scaleFactor;
        if (this as PictureEnrichmentAttributesManager) { scaleFactor = new Vector3(15.0f, 1.0f, 15.0f); }
        else if (this as VideoEnrichmentAttributesManager) { scaleFactor = new Vector3(15.0f, 1.0f, 15.0f); }
        else if (this as TextEnrichmentAttributesManager) { scaleFactor = new Vector3(1f, 1f, 1f); }
        else if (this as RoomConnectorEnrichmentAttributesManager) { scaleFactor = minScale; }
        else { scaleFactor = new Vector3(1f, 1f, 1f); }
        minScale.x = minScale.x / scaleFactor.x;
        minScale.y = minScale.y / scaleFactor.y;
        minScale.z = minScale.z / scaleFactor.z;
        return minScale;
    }

    /// <summary>
    /// Does nothing if RoomID doesn't resolve to an IRoom player or the given player is null.
    /// </summary>
    protected void SetStateMachineToEnrichmentPlayer(IEnrichmentPlayer enrichmentPlayer) {
        IRoom room = Singleton<Experience>.Instance.GetEnrichmentPlayer(RoomID) as IRoom;
        if(room != null && enrichmentPlayer != null) {
            var stateMachine = room.StateMachine;
            enrichmentPlayer.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Scaling goes through the container view model; outside a container the request is dropped.
    /// </summary>
    protected void SetScale(Vector3 newScale, bool IgnoreAspectRatio = false) {
        if (_containerViewModel != null) {
            _containerViewModel.SetScale(newScale, IgnoreAspectRatio);
        }
    }

    /// <summary>
    /// Hides the main canvas, found once by tag and cached, while the file browser is open; the
    /// OnCancel registered here shows it again.
    /// </summary>
    protected void OpenFileDialogue(UnityEngine.Events.UnityAction<List<VRMediaItem>> OnSubmit, FileManager.FileBrowserFilter filterTyp) {

        if (_MainCanvas == null) {
            _MainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
        }
        if (_MainCanvas) {
            _MainCanvas.SetActive(false);
        }
        FileManager.Instance.ShowFileBrowser(gameObject, OnSubmit, OnCancel, FileManager.FileBrowserType.LOAD, filterTyp, true, false);
    }

    /// <summary>
    /// Restores what OpenFileDialogue hid; does nothing if the main canvas was never found.
    /// </summary>
    protected void ShowController() {
        if (_MainCanvas) {
            _MainCanvas.SetActive(true);
            ControllerManager.Instance.Show();
        }
    }

    /// <summary>
    /// Callers check that the view model is non-null. The new alpha goes into both the container's
    /// transparency and its colour. If the container record isn't found, the colour is returned
    /// unchanged, alpha included.
    /// </summary>
    protected Color UpdateBackgroundTransparency(float newTransparency, Color baseColor) {
        ContainerEnrichment container = Singleton<Experience>.Instance.GetEnrichment(_containerViewModel.ContainerID) as ContainerEnrichment;
        if (container != null) {
            baseColor.a = newTransparency;
            container.BackgroundTransparency = baseColor.a;
            container.BackgroundColor = baseColor;
        }
        return baseColor;
    }

    /// <summary>
    /// The picked colour's own alpha is replaced by the container's stored transparency, so colour
    /// changes never alter transparency.
    /// </summary>
    protected Color UpdateBackgroundColor(Color newColor) {
        ContainerEnrichment container = Singleton<Experience>.Instance.GetEnrichment(_containerViewModel.ContainerID) as ContainerEnrichment;
        if (container != null) {

            newColor.a = container.BackgroundTransparency;
            container.BackgroundColor = newColor;
        }
        return newColor;
    }
    #endregion

    /// <summary>
    /// Cancelling while the enrichment has no media path removes it entirely. Its player leaves the
    /// room's state machine, the enrichment and its container leave the experience, and the object
    /// two levels up is destroyed along with any object named after the id plus "_Player". An
    /// enrichment that already has media is kept.
    /// </summary>
    private void OnCancel() {
        ShowController();
        IMediaLoaderProps EnrichmentMediaLoader = Enrichment as IMediaLoaderProps;
        if (string.IsNullOrEmpty(EnrichmentMediaLoader.MediaPath)) {
            Player_Room pRoom = Singleton<Experience>.Instance.GetEnrichmentPlayer(RoomID) as Player_Room;
            if (pRoom != null) {
                Player_Enrichment pEnrichment = Singleton<Experience>.Instance.GetEnrichmentPlayer(EnrichmentID) as Player_Enrichment;

                if (pEnrichment != null && pEnrichment.GetPlayMachine() != null) {
                    pRoom.StateMachine.RemovePlayer(pEnrichment.GetPlayMachine());
                }
            }
            Singleton<Experience>.Instance.RemoveEnrichment(RoomID, EnrichmentID);
            Singleton<Experience>.Instance.RemoveEnrichment(RoomID, _containerViewModel.ContainerID);
            Destroy(transform.parent.transform.parent.gameObject);
            GameObject oPlayer = GameObject.Find(_enrichmentID.ToString() + "_Player");
            if (oPlayer != null) {
                Destroy(oPlayer);
            }
        }
    }

    private void SetVisibilityMode() {
    }

    /// <summary>
    /// Minimum size is half the current rect, at least 1 per axis: 400x200 gives (200,100) and 1x1
    /// gives (1,1). GetMinRectSize can only lower it afterwards.
    /// </summary>
    private void InitComponents() {
        RectTransform currentRect = gameObject.GetComponent<RectTransform>();
        if(currentRect != null) {
            _minSize.x = Mathf.Max(1.0f, currentRect.rect.width / 2);
            _minSize.y = Mathf.Max(1.0f, currentRect.rect.height / 2);
        }
    }
}
