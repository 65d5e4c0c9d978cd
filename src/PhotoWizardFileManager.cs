/*
 * Singleton that opens photo wizard file browsers. Each call clones the inactive browser template
 * found under this object, places the clone, wires the caller's submit and cancel callbacks, and
 * starts it on a home folder. Every clone is tracked and destroyed when any scene unloads. Start
 * hides the template, so only clones are seen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

public class PhotoWizardFileManager : Singleton<PhotoWizardFileManager>
{

    public enum PhotoWizardFileBrowserType
    {
        LOADMEDIA,
        VRS
    }
    public enum PhotoWizardFileBrowserFilter
    {
        VIDEOANDPICTURES,
        VRSONLY
    }
    private List<GameObject> _PhotoWizardFileBrowsers = new List<GameObject>();

    public void ShowPhotoWizardFileBrowser(GameObject Parent, UnityEngine.Events.UnityAction<List<VRMediaItem>> OnSubmit, UnityEngine.Events.UnityAction OnCancel, PhotoWizardFileBrowserType Type = PhotoWizardFileBrowserType.LOADMEDIA, List<string> preSelectedFiles = null)
    {
        string HomeFolder = string.Empty;
        if (string.IsNullOrEmpty(HomeFolder))
        {
            // The home folder comes from the MediaPaths setting. If that is empty or not an
            // existing directory, FileManager's home folder is used instead.
            HomeFolder = Singleton<SettingsManager>.Instance.GetSetting("MediaPaths", FileManager.FileBrowserFilter.VIDEOANDPICTURES.ToString());
        }
        if (string.IsNullOrEmpty(HomeFolder) || !System.IO.Directory.Exists(HomeFolder))
        {
            HomeFolder = Singleton<FileManager>.Instance.GetHomeFolder(FileManager.FileBrowserFilter.VIDEOANDPICTURES);
        }
        GameObject PhotoWizardFileBrowserPrefab = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "PhotoWizardFileBrowser");
        GameObject browserObject = GameObject.Instantiate(PhotoWizardFileBrowserPrefab);

        if (browserObject)
        {
            if (Parent != null)
            {
                // The clone keeps the template's distance from the world origin but moves along
                // the direction of the parent's position, facing away from the origin. With the
                // template at distance 3 and the parent at (0,0,10), the clone goes to (0,0,3)
                // facing +z.
                float distance = browserObject.transform.position.magnitude;
                browserObject.transform.position = Parent.transform.position.normalized * distance;
                browserObject.transform.rotation = Quaternion.LookRotation(Parent.transform.position);
            }
            else
            {
                browserObject.transform.rotation = Quaternion.LookRotation(browserObject.transform.position);
            }
            browserObject.SetActive(true);
            PhotoWizardFileBrowser browser = browserObject.GetComponent<PhotoWizardFileBrowser>();
            if (browser)
            {
                browser._onCancel.AddListener(OnCancel);
                browser._onSubmit.AddListener(OnSubmit);
                // Init runs after activation, and the browser builds its grid on its next Update.
                browser.Init(HomeFolder, Type, preSelectedFiles);
            }
            _PhotoWizardFileBrowsers.Add(browserObject);
        }
    }

    /// <summary>
    /// Subscribed to sceneUnloaded in Awake, so every tracked browser is destroyed on any scene
    /// unload, not only the scene it was opened in.
    /// </summary>
    private void CleanScene(Scene scene)
    {
        foreach (GameObject obj in _PhotoWizardFileBrowsers)
        {
            Destroy(obj);
        }
        _PhotoWizardFileBrowsers.Clear();
    }

    private void Awake()
    {
        SceneManager.sceneUnloaded += CleanScene;
    }
    // Use this for initialization
    void Start ()
    {
        // The template is only deactivated, not removed, so later calls can still find it by name,
        // clone it and activate the clone.
        GameObject PhotoWizardfileBrowser = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "PhotoWizardFileBrowser");
        if (PhotoWizardfileBrowser != null)
        {
            PhotoWizardfileBrowser.SetActive(false);
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
