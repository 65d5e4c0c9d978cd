/*
 * Abstract base that, once enabled, turns an object into an edge-of-view marker whenever it leaves
 * the main camera's viewport. Each Update projects the object to viewport coordinates. On leaving
 * view it saves the transform, shrinks the object by ScaleFactor and calls the subclass activation
 * hook, then repositions it at the screen edge every frame. When the saved position is back in
 * view, the saved transform is restored and the deactivation hook runs. Subclasses supply the two
 * hooks, and an overriding Update must call the base to keep this behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class OffscreenMarker : MonoBehaviour, IOffscreenMarker
{
    private bool _enableOffscreenMarkerMode = false;
    private bool _isInOffscreenMarkerMode = false;
    private GameObject _offscreenMarkerGameObject;

    private Sprite _offScreenMarkerSprite;
    private Texture _offScreenMarkerRawTexture;
    /// <summary>
    /// Multiplies the saved local scale while in marker mode; for example, a scale of (1,1,1)
    /// becomes (0.8,0.8,0.8).
    /// </summary>
    private float _scaleFactor = 0.8f;

    /// <summary>
    /// Distance of the saved position from the world origin, reused as the marker's radius so it
    /// stays at the object's original distance.
    /// </summary>
    private float _origLength;
    private Vector3 _origScale;
    private Vector3 _origPosition;
    private Quaternion _origRotation;

    #region Properties

    public bool EnableOffscreenMarkerMode
    {
        get { return _enableOffscreenMarkerMode; }
        set { _enableOffscreenMarkerMode = value; }
    }

    public GameObject OffscreenMarkerGameObject
    {
        get {return _offscreenMarkerGameObject; }
        set { _offscreenMarkerGameObject = value; }
    }

    public Sprite OffScreenMarkerSprite
    {
        get { return _offScreenMarkerSprite; }
        set { _offScreenMarkerSprite = value; }
    }

    public Texture OffScreenMarkerRawTexture
    {
        get { return _offScreenMarkerRawTexture; }
        set { _offScreenMarkerRawTexture = value; }
    }

    public float ScaleFactor
    {
        get { return _scaleFactor; }
        set { _scaleFactor = value; }
    }

    public bool IsInOffscreenMarkerMode
    {
        get { return _isInOffscreenMarkerMode; }
    }

    #endregion

    #region Template Methods

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        if (_enableOffscreenMarkerMode)
        {
            if (OffscreenMarkerGameObject == null)
            {
                // Without an explicit target the component's own object becomes the marker.
                OffscreenMarkerGameObject = gameObject;
            }

            // While in marker mode the view test uses the stored original position rather than the
            // current one, so the marker's own edge position cannot make the object count as in view.
            Vector3 viewPos = Camera.main.WorldToViewportPoint(IsInOffscreenMarkerMode ? _origPosition : OffscreenMarkerGameObject.transform.position);

            if (!IsInView(viewPos))
            {
                if(!IsInOffscreenMarkerMode)
                {
                    // Activation happens once per excursion, so the saved transform is captured
                    // before the first move and is not overwritten by marker positions.
                    ActivateOffscreenMarkerMode();
                }

                MoveOffscreenMarker(viewPos);
            }
            else
            {
                if (IsInOffscreenMarkerMode)
                {
                    DeActivateOffscreenMarkerMode();
                }
            }
        }
    }

    public abstract void OnActivateOffscreenMarker();

    public abstract void OnDeActivateOffscreenMarker();
    
    #endregion
    
    #region Private Methods

    private void ActivateOffscreenMarkerMode()
    {
        _isInOffscreenMarkerMode = true;

        if (_offscreenMarkerGameObject != null)
        {
            _origPosition = _offscreenMarkerGameObject.transform.position;
            _origRotation = _offscreenMarkerGameObject.transform.rotation;
            _origScale = _offscreenMarkerGameObject.transform.localScale;

            _origLength = _origPosition.magnitude;

            _offscreenMarkerGameObject.transform.localScale = _scaleFactor * _origScale;
        }

        OnActivateOffscreenMarker();
    }

    private void DeActivateOffscreenMarkerMode()
    {
        _isInOffscreenMarkerMode = false;

        if (_offscreenMarkerGameObject != null)
        {
            _offscreenMarkerGameObject.transform.position = _origPosition;
            _offscreenMarkerGameObject.transform.rotation = _origRotation;
            _offscreenMarkerGameObject.transform.localScale = _origScale;
        }

        OnDeActivateOffscreenMarker();
    }

    /// <summary>
    /// Requires x and y inside 0 to 1 and a positive depth, since a point behind the camera can
    /// still project inside that range.
    /// </summary>
    private bool IsInView(Vector3 ViewPoint)
    {
        if(ViewPoint.x >= 0.0f && ViewPoint.x <= 1.0f && ViewPoint.y >= 0.0f && ViewPoint.y <= 1.0f)
        {
            return ViewPoint.z > 0.0f ? true : false;
        }

        return false;
    }

    private void MoveOffscreenMarker(Vector3 viewPos)
    {
        //UI positions
        float sideMargin = 0.15f;
        float verticalMargin = 0.2f;
        
        // In mouse mode the margins drop to zero, so the marker sits right at the viewport edge.
        if (InputManager.Instance.GetInputMode() == InputManager.InputMode.MouseMode)
        {
            sideMargin = 0f;
            verticalMargin = 0f;
        }

        // Points that are in front of the camera and horizontally within view are off the top or
        // bottom, so they are centred horizontally and pinned near that edge; for example, (0.3,
        // -0.4, 5) in touch mode becomes (0.5, 0.2, 5).
        if (viewPos.x < 1.0f && viewPos.x > 0.0f && viewPos.z > 0.0f)
        {
            viewPos.x = 0.5f;

            if (viewPos.y < 0.0f)
            {
                viewPos.y = verticalMargin;
            }
            else
            {
                viewPos.y = 1.0f - verticalMargin;
            }
        }
        else if ((viewPos.x > 1.0f && viewPos.z > 0.0f) || (viewPos.x < 0.0f && viewPos.z < 0.0f))
        {
            viewPos.y = 0.5f;
            viewPos.x = 1.0f - sideMargin;

            if(viewPos.z <= Camera.main.nearClipPlane)
            {
                // A negative depth is flipped positive so the viewport point unprojects in front
                // of the camera rather than behind it.
                viewPos.z = System.Math.Abs(viewPos.z);
            }
        }
        else
        {
            // Every remaining case goes to the left edge, including points behind the camera whose
            // x falls between 0 and 1.
            viewPos.y = 0.5f;
            viewPos.x = 0.0f + sideMargin;

            if (viewPos.z <= Camera.main.nearClipPlane)
            {
                viewPos.z = System.Math.Abs(viewPos.z);
            }
        }


        // The unprojected point is used only as a direction from the world origin and scaled to
        // the original distance, so the marker stays on a sphere of that radius.
        _offscreenMarkerGameObject.transform.position = Camera.main.ViewportToWorldPoint(viewPos).normalized * _origLength;
        _offscreenMarkerGameObject.transform.LookAt(Camera.main.transform.position);

    }

    #endregion
}
