/*
 * Resizes the enrichments held in a container object, either through each child's transform local
 * scale or through its RectTransform width and height, driven by drag knobs found under the
 * container's "Ctrls_Scale" child. Knob callbacks turn a drag into a percentage offset in the
 * child container's local space, apply it to a start size captured on the drag's first move, clamp
 * it by sign and minimum size, and resize the container background to match. UpdateScaleHelper
 * reads the children's current size and writes it into every enrichment the container enrichment
 * lists, then repositions the enrichment control on a sphere around the world origin. ChildChanged
 * resolves the "ChildContainer" child that the child-iterating methods read, and the knob
 * listeners are wired on the first ShowScaleDragKnobs call using the sphere button parent and
 * scale type set at that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public class ScaleHelper
{
    /// <summary>
    /// LocalScale resizes a child through transform.localScale; RectWidthHeight resizes it through
    /// its RectTransform sizes via GUIHelper.
    /// </summary>
    public enum ScaleType
    {
        LocalScale,
        RectWidthHeight
    };


    public const string ScaleCtrlsName = "Ctrls_Scale";

    private GameObject _containerGameObject;
    private GameObject _containerBackgroundGameObject;
    /// <summary>
    /// "Ctrls_Enrichment" control, looked up even while inactive; SetEnrichmentControlPosition
    /// moves and turns it.
    /// </summary>
    private GameObject _enrichmentControl;
    /// <summary>
    /// Null until ChildChanged resolves the "ChildContainer" child; every method that lists
    /// children reads it.
    /// </summary>
    private GameObject _childsContainerGameObject;
    /// <summary>
    /// Looked up lazily in InitializeDragKnobContainer, which also wires the knob listeners, so it
    /// stays null until the knobs are first shown or hidden.
    /// </summary>
    private GameObject _scaleDragKnobsContainerGameObject;
    private GameObject _activateScaleButtonGameObject;
    /// <summary>
    /// Defaults to LocalScale; SetActivatedScaleTypeByChildEnrichment can only switch it to
    /// RectWidthHeight.
    /// </summary>
    private ScaleType _activatedScaleType;

    /// <summary>
    /// Handed to every drag knob controller when the knob container is first initialized, so it
    /// must be set before the first ShowScaleDragKnobs assignment.
    /// </summary>
    private SphereButton _sphereButtonParent;

    private bool _showScaleDragKnob;

    private Guid _containerEnrichmentId = Guid.Empty;
    private ContainerEnrichment _containerEnrichment;
    private List<string> _scalableChildNames = new List<string>() { "TextEnrichment(Clone)", "PictureEnrichment(Clone)", "VideoEnrichment(Clone)" };

    /// <summary>
    /// Size last written to the enrichments; UpdateScaleHelper skips children whose current size
    /// equals it unless forced.
    /// </summary>
    private Vector3 _lastScaleValues = Vector3.zero;
    /// <summary>
    /// Start size of the current drag; zero means not yet captured, and ScaleDragKnobMovedEnd
    /// resets it so the next drag captures afresh.
    /// </summary>
    private Vector3 _startScaleValues = Vector3.zero;

    public ScaleHelper(GameObject containerGameObject, Guid containerEnrichmentId)
    {
        // Only the background and enrichment control are resolved here; the child container and
        // drag knobs are found later.
        _containerGameObject = containerGameObject;
        _containerBackgroundGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(_containerGameObject, "ContainerBackground");
        _containerEnrichmentId = containerEnrichmentId;
        _enrichmentControl = Singleton<GUIHelper>.Instance.FindInactiveObject(containerGameObject, "Ctrls_Enrichment", false);
    }

    public ScaleType ActivatedScaleType
    {
        get { return _activatedScaleType; }
        set { _activatedScaleType = value; }
    }

    public bool ShowScaleDragKnobs
    {
        get { return _showScaleDragKnob; }
        // Assigning also shows or hides the knob container, initializing it on first use.
        set
        {
            _showScaleDragKnob = value;
            ShowDragKnobContainer(_showScaleDragKnob);
        }
    }

    public ContainerEnrichment ContainerEnrichment
    {
        // Resolved lazily by id; stays null when the id is empty or the lookup isn't a
        // ContainerEnrichment, and the lookup is retried on each access while null.
        get
        {
            if (_containerEnrichment == null && _containerEnrichmentId != Guid.Empty)
                _containerEnrichment = Experience.Instance.GetEnrichment(_containerEnrichmentId) as ContainerEnrichment;

            return _containerEnrichment;
        }
        set { _containerEnrichment = value; }
    }

    public GameObject ActivateScaleButtonGameObject
    {
        get { return _activateScaleButtonGameObject; }
        set { _activateScaleButtonGameObject = value; }
    }


    /// <summary>
    /// Unless forced, does nothing while the knobs are hidden. In RectWidthHeight mode the size
    /// arrives as a Vector2 widened to Vector3 with z = 0. Each child whose size differs from
    /// _lastScaleValues is written to all enrichments, so later children win: with children (1,1,1)
    /// and (2,2,2) and last (1,1,1), the first is skipped and (2,2,2) is written.
    /// </summary>
    public void UpdateScaleHelper(bool doForce = false)
    {
        if (!doForce && !ShowScaleDragKnobs)
            return;
        if (_childsContainerGameObject != null)
        {
            List<GameObject> childs =
                Singleton<GUIHelper>.Instance.GetChildsFromGameObject(_childsContainerGameObject);
            foreach (GameObject child in childs)
            {
                Vector3 currentScale = Vector3.zero;
                if (ActivatedScaleType == ScaleType.LocalScale)
                {
                    currentScale = GetLocalScaleValues(child);
                }
                else if (ActivatedScaleType == ScaleType.RectWidthHeight)
                {
                    currentScale = GetRectWidthHeightValues(child);
                }

                // Exact float comparison per component; forcing bypasses it so every child is
                // written.
                if (!doForce && _lastScaleValues.x == currentScale.x && _lastScaleValues.y == currentScale.y &&
                    _lastScaleValues.z == currentScale.z) continue;
                _lastScaleValues = currentScale;
                UpdateChildEnrichment(currentScale);
            }
        }
    }

    public bool IsChildOfContainerScalable(GameObject child)
    {
        // Scalable only when the child carries a Player_Enrichment whose props are Text, Video or
        // Picture.
        Player_Enrichment player = child.GetComponent<Player_Enrichment>();
        if (player != null)
        {
            IEnrichmentProps props = player.Enrichment;
            if (props != null)
                return props.Type == MediaType.Text || props.Type == MediaType.Video ||
                       props.Type == MediaType.Picture;
        }

        return false;
    }

    #region SETTER

    /// <summary>
    /// Switches to RectWidthHeight if any listed enrichment is Text and never switches back;
    /// ContainerEnrichment must be non-null since it is dereferenced directly.
    /// </summary>
    public void SetActivatedScaleTypeByChildEnrichment()
    {
        List<Guid> containerEnrichments = ContainerEnrichment.EnumerateEnrichments(MediaType.All);
        foreach (var containerEnrichment in containerEnrichments)
        {
            IEnrichmentProps enrichment = Experience.Instance.GetEnrichment(containerEnrichment);
            if (enrichment != null)
            {
                if (enrichment.Type == MediaType.Text)
                    ActivatedScaleType = ScaleType.RectWidthHeight;
            }
        }
    }

    /// <summary>
    /// Unless the input is zero or aspect ratio is ignored, the z or x component is first adjusted
    /// to the media's aspect ratio. Children are only rescaled in LocalScale mode, but the
    /// background is resized in either mode.
    /// </summary>
    public void SetScaleValues(Vector3 scaleValues, bool IgnoreAspectRatio = false)
    {
        if (scaleValues != Vector3.zero && !IgnoreAspectRatio)
        {
            scaleValues = GetScaleByAspectRatio(scaleValues);

        }

        List<GameObject> childs =
                Singleton<GUIHelper>.Instance.GetChildsFromGameObject(_childsContainerGameObject);
        foreach (GameObject child in childs)
        {

            if (_activatedScaleType == ScaleType.LocalScale)
            {
                child.transform.localScale = scaleValues;
                SetEnrichmentControlsManagerWidthAndHeight(child);
            }
        }

        // Local scale z is treated as the vertical extent, matching CalculateAndSetScale, which
        // drives z from the vertical drag offset.
        SetBackgroundWidthAndHeight(new Vector2(scaleValues.x, scaleValues.z));
        // A zero scale skips the forced enrichment update.
        if (scaleValues != Vector3.zero)
            UpdateScaleHelper(true);
    }

    /// <summary>
    /// Children are resized only in RectWidthHeight mode. The background size is multiplied by each
    /// child's local scale in turn: width 200 with one child of scale x 0.5 gives a background
    /// width of 100, and a second child multiplies again.
    /// </summary>
    public void SetWidthAndHeight(float width, float height)
    {
        List<GameObject> childs =
            Singleton<GUIHelper>.Instance.GetChildsFromGameObject(_childsContainerGameObject);
        foreach (GameObject child in childs)
        {
            if (_activatedScaleType == ScaleType.RectWidthHeight)
            {
                Singleton<GUIHelper>.Instance.SetSizesToRectTransform(child, new Vector2(width, height));
                width *= child.transform.localScale.x;
                height *= child.transform.localScale.y;
            }
        }

        SetBackgroundWidthAndHeight(new Vector2(width, height));
        UpdateScaleHelper(true);
    }

    public void ChildChanged()
    {
        // The child container is resolved only once; later calls reuse it.
        if (_containerGameObject != null && _childsContainerGameObject == null)
            _childsContainerGameObject =
                Singleton<GUIHelper>.Instance.GetChildFromGameObject(_containerGameObject, "ChildContainer");

        List<GameObject> childs =
            Singleton<GUIHelper>.Instance.GetChildsFromGameObject(_childsContainerGameObject);
        foreach (GameObject child in childs)
        {
            if (IsChildOfContainerScalable(child))
                break;
        }

        SetActivatedScaleTypeByChildEnrichment();

        SetEnrichmentControlPosition();
    }

    public void SetSphereButtonParent(SphereButton sphereButtonParent)
    {
        _sphereButtonParent = sphereButtonParent;
    }

    /// <summary>
    /// LookRotation of the position itself points the control's forward axis away from the world
    /// origin along its position.
    /// </summary>
    public void SetEnrichmentControlPosition()
    {
        if (_enrichmentControl != null)
        {
            _enrichmentControl.transform.position = CalcEnrichmentControlPosition();
            _enrichmentControl.transform.rotation = Quaternion.LookRotation(_enrichmentControl.transform.position);
        }
    }

    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Picks an anchor near the lower-left of the content, then projects it onto a sphere of radius
    /// Experience.ContainerDistance around the world origin; when nothing applies the anchor stays
    /// zero and zero is returned.
    /// </summary>
    private Vector3 CalcEnrichmentControlPosition()
    {
        Vector3 calculatedPosition = Vector3.zero;
        if (_enrichmentControl != null && _childsContainerGameObject != null)
        {
            if (_childsContainerGameObject.GetComponentInChildren<MeshFilter>())
            {
                MeshFilter meshFilter = _childsContainerGameObject.GetComponentInChildren<MeshFilter>();
                // Builds the mesh-space corner (-|x|, -|y|, +|z|) of the mesh bounds so the corner
                // is chosen regardless of the extents' signs.
                Vector3 extents = meshFilter.mesh.bounds.extents;
                Vector3 checkpoint = Vector3.zero;
                checkpoint.x -= Math.Abs(extents.x);
                checkpoint.y -= Math.Abs(extents.y);
                checkpoint.z += Math.Abs(extents.z);
                Vector3 globalExtent = meshFilter.transform.TransformPoint(checkpoint);
                Vector3 globalCenter = meshFilter.transform.TransformPoint(meshFilter.mesh.bounds.center);
                // The corner is moved into the child container's local space so its x and y signs
                // can be forced negative there.
                Vector3 posOnObject = _childsContainerGameObject.transform.InverseTransformPoint(globalExtent);
                if (posOnObject.x > 0)
                    posOnObject.x = -1 * posOnObject.x; // For preventing mirror axis
                if (posOnObject.y > 0)
                    posOnObject.y = -1 * posOnObject.y; // For preventing mirror axis
                Player_RoomConnector roomConnector =
                    _childsContainerGameObject.GetComponentInChildren<Player_RoomConnector>();
                if (roomConnector != null)
                {
                    // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
                    // corners[0] is the image's bottom-left; if "BackgroundImage" is missing the
                    // corners stay zero.
                    Vector3[] corners = new Vector3[4];
                    GameObject imagecontainer =
                        Singleton<GUIHelper>.Instance.GetChildFromGameObject(roomConnector.gameObject, "BackgroundImage");
                    if (imagecontainer != null)
                    {
                        imagecontainer.GetComponent<RectTransform>().GetWorldCorners(corners);
                    }
                    // Control size in world units, from its rect size times its local scale.
                    Vector2 boundingBox = GetRectWidthHeightValues(_enrichmentControl);
                    boundingBox.x = boundingBox.x * _enrichmentControl.transform.localScale.x;
                    boundingBox.y = boundingBox.y * _enrichmentControl.transform.localScale.y;

                    Vector3 directionVector = (corners[0] -
                                               roomConnector.gameObject.transform
                                                   .position);
                    // Pushes the point past the image corner by a share of the control's diagonal:
                    // a control of 210 by 280 has diagonal 350, adding 100 units.
                    directionVector =
                        directionVector.normalized * (directionVector.magnitude + boundingBox.magnitude / 3.5f);
                    calculatedPosition = roomConnector.gameObject.transform.position + directionVector;
                }
                else
                {
                    calculatedPosition = _childsContainerGameObject.transform.TransformPoint(posOnObject);
                }
            }
            else
            {
                Renderer enrichmentRenderer = _childsContainerGameObject.GetComponentInChildren<Renderer>();
                if (enrichmentRenderer != null)
                {
                    // Renderer bounds minimum, taken into the control's parent space with depth
                    // dropped, then turned by the control's transform as a direction without
                    // translation.
                    Vector3 globalPosition =
                        _enrichmentControl.transform.parent.transform.InverseTransformPoint(enrichmentRenderer.bounds
                            .min);
                    globalPosition.z = 0f;
                    calculatedPosition = _enrichmentControl.transform.TransformVector(globalPosition);
                }
                else if (_childsContainerGameObject.GetComponentInChildren<InputField>() != null)
                {
                    InputField inputField = _childsContainerGameObject.GetComponentInChildren<InputField>();
                    if (inputField.gameObject.GetComponent<RectTransform>())
                    {
                        Vector3[] corners = new Vector3[4];
                        inputField.gameObject.GetComponent<RectTransform>().GetWorldCorners(corners);
                        // Input field's bottom-left world corner, moved 10 units left and down.
                        calculatedPosition = corners[0] - new Vector3(10f, 10f, 0f);
                    }
                }
                else
                {
                    calculatedPosition = _childsContainerGameObject.transform.position;
                }
            }
        }

        return calculatedPosition.normalized * Experience.ContainerDistance;
    }

    private void ShowActivateScaleButton()
    {
        if (ActivateScaleButtonGameObject != null)
            Singleton<GUIHelper>.Instance.ShowGameObject(ActivateScaleButtonGameObject);
    }

    /// <summary>
    /// When the knob container can't be found, both showing and hiding do nothing.
    /// </summary>
    private void ShowDragKnobContainer(bool show)
    {
        if (_scaleDragKnobsContainerGameObject == null)
            InitializeDragKnobContainer(_sphereButtonParent);
        if (_scaleDragKnobsContainerGameObject != null)
        {
            if (show)
            {
                Singleton<GUIHelper>.Instance.ShowGameObject(_scaleDragKnobsContainerGameObject);
            }
            else
            {
                Singleton<GUIHelper>.Instance.HideGameObject(_scaleDragKnobsContainerGameObject);
            }
        }
    }

    /// <summary>
    /// Runs only while the knob container is unresolved, so listeners are added once per container.
    /// "DragKnobCR" is hidden only if RectWidthHeight is already active at this moment; a later
    /// change of scale type doesn't re-evaluate it.
    /// </summary>
    private void InitializeDragKnobContainer(SphereButton sphereButtonParent)
    {
        if (_containerGameObject == null)
            return;
        _scaleDragKnobsContainerGameObject =
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(_containerGameObject, ScaleCtrlsName);
        if (_scaleDragKnobsContainerGameObject == null)
            return;
        if (ActivatedScaleType == ScaleType.RectWidthHeight)
        {
            GameObject scaleCR =
                Singleton<GUIHelper>.Instance.GetChildFromGameObject(_scaleDragKnobsContainerGameObject, "DragKnobCR");
            Singleton<GUIHelper>.Instance.HideGameObject(scaleCR);
        }

        List<GameObject> dragKnobs =
            Singleton<GUIHelper>.Instance.GetChildsFromGameObject(_scaleDragKnobsContainerGameObject);
        foreach (GameObject dragKnob in dragKnobs)
        {
            EnrichmentScaleDragController enrichmentScaleDragController =
                dragKnob.GetComponent<EnrichmentScaleDragController>();
            if (enrichmentScaleDragController != null)
            {
                enrichmentScaleDragController.SetEnchrimentControlSphereButton(sphereButtonParent);
                enrichmentScaleDragController.onMoved.AddListener(ScaleDragKnobMoved);
                enrichmentScaleDragController.onMovedEnd.AddListener(ScaleDragKnobMovedEnd);
            }
        }
    }



    private Vector3 GetLocalScaleValues(GameObject child)
    {
        Vector3 currentScaleValues = Vector3.zero;
        if (child == null)
            return currentScaleValues;

        currentScaleValues = child.transform.localScale;
        return currentScaleValues;
    }


    private Vector2 GetRectWidthHeightValues(GameObject child)
    {
        // Vector3.zero converts implicitly to a zero Vector2 for the null case.
        Vector2 currentScaleWithHeightValues = Vector3.zero;
        if (child == null)
            return currentScaleWithHeightValues;
        currentScaleWithHeightValues = Singleton<GUIHelper>.Instance.GetSizesFromGameObject(child);

        return currentScaleWithHeightValues;
    }

    /// <summary>
    /// Writes the new size into every enrichment the container lists: a Vector3 scale in LocalScale
    /// mode, or width from x and height from y in RectWidthHeight mode.
    /// </summary>
    private void UpdateChildEnrichment(Vector3 scale)
    {
        if (ContainerEnrichment == null)
            return;
        IEnrichmentProps enrichmentProps = null;

        List<Guid> containerEnrichments = ContainerEnrichment.EnumerateEnrichments(MediaType.All);
        foreach (var containerEnrichment in containerEnrichments)
        {
            enrichmentProps = Experience.Instance.GetEnrichment(containerEnrichment);
            if (enrichmentProps != null)
            {
                if (_activatedScaleType == ScaleType.LocalScale)
                {
                    enrichmentProps.Scale = scale;
                }
                else if (_activatedScaleType == ScaleType.RectWidthHeight)
                {
                    enrichmentProps.Width = scale.x;
                    enrichmentProps.Height = scale.y;
                    if (enrichmentProps.Type == MediaType.Text)
                    {
                        BoxCollider boxCollider = _childsContainerGameObject.GetComponentInChildren<BoxCollider>();
                        if (boxCollider != null)
                        {
                            // Text enrichments also resize the first BoxCollider under the child
                            // container; z comes from the widened Vector2 and is therefore 0 here.
                            boxCollider.size = scale;
                        }
                    }
                }
                // Repositions the control once per listed enrichment.
                SetEnrichmentControlPosition();
            }
        }
    }

    #endregion

    #region CALLBACKS

    /// <summary>
    /// Offsets are percentages relative to the drag origin in the child container's space: origin x
    /// 2 and current x 3 give 3*100/2 - 100 = 50. An origin coordinate of zero yields an infinite
    /// or NaN offset under float division.
    /// </summary>
    private void ScaleDragKnobMoved(EnrichmentScaleDragController.DragKnobType dragKnobType, Vector3 origin,
        Vector3 currentPosition)
    {
        Vector3 localPositionOrigin = _childsContainerGameObject.transform.InverseTransformPoint(origin);
        Vector3 localPositionCurrent = _childsContainerGameObject.transform.InverseTransformPoint(currentPosition);

        float xOffsetInPercentage = (localPositionCurrent.x * 100 / localPositionOrigin.x) - 100;
        float yOffsetInPercentage = (localPositionCurrent.y * 100 / localPositionOrigin.y) - 100;

        List<GameObject> childs =
            Singleton<GUIHelper>.Instance.GetChildsFromGameObject(_childsContainerGameObject);
        foreach (GameObject child in childs)
        {
            if (_activatedScaleType == ScaleType.LocalScale)
            {
                CalculateAndSetScale(child, dragKnobType, xOffsetInPercentage, yOffsetInPercentage);
            }
            else if (_activatedScaleType == ScaleType.RectWidthHeight)
            {
                CalculateAndSetWidthHeight(child, xOffsetInPercentage, yOffsetInPercentage);
            }
        }
    }

    private void ScaleDragKnobMovedEnd(EnrichmentScaleDragController.DragKnobType dragKnobType, Vector3 origin,
        Vector3 currentPosition)
    {
        _startScaleValues = Vector3.zero;
    }

    /// <summary>
    /// Zero counts as non-negative, so it matches any positive value.
    /// </summary>
    private bool SameSign(float value1, float value2)
    {
        return (value1 >= 0 && value2 >= 0) || (value1 < 0 && value2 < 0);
    }

    /// <summary>
    /// The start scale comes from the first child handled in a drag and is shared by all children.
    /// Horizontal offset drives x; vertical offset drives z, or y for room connectors. From start
    /// (2,1,2) with offsets 50 and 50 the result is (3,1,3).
    /// </summary>
    private void CalculateAndSetScale(GameObject child, EnrichmentScaleDragController.DragKnobType dragKnobType,
        float xOffsetInPercentage, float yOffsetInPercentage)
    {
        if (_startScaleValues == Vector3.zero)
            _startScaleValues = child.transform.localScale;

        float scaleX = ((_startScaleValues.x * xOffsetInPercentage) / 100) + _startScaleValues.x;
        float scaleY = _startScaleValues.y;
        float scaleZ = ((_startScaleValues.z * yOffsetInPercentage) / 100) + _startScaleValues.z;
        // The child's name is parsed as a Guid, so a name that isn't Guid text makes the Guid
        // constructor throw.
        if (Experience.Instance.GetEnrichmentPlayer(new Guid(child.name)) is Player_RoomConnector)
        {
            scaleY = ((_startScaleValues.y * yOffsetInPercentage) / 100) + _startScaleValues.y;
            scaleZ = _startScaleValues.z;
        }
        Vector3 scale = new Vector3(scaleX, scaleY, scaleZ);
        // A component that would change sign keeps its current value instead, preventing a
        // mirrored flip.
        if (!SameSign(child.transform.localScale.x, scale.x))
        {
            scale.x = child.transform.localScale.x;
        }
        if (!SameSign(child.transform.localScale.y, scale.y))
        {
            scale.y = child.transform.localScale.y;
        }
        if (!SameSign(child.transform.localScale.z, scale.z))
        {
            scale.z = child.transform.localScale.z;
        }

        // Requires an EnrichmentAttributesManager under the child container; the minimum applies
        // to absolute size and replaces the component with the minimum's own value.
        EnrichmentAttributesManager enrichmentAttributesManager =
            _childsContainerGameObject.GetComponentInChildren<EnrichmentAttributesManager>();
        Vector3 minScale = enrichmentAttributesManager.GetMinScale();
        if (Math.Abs(scale.x) < Math.Abs(minScale.x))
        {
            scale.x = minScale.x;
        }
        if (Math.Abs(scale.y) < Math.Abs(minScale.y))
        {
            scale.y = minScale.y;
        }
        if (Math.Abs(scale.z) < Math.Abs(minScale.z))
        {
            scale.z = minScale.z;
        }

        // Only the aspect-ratio knob re-derives one axis from the media proportions.
        if (dragKnobType == EnrichmentScaleDragController.DragKnobType.AspectratioCenter)
        {
            scale = GetScaleByAspectRatio(scale);
        }

        Vector3 currentScale = child.transform.localScale;
        child.transform.localScale = scale;
        // Applies the scale tentatively and restores the previous one when the control's position
        // magnitude reaches twice the child's distance from the world origin.
        if (CalcEnrichmentControlPosition().magnitude >= (2 * child.transform.position.magnitude))
        {
            child.transform.localScale = currentScale;
        }


        SetEnrichmentControlsManagerWidthAndHeight(child);
        SetBackgroundWidthAndHeight(new Vector2(child.transform.localScale.x, child.transform.localScale.z));
    }

    /// <summary>
    /// The move is ignored entirely when either dimension would change sign from its start value.
    /// From a start of 200 by 100 with offsets 50 and -20, the result is 300 by 80 before the
    /// minimum clamp.
    /// </summary>
    private void CalculateAndSetWidthHeight(GameObject child, float xOffsetInPercentage, float yOffsetInPercentage)
    {
        if (_startScaleValues == Vector3.zero)
            _startScaleValues = Singleton<GUIHelper>.Instance.GetSizesFromGameObject(child);

        float width = ((_startScaleValues.x * xOffsetInPercentage) / 100) + _startScaleValues.x;
        float height = ((_startScaleValues.y * yOffsetInPercentage) / 100) + _startScaleValues.y;
        if (SameSign(width, _startScaleValues.x) && SameSign(height, _startScaleValues.y))
        {
            EnrichmentAttributesManager enrichmentAttributesManager =
                _childsContainerGameObject.GetComponentInChildren<EnrichmentAttributesManager>();
            Vector2 minRectSize = enrichmentAttributesManager.GetMinRectSize();
            width = Mathf.Max(width, minRectSize.x);
            height = Mathf.Max(height, minRectSize.y);


            Vector2 currentWidthHeight =
                Singleton<GUIHelper>.Instance.GetSizesFromRectTransform(child.GetComponent<RectTransform>());
            Singleton<GUIHelper>.Instance.SetSizesToRectTransform(child, new Vector2(width, height));

            if (CalcEnrichmentControlPosition().magnitude >= (2 * child.transform.position.magnitude))
            {
                Singleton<GUIHelper>.Instance.SetSizesToRectTransform(child, currentWidthHeight);
            }

            // Background size is the applied rect size times the child's local scale.
            Vector2 currentWidthHeightWithScale =
                Singleton<GUIHelper>.Instance.GetSizesFromRectTransform(child.GetComponent<RectTransform>());
            currentWidthHeightWithScale.x *= child.transform.localScale.x;
            currentWidthHeightWithScale.y *= child.transform.localScale.y;
            SetBackgroundWidthAndHeight(new Vector2(currentWidthHeightWithScale.x, currentWidthHeightWithScale.y));
        }
    }

    #endregion

    #region MISC

    /// <summary>
    /// Uses the player of the last enrichment listed, because the loop overwrites on each pass.
    /// Sizes come from a room connector's BackgroundImage rect or from the media file; when either
    /// is non-positive the input is returned unchanged. Landscape keeps x and derives z, square
    /// copies x to z, and portrait keeps z and derives x: 1920 by 1080 and x 1.6 give z 0.9.
    /// </summary>
    private Vector3 GetScaleByAspectRatio(Vector3 currentScale)
    {
        IEnrichmentPlayer enrichmentPlayer = null;
        List<Guid> containerEnrichments = ContainerEnrichment.EnumerateEnrichments(MediaType.All);
        foreach (var containerEnrichment in containerEnrichments)
        {
            enrichmentPlayer = Experience.Instance.GetEnrichmentPlayer(containerEnrichment);
        }
        if (enrichmentPlayer != null)
        {
            float width = 0.0f;
            float height = 0.0f;
            Player_RoomConnector player_RoomConnector = enrichmentPlayer as Player_RoomConnector;
            if (player_RoomConnector)
            {
                GameObject backgroundImageGameObject = Singleton<GUIHelper>.Instance.GetChildFromGameObject(player_RoomConnector.gameObject, "BackgroundImage");
                if (backgroundImageGameObject != null)
                {
                    // GetComponentInParent checks the object itself first, so this is normally the
                    // BackgroundImage's own RectTransform.
                    RectTransform backgroundImageContainerRectTransform = backgroundImageGameObject.GetComponentInParent<RectTransform>();
                    if(backgroundImageContainerRectTransform)
                    {
                        width = backgroundImageContainerRectTransform.sizeDelta.x;
                        height = backgroundImageContainerRectTransform.sizeDelta.y;
                    }
                }
            }
            else
            {
                if (enrichmentPlayer.MediaFile != null)
                {
                    width = enrichmentPlayer.MediaFile.Width;
                    height = enrichmentPlayer.MediaFile.Height;
                }
            }

            if (width <= 0.0f || height <= 0.0f) return currentScale;

            // Spins on InitIfNecessary until the media file reports initialized, blocking the
            // caller until then.
            while (enrichmentPlayer.MediaFile != null && !enrichmentPlayer.MediaFile.IsInitialized())
            {
                enrichmentPlayer.MediaFile.InitIfNecessary();
            }

            float quotXY = (width / height);
            if (quotXY > 1)
                currentScale.z = currentScale.x / quotXY;
            else if (quotXY == 1)
                currentScale.z = currentScale.x;
            else
                currentScale.x = currentScale.z * quotXY;
        }

        return currentScale;
    }

    private void SetBackgroundWidthAndHeight(Vector2 input)
    {
        if (_containerBackgroundGameObject != null)
        {
            // The flag passed to GUIHelper is true in LocalScale mode and false otherwise.
            if (_activatedScaleType == ScaleType.LocalScale)
            {
                Singleton<GUIHelper>.Instance.CalculateAndSetGameObjectSizes(true, input,_containerBackgroundGameObject);
            }
            else
            {
                Singleton<GUIHelper>.Instance.CalculateAndSetGameObjectSizes(false, input, _containerBackgroundGameObject);
            }
        }
    }


    /// <summary>
    /// Counter-scales the "Ctrls_EnrichmentInteraction" controls by the inverse of the child's x
    /// and z scale so they keep their look, and gives them 150 units per scale unit: scale (2, _,
    /// 0.5) gives local scale (0.5, 2, 1) and size 300 by 75. Non-positive x or z skips it, which
    /// also avoids dividing by zero.
    /// </summary>
    private void SetEnrichmentControlsManagerWidthAndHeight(GameObject enrichment)
    {
        GameObject enrichmentControlManager =
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(enrichment,
                "Ctrls_EnrichmentInteraction");
        if (enrichmentControlManager != null)
        {
            EnrichmentControlsManager enrichmentControlsManager =
                enrichmentControlManager.GetComponent<EnrichmentControlsManager>();
            if (enrichmentControlsManager != null)
            {
                if (enrichment.transform.localScale.x > 0)
                {
                    if (enrichment.transform.localScale.z > 0)
                    {
                        float controlWidth = 150f*enrichment.transform.localScale.x;
                        float controlHeight = 150f*enrichment.transform.localScale.z;
                        enrichmentControlsManager.SetLocalScale(new Vector3((1f/enrichment.transform.localScale.x),(1f/enrichment.transform.localScale.z),1f));
                        enrichmentControlsManager.SetWidthAndHeight(controlWidth,controlHeight);

                    }
                }
            }
        }
    }

    #endregion

}
