/*
 * Backs the buttons of the player build. Scene buttons delegate to LevelManager. The two open
 * buttons hide the object tagged MainCanvas and open the FileManager browser, filtered either to
 * VRX files or to videos and pictures. Both browser callbacks show the canvas again, and a
 * submitted single existing file is handed to ImportManager before the play scene loads. The
 * canvas reference is stored by the open buttons for the callbacks to use.
 */
using UnityEngine;

/// <summary>
/// Event manager for buttons in the player build.
/// </summary>
public class PlayerEventManager : MonoBehaviour 
{
    private GameObject _MainCanvas;

    // Use this for initialization
    void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	public void LoadWelcomeScene()
	{
	}

	public void LoadAccountingScene()
	{
		LevelManager.LoadPlayerAccountingScene();
	}

    public void LoadOpenVRXScene()
    {
        // The reference must be stored before hiding the canvas, since the callbacks need it to
        // show the canvas again.
        _MainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
        if (_MainCanvas)
        {
            _MainCanvas.SetActive(false);
        }

        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnMediaSubmit, FileBrowser_OnCancel, FileManager.FileBrowserType.LOAD, FileManager.FileBrowserFilter.VRXONLY, true, false);
    }

    public void LoadImportScene()
    {
        _MainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
        if (_MainCanvas)
        {
            _MainCanvas.SetActive(false);
        }

        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnMediaSubmit, FileBrowser_OnCancel, FileManager.FileBrowserType.LOAD, FileManager.FileBrowserFilter.VIDEOANDPICTURES, true, false);
    }
    
    public void LoadPlayScene()
	{
        LevelManager.LoadPlayerPlayScene();
    }

	public void LoadLiveInvitationScene()
	{
		LevelManager.LoadPlayerLiveInvitationScene();
	}

	public void QuitApplication()
	{
		Application.Quit();
	}

    private void FileBrowser_OnCancel()
    {
        if (_MainCanvas)
        {
            // Any exception from reactivating the canvas is swallowed, so cancelling always
            // returns quietly.
            try { _MainCanvas.SetActive(true); }
            catch{}
        }
    }

    private void FileBrowser_OnMediaSubmit(System.Collections.Generic.List<VRMediaItem> items)
    {
        // The cached canvas reference is used here, since a tag lookup cannot find an inactive object.
        GameObject mainCanvas = _MainCanvas;
        if (mainCanvas)
        {
            mainCanvas.SetActive(true);
        }

        // Only one selected item of file type is accepted; an empty selection, several items or a
        // non-file item just restore the canvas and stay in this scene.
        if (items.Count == 1 && items[0].Type == VRMediaItem.MediaItemType.FILE)
        {
            Singleton<ImportManager>.Instance.VRMediaFile = items[0].FileItem;
            // The play scene loads only when the file stored on ImportManager is set and exists.
            if (Singleton<ImportManager>.Instance.VRMediaFile != null && Singleton<ImportManager>.Instance.VRMediaFile.Exists())
            {
                LoadPlayScene();
            }
        }
    }
}
