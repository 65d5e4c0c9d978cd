/*
 * Builds a curved strip of video preview thumbnails around the world origin, keeps it updated
 * every frame, and lets the user trim the background media with two draggable sliders. Init
 * resolves the room by id and hands its background media file to MediaFile, whose setter rebuilds
 * every preview object through InitComponents. Each preview slot i shares index i across the
 * sphere, camera, render texture, image, progress-fill and slider-background lists. Update feeds
 * frames into the spheres and draws playback progress and the trimmed-out regions. Drag handlers
 * map the pointer ray's angle on the arc to a source-time seek and write it back as start or end
 * markers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VideoTimeLine : MonoBehaviour
{
    /// <summary>
    /// Room id used to look up the room props and player lazily; Guid.Empty disables every lookup.
    /// </summary>
    private Guid _enrichmentId = Guid.Empty;
    private IRoomProps _enrichment;
    private IRoom _enrichmentPlayer;
    private IEnrichmentProps _backgroundEnrichment;

    private VRMediaFile _mediaFile;

    /// <summary>
    /// Preview sphere i is placed at (10000 + 50*i, 0, 0), so the spheres sit apart from each other
    /// and from the timeline.
    /// </summary>
    private Vector3 _previewSphereOffset = new Vector3(10000,0,0);
    private Vector3 _previewSphereDelta = new Vector3(50, 0, 0);
    /// <summary>
    /// Total arc angle the preview images span, in radians (about 90 degrees); GetSeekFromRay uses
    /// the same value, so the image layout and drag mapping stay in step.
    /// </summary>
    private double _totalAngle = 1.5707963146269321;
    private int _previewImageCount = 10;
    /// <summary>
    /// Changing the count rebuilds all preview objects immediately, and any trim mode reverts to
    /// Play because InitComponents ends with DeActivateTrimMode.
    /// </summary>
    public int PreviewImageCount
    {
        get { return _previewImageCount; }
        set
        {
            _previewImageCount = value;
            InitComponents();
        }
    }

    /// <summary>
    /// Parallel per-slot lists filled together in InitComponents and emptied together in CleanUp.
    /// </summary>
    private List<GameObject> _previewSpheres = new List<GameObject>();
    private List<GameObject> _previewSpheresCameras = new List<GameObject>();
    private List<GameObject> _previewImages = new List<GameObject>();
    private List<GameObject> _previewImagesProgressFill = new List<GameObject>();
    private List<RenderTexture> _renderTextures = new List<RenderTexture>();
    private List<GameObject> _sliderBackgroundImages = new List<GameObject>();

    /// <summary>
    /// Set once the trim sliders have been scaled, so later rebuilds do not keep multiplying their
    /// scale.
    /// </summary>
    private bool _sliderRescaled;

    private GameObject _leftSlider;
    private GameObject _rightSlider;

    protected double _currentPosition;
    protected double _mediaLength;
    protected double _seekStartPosition = -1;
    protected double _seekToPosition = -1;

    /// <summary>
    /// Clears the three cached lookups first, so the properties below refetch them for the new room
    /// id.
    /// </summary>
    public void Init(Guid RoomId)
    {
        _enrichmentPlayer = null;
        _enrichment = null;
        _backgroundEnrichment = null;
        _enrichmentId = RoomId;
        // Enrichment resolves lazily here from the new id; if the room has no background media
        // player, MediaFile stays as it was and nothing is rebuilt.
        var mediaPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(Enrichment.BackgroundMediaID);
        if (mediaPlayer != null)
        {
            MediaFile = mediaPlayer.MediaFile;
        }
    }

    /// <summary>
    /// Setting a value (including null) always runs InitComponents, which tears down and recreates
    /// the preview objects.
    /// </summary>
    private VRMediaFile MediaFile
    {
        get
        {
            return _mediaFile;
        }
        set
        {
            _mediaFile = value;
            InitComponents();
        }
    }

    /// <summary>
    /// Cached once found; if the lookup is not an IRoomProps the cast yields null and the lookup is
    /// retried on the next access.
    /// </summary>
    private IRoomProps Enrichment
    {
        get
        {
            if (_enrichment == null && _enrichmentId != Guid.Empty)
                _enrichment = Singleton<Experience>.Instance.GetEnrichment(_enrichmentId) as IRoomProps;
            return _enrichment;
        }
    }

    public IRoom EnrichmentPlayer
    {
        get
        {
            if (_enrichmentPlayer == null && _enrichmentId != Guid.Empty)
                _enrichmentPlayer = Singleton<Experience>.Instance.GetEnrichmentPlayer(_enrichmentId) as IRoom;

            return _enrichmentPlayer;
        }
    }

    public enum eTimelineMode { Play, Trim, PerformTrim};

    /// <summary>
    /// Depends on Enrichment, so it stays null until the room resolves and has a non-empty
    /// background media id. CleanUp clears this cache.
    /// </summary>
    private IEnrichmentProps BackgroundEnrichment
    {
        get
        {
            if (_backgroundEnrichment == null && Enrichment != null && Enrichment.BackgroundMediaID != Guid.Empty)
                _backgroundEnrichment = Singleton<Experience>.Instance.GetEnrichment(Enrichment.BackgroundMediaID);
            return _backgroundEnrichment;
        }
    }

    private eTimelineMode _timelineMode;
    /// <summary>
    /// PerformTrim is set while a slider is dragged and makes Update stop redrawing the progress
    /// fills; Trim and Play let them update.
    /// </summary>
    public eTimelineMode TimelineMode
    {
        get { return _timelineMode; }
        private set { _timelineMode = value; }
    }

    private void OnDragEnd()
    {
        // When dragging ends a Seek will be triggered because trim markers changed. 
        // When we drag the start marker we do not want to have a preview, because then the seek will occure while dragging.
        // So we seek to 0 at dragend to set the seek marker in a proper position. THIS MUST BE DONE FIRST. REshuffling will result in a bad seek position marker.
        if (BackgroundEnrichment != null && EnrichmentPlayer != null)
        {
            EnrichmentPlayer.Seek(0 , PlayMachine.PlayState.Undefined);
        }

        // Returning to Trim lets Update resume the progress fills, which PerformTrim froze during
        // the drag.
        TimelineMode = eTimelineMode.Trim;
    }

    /// <summary>
    /// Drag-move handler for the start slider, registered in ActivateTrimMode.
    /// </summary>
    private void OnLeftDrag()
    {
        if (TimelineMode != eTimelineMode.PerformTrim)
        {
            TimelineMode = eTimelineMode.PerformTrim;
        }

        var seek = DoDrag( _leftSlider);

        // NaN means nothing to map against and -1 means the ray fell outside the arc; the
        // enrichment then decides whether the new start is allowed.
        if (!double.IsNaN(seek) && seek >= 0 && BackgroundEnrichment.IsStartMarkerPlacementValid(seek))
        {
            BackgroundEnrichment.StartMarkerPosition = seek;

            // Player positions count from the start marker (SeekClick subtracts it, Update adds it
            // back), so 0 is the new start.
            EnrichmentPlayer.Seek(0, PlayMachine.PlayState.Undefined);

            if (_leftSlider != null)
            {
                // DoDrag already moved the slider to the raw seek; this places it on the marker
                // value actually stored.
                FitSliderToSeek(_leftSlider, BackgroundEnrichment.StartMarkerPosition);
            }
        }
    }

    private void OnRightDrag()
    {
        if (TimelineMode != eTimelineMode.PerformTrim)
        {
            TimelineMode = eTimelineMode.PerformTrim;
        }

        var seek = DoDrag(_rightSlider);

        if (!double.IsNaN(seek) && seek >= 0 && BackgroundEnrichment.IsEndMarkerPlacementValid(seek))
        {
            BackgroundEnrichment.EndMarkerPosition = seek;

            // Seeks to the new end expressed relative to the start marker, e.g. start 20 and end
            // 75 seeks to 55.
            EnrichmentPlayer.Seek(seek - BackgroundEnrichment.StartMarkerPosition, PlayMachine.PlayState.Undefined);

            if (_rightSlider != null)
            {
                FitSliderToSeek(_rightSlider, BackgroundEnrichment.EndMarkerPosition);
            }
        }
    }

    /// <summary>
    /// Converts the current input ray to a source-time seek and moves the slider there when it lies
    /// on the arc; the caller validates and stores it.
    /// </summary>
    private double DoDrag(GameObject slider)
    {
        if (_previewImages.Count == 0 || BackgroundEnrichment.SourceDuration == 0)
        {
            return Double.NaN;
        }

        var ray = Singleton<InputManager>.Instance.GetCurrentRay();

        var seek = GetSeekFromRay(ray);

        if (seek >= 0)
        {
            FitSliderToSeek(slider, seek);
        }
        return seek;
    }

    /// <summary>
    /// Destroys everything InitComponents created; safe to call when the lists are already empty.
    /// </summary>
    private void CleanUp()
    {
        foreach (var sphere in _previewSpheres)
        {
            Destroy(sphere);
        }
        _previewSpheres.Clear();

        foreach (var camera in _previewSpheresCameras)
        {
            Destroy(camera);
        }
        _previewSpheresCameras.Clear();

        foreach (var img in _previewImages)
        {
            // Each preview image carries its own material copy made in InitComponents, so it is
            // destroyed separately from the image.
            GameObject canvas = Singleton<GUIHelper>.Instance.FindInactiveObject(img, "TimeLineImage_Canvas", false);
            if (canvas != null)
                Destroy(canvas.GetComponent<RawImage>().material);
            Destroy(img);
        }
        _previewImages.Clear();

        foreach (var img in _sliderBackgroundImages)
        {
            Destroy(img);
        }
        _sliderBackgroundImages.Clear();

        foreach (var texture in _renderTextures)
        {
            texture.Release();
            Destroy(texture);
        }
        _renderTextures.Clear();
        // The fill entries were looked up from the preview images destroyed above, so this list is
        // only cleared.
        _previewImagesProgressFill.Clear();

        // TrimSlider cleanup
        if (_leftSlider != null && _rightSlider != null)
        {
            _leftSlider.SetActive(false);
            _rightSlider.SetActive(false);
        }
        _leftSlider = null;
        _rightSlider = null;
        // Dropping the cached background enrichment forces a fresh lookup after the rebuild.
        _backgroundEnrichment = null;
    }

    /// <summary>
    /// Shows both trim sliders at the current start and end markers and wires their drag handlers.
    /// </summary>
    public void ActivateTrimMode()
    {
        //When activating, reset media position to 0, so that we are able to do a placementcheck on end marker placement, which would not be possible if we are in
        //and end-of-stream state
        if (_enrichmentPlayer != null && BackgroundEnrichment != null)
        {
            // Only runs when the player field was already resolved; the property is not used in
            // the check, so no lookup happens here.
            EnrichmentPlayer.Seek(0, PlayMachine.PlayState.Pausing);
        }

        TimelineMode = eTimelineMode.Trim;

        if (_leftSlider == null && _rightSlider == null)
        {
            _leftSlider = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Slider_Left", false);
            _rightSlider = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Slider_Right", false);
        }

        if (_leftSlider != null && _rightSlider != null && BackgroundEnrichment != null && BackgroundEnrichment.SourceDuration > 0)
        {
            _leftSlider.SetActive(true);
            // Removing listeners before adding keeps repeated activations from stacking duplicate
            // handlers.
            _leftSlider.GetComponent<InputItem>().OnDragMove.RemoveAllListeners();
            _leftSlider.GetComponent<InputItem>().OnDragMove.AddListener(OnLeftDrag);
            _leftSlider.GetComponent<InputItem>().OnDragEnd.RemoveAllListeners();
            _leftSlider.GetComponent<InputItem>().OnDragEnd.AddListener(OnDragEnd);
            FitSliderToSeek(_leftSlider, BackgroundEnrichment.StartMarkerPosition);

            _rightSlider.SetActive(true);
            _rightSlider.GetComponent<InputItem>().OnDragMove.RemoveAllListeners();
            _rightSlider.GetComponent<InputItem>().OnDragMove.AddListener(OnRightDrag);
            _rightSlider.GetComponent<InputItem>().OnDragEnd.RemoveAllListeners();
            _rightSlider.GetComponent<InputItem>().OnDragEnd.AddListener(OnDragEnd);
            FitSliderToSeek(_rightSlider, BackgroundEnrichment.EndMarkerPosition);
        }
    }

    /// <summary>
    /// Returns to Play and hides the sliders, looking them up first if no reference is held yet.
    /// </summary>
    public void DeActivateTrimMode()
    {
        TimelineMode = eTimelineMode.Play;

        if (_leftSlider == null && _rightSlider == null)
        {
            _leftSlider = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Slider_Left", false);
            _rightSlider = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Slider_Right", false);
        }

        if (_leftSlider != null && _rightSlider != null)
        {
            _rightSlider.SetActive(false);
            _leftSlider.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds all preview slots for the current media file; with no media file it only cleans up
    /// and leaves trim mode off.
    /// </summary>
    private void InitComponents()
    {
        CleanUp();
        if (_mediaFile != null)
        {
            // Determine the spherical preview images
            var previewSphere = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "TimeLinePreviewSphere", false);
            if (previewSphere != null)
            {
                for (int i = 0; i < PreviewImageCount; i++)
                {
                    _previewSpheres.Add(Instantiate(previewSphere, gameObject.transform));
                    _previewSpheres[i].transform.position = (_previewSphereOffset) + (_previewSphereDelta * i);
                    _previewSpheres[i].SetActive(true);

                    // Each sphere's camera renders into its own screen-sized texture with a 24-bit
                    // depth buffer, which the matching preview image later shows.
                    _renderTextures.Add(new RenderTexture(Screen.width, Screen.height, 24));
                    var camera = _previewSpheres[i].GetComponentInChildren<Camera>();
                    camera.targetTexture = _renderTextures[i];
                    camera.forceIntoRenderTexture = true;
                    // A square aspect matches the square preview images set up below.
                    camera.aspect = 1.0f;
                    _previewSpheresCameras.Add(camera.gameObject);
                }
            }

            float rescaleFactor =1.0f;

            // Create the preview images and calculate their positions putting them in an arc around the user.
            var previewImage = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "TimeLineImage", false);
            if (previewImage != null)
            {
                for (int i = 0; i < PreviewImageCount; i++)
                {
                    #region create preview image object

                    _previewImages.Add(Instantiate(previewImage, gameObject.transform));
                    _previewImagesProgressFill.Add(Singleton<GUIHelper>.Instance.FindInactiveObject(_previewImages[i], "TimeLineImage_Fill", false));

                    GameObject clickFill = Singleton<GUIHelper>.Instance.FindInactiveObject(_previewImages[i], "TimeLineImage_FillBackground", false);
                    if (clickFill != null)
                    {
                        InputItem iptItm = clickFill.GetComponent<InputItem>();
                        if (iptItm != null)
                        {
                            // Copies the loop variable into a fresh variable for each delegate;
                            // SeekClick itself works from the hit point, not this index.
                            int idx = i;
                            iptItm.OnClick.AddListener(delegate { SeekClick(idx); });
                        }
                    }

                    //Scale
                    _previewImages[i].transform.localScale = previewImage.transform.localScale;
                    GameObject canvasObject = Singleton<GUIHelper>.Instance.FindInactiveObject(_previewImages[i], "TimeLineImage_Canvas", false);
                    _sliderBackgroundImages.Add(Singleton<GUIHelper>.Instance.FindInactiveObject(_previewImages[i], "TimeLineImage_SliderBackground", false));
                    _sliderBackgroundImages[i].SetActive(true);

                    //Position
                    double angleSteps = _totalAngle / PreviewImageCount;
                    float cameraDistance = Vector3.Distance(Camera.main.transform.position, previewImage.transform.position);

                    // Slot angle measured from the arc centre; for an even count the half-step
                    // shift puts image centres at slot middles, e.g. with 10 images slot 0 sits at
                    // about -0.707 rad and slot 9 at about +0.707 rad.
                    float angle = (float)angleSteps * i - (float)_totalAngle / 2;
                    if (PreviewImageCount % 2 == 0)
                    {
                        angle = angle + (float)angleSteps / 2;
                    }

                    // Chord length of one slot at the camera's distance, so each image is as wide
                    // as its share of the arc; at distance 2 with 10 images this is about 0.314.
                    float adjacent = 2 * cameraDistance * (float)Math.Sin(angleSteps / 2.0);
                    // Pulls the image slightly inward so the flat chord lies near the arc, e.g. 2
                    // - 0.314*tan(0.039)/2 ≈ 1.994.
                    float opposite = cameraDistance - (adjacent * (float)Math.Tan(angleSteps / 4.0) / 2);
                    Vector3 pos = Vector3.zero;
                    pos.x = opposite * Mathf.Sin(angle); 
                    pos.y = previewImage.transform.position.y;
                    pos.z = opposite * Mathf.Cos(angle);
                    // Ratio between the chord and the template's rect width, applied to the image
                    // scale below; the last value is reused for the sliders.
                    rescaleFactor = adjacent / _previewImages[i].GetComponent<RectTransform>().rect.width; //Rescale to screen

                    _previewImages[i].transform.position = pos;
                    Vector3 imageRot = _previewImages[i].transform.position;
                    imageRot.y = 0;
                    // Faces the image along its horizontal direction from the world origin,
                    // ignoring height.
                    _previewImages[i].transform.rotation = Quaternion.LookRotation(imageRot);

                    // Correct scale for rotation
                    var localScale = _previewImages[i].transform.localScale;
                    localScale = localScale * rescaleFactor;
                    // Divides out the ControllerManager object's scale on each axis.
                    localScale.x = localScale.x*( 1 / ControllerManager.Instance.gameObject.transform.localScale.x);
                    localScale.y = localScale.y*( 1 / ControllerManager.Instance.gameObject.transform.localScale.y);
                    localScale.z = localScale.z*(1 / ControllerManager.Instance.gameObject.transform.localScale.z);
                    var imageFrameRatio = 1.0f; 
                    // Forces the height scale to match the width, keeping the image square.
                    localScale.y = localScale.x/imageFrameRatio;
                    _previewImages[i].transform.localScale = localScale;

                    // A per-image material copy so each image shows its own render texture without
                    // changing the template's shared material.
                    Material imageMaterial = new Material(canvasObject.GetComponent<RawImage>().material);
                    imageMaterial.mainTexture = _renderTextures[i];
                    canvasObject.GetComponent<RawImage>().material = imageMaterial;
                    _previewImages[i].SetActive(true);

                    #endregion
                }
            }

            // TrimSlider setup
            if (_leftSlider == null && _rightSlider == null)
            {
                _leftSlider = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Slider_Left", false);
                _rightSlider = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Slider_Right", false);
            }

            // Sliders are scaled with the same factor as the images, but only once per component
            // lifetime.
            if (_leftSlider != null && _rightSlider != null && !_sliderRescaled)
            {
                var sliderLocalScale = _rightSlider.transform.localScale;
                sliderLocalScale = sliderLocalScale * rescaleFactor;
                sliderLocalScale.x = sliderLocalScale.x * (1 / ControllerManager.Instance.gameObject.transform.localScale.x);
                sliderLocalScale.y = sliderLocalScale.y * (1 / ControllerManager.Instance.gameObject.transform.localScale.y);
                sliderLocalScale.z = sliderLocalScale.z * (1 / ControllerManager.Instance.gameObject.transform.localScale.z);
                _rightSlider.transform.localScale = sliderLocalScale;

                sliderLocalScale = _leftSlider.transform.localScale;
                sliderLocalScale = sliderLocalScale * rescaleFactor;
                sliderLocalScale.x = sliderLocalScale.x * (1 / ControllerManager.Instance.gameObject.transform.localScale.x);
                sliderLocalScale.y = sliderLocalScale.y * (1 / ControllerManager.Instance.gameObject.transform.localScale.y);
                sliderLocalScale.z = sliderLocalScale.z * (1 / ControllerManager.Instance.gameObject.transform.localScale.z);
                _leftSlider.transform.localScale = sliderLocalScale;
                _sliderRescaled = true;
            }
        }

        // Every rebuild ends with trim mode off and the sliders hidden.
        DeActivateTrimMode();
    }

    /// <summary>
    /// Click handler on a preview image's fill background; seeks only when the clicked time lies
    /// between the trim markers.
    /// </summary>
    private void SeekClick(int PreviewImageIndex)
    {
        var seekFrom = CalculateSeekFromClick(Singleton<InputManager>.Instance.GetLastRaycastHit().point);
        // The player seek is relative to the start marker, so a click at 40 with start 20 seeks to
        // 20.
        if (seekFrom >= BackgroundEnrichment.StartMarkerPosition && seekFrom <= BackgroundEnrichment.EndMarkerPosition)
        {
            //seek
            _enrichmentPlayer.Seek(seekFrom - BackgroundEnrichment.StartMarkerPosition, PlayMachine.PlayState.Undefined);
        }
    }

    /// <summary>
    /// Maps a ray direction to source time by its horizontal angle on the arc; returns -1 when
    /// outside the arc or when no background enrichment exists.
    /// </summary>
    private float GetSeekFromRay(Ray ray)
    {
        float seekValue = -1;

        if (BackgroundEnrichment != null)
        {
            // Signed angle about the timeline's up axis between the timeline's position vector and
            // the ray, converted from degrees to radians.
            var angle = Vector3.SignedAngle(gameObject.transform.position, ray.direction, gameObject.transform.up) * Mathf.Deg2Rad;
            if (Mathf.Abs(angle) <= _totalAngle / 2)
            {
                // Linear map of the arc to 0..1, e.g. -0.785 rad gives 0, 0 gives 0.5, so a 100 s
                // source seeks to 50.
                var seekFactor = (angle + (float)_totalAngle / 2) / (float)_totalAngle;
                seekValue = (float)BackgroundEnrichment.SourceDuration * seekFactor;
            }
        }

        return seekValue;
    }

    private void FitSliderToSeek(GameObject slider , double seekPosition )
    {
        slider.transform.position = CalculatePostionFromSeek(seekPosition);
        slider.transform.rotation = CalculateRotationFromSeek(seekPosition);
    }

    /// <summary>
    /// Places a point on the preview strip for a source time, e.g. duration 100 with 10 images and
    /// seek 37 gives slot 3, rest 0.7, and an offset 0.2 of the image width right of its centre.
    /// </summary>
    private Vector3 CalculatePostionFromSeek(double seekPosition)
    {
        Vector3 position = Vector3.zero;
        if (BackgroundEnrichment != null && BackgroundEnrichment.SourceDuration > 0 && _previewImages.Count > 0)
        {
            // Clamping keeps seek equal to the duration on the last image (right edge) rather than
            // past the list.
            int index = Math.Min(Mathf.FloorToInt((float)seekPosition / (float)BackgroundEnrichment.SourceDuration * _previewImages.Count), _previewImages.Count - 1);
            float rest = ((float)seekPosition - (float)BackgroundEnrichment.SourceDuration / _previewImages.Count * index) / ((float)BackgroundEnrichment.SourceDuration / _previewImages.Count);
            Vector3 offset = Vector3.zero;
            // Local x runs from -width/2 to +width/2 across the image, converted to world space
            // below.
            offset.x = _previewImages[index].GetComponent<RectTransform>().rect.width * rest - (_previewImages[index].GetComponent<RectTransform>().rect.width / 2);
            position = _previewImages[index].transform.TransformPoint(offset);
        }

        return position;
    }

    /// <summary>
    /// Uses the same slot index as the position so the slider lies flat on that image.
    /// </summary>
    private Quaternion CalculateRotationFromSeek(double seekPosition)
    {
        Quaternion angle = Quaternion.identity;
        if (BackgroundEnrichment != null && BackgroundEnrichment.SourceDuration > 0 && _previewImages.Count > 0)
        {
            int index = Math.Min(Mathf.FloorToInt((float)seekPosition / (float)BackgroundEnrichment.SourceDuration * _previewImages.Count), _previewImages.Count - 1);
            angle = _previewImages[index].transform.rotation;
        }

        return angle;
    }

    /// <summary>
    /// Casts from the world origin through the hit point, matching the origin used for the image
    /// layout.
    /// </summary>
    private float CalculateSeekFromClick(Vector3 position)
    {
        return GetSeekFromRay(new Ray(Vector3.zero, position));
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        // Nothing is drawn until a media file has been assigned.
        if (MediaFile != null)
        {
            int i = 0;
            foreach (var sphere in _previewSpheres)
            {
                // Sphere i takes frame i from the media file each frame; the sphere's camera
                // renders it into preview image i.
                sphere.GetComponent<Renderer>().material.mainTexture = (MediaFile.GetVideoFrame2D(i));
                i = i + 1;
                sphere.transform.rotation = Quaternion.identity;
            }

            foreach (var camera in _previewSpheresCameras)
            {
                camera.transform.rotation = Quaternion.identity;
                // Counter-rotating each preview camera by the main camera's angles.
                camera.transform.Rotate(-Camera.main.transform.rotation.eulerAngles);
            }

            if (EnrichmentPlayer != null)
            {
                // Playback position in units of preview images: player time is relative to the
                // start marker, so start 20, actual 15, duration 100 and 10 images give 3.5.
                float baseIndexValue = ((float)EnrichmentPlayer.ActualPosition + (float)BackgroundEnrichment.StartMarkerPosition) / (float)BackgroundEnrichment.SourceDuration * PreviewImageCount;
                float startIndexValue = (float)BackgroundEnrichment.StartMarkerPosition / (float)BackgroundEnrichment.SourceDuration * PreviewImageCount;
                float endIndexValue = (float)BackgroundEnrichment.EndMarkerPosition / (float)BackgroundEnrichment.SourceDuration * PreviewImageCount;

                for (int index = 0; index < PreviewImageCount; index++)
                {
                    // Progress fills are left untouched while a slider is dragged.
                    if (TimelineMode != eTimelineMode.PerformTrim)
                    {
                        // With base 3.5, slots 0 to 2 fill fully, slot 3 fills halfway and later
                        // slots are emptied.
                        if (baseIndexValue > index)
                        {
                            // calc preview indexes
                            if (_previewImagesProgressFill[index] != null)
                            {
                                var localScale = _previewImagesProgressFill[index].transform.localScale;
                                localScale.x = Math.Min(1.0f, baseIndexValue - index);
                                _previewImagesProgressFill[index].transform.localScale = localScale;
                            }
                        }
                        else
                        {
                            if (_previewImagesProgressFill[index] != null)
                            {
                                var localScale = _previewImagesProgressFill[index].transform.localScale;
                                localScale.x = 0;
                                _previewImagesProgressFill[index].transform.localScale = localScale;
                            }
                        }
                    }

                    // Slots fully inside the kept range show no trim shading, e.g. start 2.0 and
                    // end 7.5 leave slots 2 to 6 clear.
                    if (index >= startIndexValue && index < Math.Truncate(endIndexValue))
                    {
                        GameObject img = _sliderBackgroundImages[index];
                        if (img != null)
                        {
                            var localScale = img.transform.localScale;
                            localScale.x = 1;
                            img.transform.localScale = localScale;

                            img.GetComponent<Image>().fillAmount = 0;
                        }
                    }

                    else if (index < startIndexValue)
                    {
                        // Slots before the start marker are shaded, partly for the slot containing
                        // it, e.g. start 2.3 shades slot 2 by 0.3.
                        GameObject img = _sliderBackgroundImages[index];
                        if (img != null)
                        {
                            var localScale = img.transform.localScale;
                            localScale.x = 1;
                            img.transform.localScale = localScale;

                            img.GetComponent<Image>().fillAmount = Math.Min(1.0f, startIndexValue - index);
                        }

                    }

                    else if (Math.Truncate(endIndexValue) <= index)
                    {
                        // Slots from the end marker's slot onward are shaded with the image
                        // mirrored, so the fill grows from the opposite side.
                        GameObject img = _sliderBackgroundImages[index];
                        if (img != null)
                        {
                            var localScale = img.transform.localScale;
                            localScale.x = -1;
                            img.transform.localScale = localScale;
                            float ammount = 1;
                            if (Math.Truncate(endIndexValue) == index)
                            {
                                // The slot containing the end shades only the part past it, e.g.
                                // end 7.5 shades half of slot 7.
                                ammount = 1 - (endIndexValue - index);
                            }
                            img.GetComponent<Image>().fillAmount = ammount;
                        }
                    }
                }
            }
        }
    }
}
