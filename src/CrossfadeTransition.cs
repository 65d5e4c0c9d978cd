/*
 * Freezes the current view for a crossfade. StartIt stores the speed, moves CrossCube's child
 * renderers to the FadeOut sorting layer and plays the Animation. OnTransitionStart renders Camera
 * six times into 4096x4096 half-float textures, which become CrossCube's face textures; the base
 * class then sets the animation speed and raises TransitionStart. The latest textures are kept in
 * _faceTextures and freed on the next capture, and CameraReset is registered with InputManager's
 * reset event so that event rotates the cube.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class CrossfadeTransition : TransitionBase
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
    /// Holds every texture of the latest capture, the cube texture first and then the six faces, so
    /// the next capture can release and destroy them.
    /// </summary>
    private readonly List<RenderTexture> _faceTextures = new List<RenderTexture>();

    public CrossfadeTransition()
        : base()
	{
	}


    /// <summary>
    /// Does nothing while the Animation is already playing, so a second call cannot restart it or
    /// overwrite the speed. Calls through a TransitionBase reference, as in
    /// StartTransitionInternal, get the base default of 0.5, because C# takes default arguments
    /// from the declared type.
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
        Debug.Log("OnTransitionStart - CrossFade");

        // Capture runs before the base call, so the faces already show the frozen view when the
        // animation speed is set and TransitionStart listeners run.
        CreateScreenshotCube();
        base.OnTransitionStart();
    }

    /// <summary>
    /// Counter-rotates CrossCube about world axes: for rotation (10, 30, 0) it turns the cube -30
    /// degrees around up, then 10 degrees around left.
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
        // If any of the three references is missing, nothing is captured and the cube keeps its
        // previous textures.
        if (Camera && CrossCube && CameraGameobject)
        {
            // Clearing any rotation left by CameraReset lines the cube up with the world axes the
            // captures use.
            CrossCube.transform.rotation = Quaternion.identity;
            _height = 4096;
            _width = 4096;

            Camera.forceIntoRenderTexture = true;
            // A square aspect keeps each 4096x4096 capture undistorted.
            Camera.aspect = 1;
            RenderTexture renderTextureCube = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);
            renderTextureCube.wrapMode = TextureWrapMode.Clamp;
            renderTextureCube.useDynamicScale = true;
            renderTextureCube.dimension = TextureDimension.Cube;
            Camera.targetTexture = renderTextureCube;

            CameraGameobject.SetActive(true);

            Singleton<InputManager>.Instance.ShowCursor(false);

            Camera.forceIntoRenderTexture = true;
            // Each render below points the camera along one world direction: yaw 0, 90, 180 and
            // -90 cover the sides, and pitch -90 and 90 look up and down.
            Camera.transform.eulerAngles = new Vector3(0, 0, 0);
            RenderTexture renderTextureRight = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGBHalf);

            Camera.targetTexture = renderTextureRight;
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
            Camera.Render();

            // Old textures are released and destroyed only after the new set has rendered, and the
            // faces are given the new textures just below.
            foreach (RenderTexture old in _faceTextures)
            {
                old.Release();
                Object.Destroy(old);
            }
            _faceTextures.Clear();
            _faceTextures.AddRange(new[] { renderTextureCube, renderTextureRight, renderTextureFront, renderTextureLeft, renderTextureBack, renderTextureTop, renderTextureBottom });

            // Faces are mapped by capture angle: yaw -90 goes to Left, 90 to Right, 180 to Front,
            // 0 to Back, pitch -90 to Top and 90 to Bottom.
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Left).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureBack;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Right).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureFront;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Top).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureTop;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Bottom).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureBottom;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Front).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureLeft;
            Singleton<GUIHelper>.Instance.GetChildFromGameObject(CrossCube, Back).GetComponentInChildren<Renderer>().material.mainTexture = renderTextureRight;

            Singleton<InputManager>.Instance.ShowCursor(true);
            CameraGameobject.SetActive(false);

            // Clearing all listeners first keeps a single CameraReset registered however many
            // transitions run, and also drops any listener another transition added.
            Singleton<InputManager>.Instance._resetCamera.RemoveAllListeners();
            Singleton<InputManager>.Instance._resetCamera.AddListener(CameraReset);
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

    /// <summary>
    /// Only a Renderer on each returned object itself is changed, not on its children; objects
    /// without one are skipped, and renderers already on FadeOut are left alone.
    /// </summary>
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
}
