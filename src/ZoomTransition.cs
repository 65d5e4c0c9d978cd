/*
 * Freezes the current view like the crossfade and turns it toward a connector. OnTransitionStart
 * renders Camera in six directions onto CrossCube's faces, then finds the object named by
 * TransitionData.ConnectorID and stores the rotation from the main camera's forward toward it. In
 * VR controller or mobile touch mode, Update then rebuilds the cube's rotation every frame from
 * that angle scaled by RotValue, until OnTransitionMid stops it. Update always ends with the base
 * update, so the continue and end timers keep running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class ZoomTransition : TransitionBase
{
    public GameObject CrossCube;

    public GameObject CameraGameobject;
    public Camera Camera;

    private const string Left = "Left";
    private const string Right = "Right";
    private const string Top = "Top";
    private const string Bottom = "Bottom";
    private const string Front = "Front";
    private const string Back = "Back";
    private const string Video = "Video";

    private const string LeftVideoSphere = "EnrichmentVideoLeftSphere";
    private const string RightVideoSphere = "EnrichmentVideoRightSphere";
    private const string LeftPictureSphere = "EnrichmentPictureLeftSphere";
    private const string RightPictureSphere = "EnrichmentPictureRightSphere";
    //Crossfade
    private int _width = Screen.width;
    private int _height = Screen.height;

    /// <summary>
    /// Scale for the stored turn, read every frame while rotating: 0 leaves the cube unrotated, 1
    /// applies the whole folded angle.
    /// </summary>
    public float RotValue;
    private bool _rotate = false;
    private Vector3 _rotValues = Vector3.zero;
    /// <summary>
    /// Holds the six face textures of the latest capture; they are destroyed when the next capture
    /// starts.
    /// </summary>
    private readonly List<RenderTexture> _screenshotTextures = new List<RenderTexture>();

    public ZoomTransition()
        : base()
	{
	}


    /// <summary>
    /// Does nothing while the Animation is playing. Through a TransitionBase reference the default
    /// argument is the base's 0.5, not 0.3.
    /// </summary>
    public override void StartIt(float Speed = 0.3f)
    {
        if (Animation && !Animation.isPlaying)
        {
            DefaultTransitionSpeed = Speed;

            SetSortingLayer();

            Animation.Play();
        }
    }

    public override void OnTransitionStart()
    {
        Debug.Log("OnTransitionStart - ZoomIn");

        CreateScreenshotCube();
        base.OnTransitionStart();

        // In any other input mode _rotate stays false and the cube is not turned.
        if (Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.VRControllerMode || Singleton<InputManager>.Instance.GetInputMode() == InputManager.InputMode.MobileTouchMode)
        {
            _rotate = true;
        }
    }

    public override void OnTransitionMid()
    {
        // Stopping rotation first leaves the cube at its last applied angle while the base pauses
        // the animation.
        _rotate = false;

        base.OnTransitionMid();
    }

    /// <summary>
    /// Same counter-rotation as the crossfade: rotation (10, 30, 0) turns the cube -30 degrees
    /// around up, then 10 degrees around left.
    /// </summary>
    private void CameraReset(Vector3 rotation)
    {
        if (CrossCube != null)
        {
            CrossCube.transform.Rotate(Vector3.up, -rotation.y, Space.World);
            CrossCube.transform.Rotate(Vector3.left, rotation.x, Space.World);
        }
    }

    private void CreateScreenshotCube()
    {
        if (Camera && CrossCube && CameraGameobject)
        {
            CrossCube.transform.rotation = Quaternion.identity;
            // Old textures are destroyed while the faces still reference them; the faces get new
            // textures further down.
            foreach (RenderTexture rt in _screenshotTextures)
            {
                UnityEngine.Object.Destroy(rt);
            }
            _screenshotTextures.Clear();
            _height = 4096;
            _width = 4096;

            Camera.forceIntoRenderTexture = true;
            Camera.aspect = 1;
            RenderTexture renderTextureCube = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);
            renderTextureCube.wrapMode = TextureWrapMode.Clamp;
            renderTextureCube.useDynamicScale = true;
            renderTextureCube.dimension = TextureDimension.Cube;
            Camera.targetTexture = renderTextureCube;

            CameraGameobject.SetActive(true);

            Singleton<InputManager>.Instance.ShowCursor(false);

            Camera.forceIntoRenderTexture = true;
            Camera.transform.eulerAngles = new Vector3(0, 0, 0);
            RenderTexture renderTextureRight = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);

            Camera.targetTexture = renderTextureRight;
            // The cube texture is destroyed once the camera targets the first face texture, so it
            // never enters _screenshotTextures.
            UnityEngine.Object.Destroy(renderTextureCube);
            Camera.Render();

            Camera.transform.eulerAngles = new Vector3(0, 90, 0);
            RenderTexture renderTextureFront = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);

            Camera.targetTexture = renderTextureFront;
            Camera.Render();

            Camera.transform.eulerAngles = new Vector3(0, 180, 0);
            RenderTexture renderTextureLeft = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);

            Camera.targetTexture = renderTextureLeft;
            Camera.Render();

            Camera.transform.eulerAngles = new Vector3(0, -90, 0);
            RenderTexture renderTextureBack = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);

            Camera.targetTexture = renderTextureBack;
            Camera.Render();

            Camera.transform.eulerAngles = new Vector3(-90, 0, 0);
            RenderTexture renderTextureTop = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);

            Camera.targetTexture = renderTextureTop;
            Camera.Render();

            Camera.transform.eulerAngles = new Vector3(90, 0, 0);
            RenderTexture renderTextureBottom = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);

            Camera.targetTexture = renderTextureBottom;
            _screenshotTextures.AddRange(new[] { renderTextureRight, renderTextureFront, renderTextureLeft, renderTextureBack, renderTextureTop, renderTextureBottom });
            Camera.Render();

            // Faces are mapped by capture angle: yaw -90 to Left, 90 to Right, 180 to Front, 0 to
            // Back, pitch -90 to Top and 90 to Bottom.
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Left).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureBack;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Right).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureFront;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Top).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureTop;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Bottom).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureBottom;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Front).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureLeft;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Back).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureRight;

            Singleton<InputManager>.Instance.ShowCursor(true);
            CameraGameobject.SetActive(false);

            // Clearing all listeners first keeps one CameraReset registered and drops any listener
            // added by another transition.
            Singleton<InputManager>.Instance._resetCamera.RemoveAllListeners();
            Singleton<InputManager>.Instance._resetCamera.AddListener(CameraReset);

            // An object named by the connector Guid string must exist; if Find returns null,
            // reading its transform throws and no rotation is stored.
            Vector3 target = GameObject.Find(TransitionData.ConnectorID.ToString()).transform.position;
            float length = target.magnitude;
            Vector3 scaledForward = Camera.main.transform.forward.normalized * length;

            // Euler angles come back in the 0 to 360 range, which Update folds into a signed turn.
            _rotValues = Quaternion.FromToRotation(scaledForward, target).eulerAngles;
        }
    }

    private GameObject GetCurrentBackgroundGO()
    {
        List<System.Guid> eList = Singleton<Experience>.Instance.EnumerateAllEnrichments(MediaType.All);
        GameObject eGO = null;
        foreach (System.Guid e in eList)
        {
            if (Singleton<Experience>.Instance.GetEnrichment(e).IsBackgroundMedia)
            {
                eGO = GameObject.Find(e.ToString());
                if (eGO)
                {
                    break;
                }
            }

        }
        return eGO;
    }

    private void SetSortingLayer()
    {
        List<GameObject> enrichments = Singleton<GUIHelper>.Instance.GetChildsFromGameObject(CrossCube);
        foreach (GameObject e in enrichments)
        {
            Renderer renderer = e.GetComponent<Renderer>();

            if (renderer != null && !renderer.sortingLayerName.Equals("FadeOut"))
            {
                renderer.sortingLayerName = "FadeOut";
            }
        }
    }

    public void Update()
    {
        if (_rotate)
        {
            // Resetting to identity each frame makes the rotation follow the current RotValue
            // instead of adding up across frames.
            CrossCube.transform.rotation = Quaternion.identity;

            // Angles above 180 are folded: y = 300 with RotValue 0.5 turns +30 degrees, while y =
            // 40 turns -20 degrees, so both turn against the stored angle.
            if (_rotValues.y > 180)
            {
                CrossCube.transform.Rotate(Vector3.up, (360 - _rotValues.y) * RotValue, Space.World);
            }
            else
            {
                CrossCube.transform.Rotate(Vector3.up, -_rotValues.y * RotValue, Space.World);
            }
            
            if (_rotValues.x > 180)
            {
                CrossCube.transform.Rotate(Vector3.right, (360 - _rotValues.x) * RotValue, Space.World);
            }
            else
            {
                CrossCube.transform.Rotate(Vector3.right, -_rotValues.x * RotValue, Space.World);
            }

            if (_rotValues.z > 180)
            {
                CrossCube.transform.Rotate(Vector3.forward, (360 - _rotValues.z) * RotValue, Space.World);
            }
            else
            {
                CrossCube.transform.Rotate(Vector3.forward, -_rotValues.z * RotValue, Space.World);
            }
        }

        // Calls the hidden base Update so the continue-transition and end-event timers still run.
        base.Update();
    }
}
