/*
 * Drives the player's welcome screen: it fills ControllerManager with buttons for recent media
 * files and user experiences plus two file-browser buttons, and turns each choice into a scene
 * load. Each path stores the chosen file in ImportManager's VRMediaFile, which LoadPlayScene then
 * reads. Files other than video or picture are loaded through ExperienceManager, and the scene
 * changes only after OnLoaded reports success; videos, pictures and URLs change scene at once. The
 * experience list is rebuilt whenever ExperienceManager raises OnUpdated, and that listener is
 * removed on destroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class WelcomePlayerSceneManager : MonoBehaviour {

    private List<ExperienceManager.UserExperience> _userExperiences = new List<ExperienceManager.UserExperience>();
    private List<ExperienceManager.UserExperience> _mediaFiles = new List<ExperienceManager.UserExperience>();
    
    /// <summary>
    /// Entries flagged as URLs take the web route; others are treated as local paths and wrapped in
    /// a VRMediaFile.
    /// </summary>
    public void OpenVRX(ExperienceManager.UserExperience uExp)
    {
        if (uExp.IsUrl)
        {
            OpenURL(uExp.Path);
        }
        else
        {
            Singleton<ImportManager>.Instance.VRMediaFile = new VRMediaFile(new FileInfo(uExp.Path));
            LoadPlayScene();
        }
    }

    public void OpenURL(String url)
    {
        // Maps a page address onto the autoplay file beside it: spaces and '#' are trimmed from
        // both ends, then the index page name is replaced, e.g. "app/index.html#" becomes
        // "app/StreamingAssets/autoplay.vrx".
        url = url.Trim(' ', '#');
        Singleton<ImportManager>.Instance.VRMediaFile = new VRMediaFile();
        // Replace is case-sensitive, so only these four spellings are mapped; the .html forms run
        // before the .htm forms, otherwise "index.html" would become
        // "StreamingAssets/autoplay.vrxl".
        url = url.Replace("Index.html", "StreamingAssets/autoplay.vrx");
        url = url.Replace("Index.htm", "StreamingAssets/autoplay.vrx");
        url = url.Replace("index.html", "StreamingAssets/autoplay.vrx");
        url = url.Replace("index.htm", "StreamingAssets/autoplay.vrx");

        Singleton<ImportManager>.Instance.VRMediaFile.FullPath = url;
        Singleton<ImportManager>.Instance.VRMediaFile.Name = "autoplay.vrx";
        Singleton<ImportManager>.Instance.VRMediaFile.SetTypeFromExt("vrx");
        Singleton<ImportManager>.Instance.VRMediaFile.CreationTime = System.DateTime.Now;

        // Passed with isTemporary false, so the autoplay flag is written to the settings file
        // before the scene changes.
        Singleton<SettingsManager>.Instance.SetSetting("Start", "Autoplay", bool.TrueString, false);

        // Changes scene directly, without the existence check that LoadPlayScene makes.
        LevelManager.LoadPlayerPlayScene();
    }

    /// <summary>
    /// Same as opening the file, but first sets the play scene's networking mode to host;
    /// JoinLivePresentation does the same as client.
    /// </summary>
    public void StartLivePresentation(ExperienceManager.UserExperience uExp)
    {
        Singleton<ImportManager>.Instance.VRMediaFile = new VRMediaFile(new FileInfo(uExp.Path));
        Singleton<PlaySceneManager>.Instance.ActualNetworkingMode = PlaySceneManager.NetworkingMode.Host;
        LoadPlayScene();
    }

    public void JoinLivePresentation(ExperienceManager.UserExperience uExp)
    {
        Singleton<ImportManager>.Instance.VRMediaFile = new VRMediaFile(new FileInfo(uExp.Path));
        Singleton<PlaySceneManager>.Instance.ActualNetworkingMode = PlaySceneManager.NetworkingMode.Client;
        LoadPlayScene();
    }

    /// <summary>
    /// The file is stored even when null or missing, but only an existing file is added to the
    /// recent media list and opens the scene.
    /// </summary>
    public void OpenMediaFile(VRMediaFile mediaFile)
    {
        Singleton<ImportManager>.Instance.VRMediaFile = mediaFile;
        if(Singleton<ImportManager>.Instance.VRMediaFile != null && Singleton<ImportManager>.Instance.VRMediaFile.Exists())
        {
            Singleton<ExperienceManager>.Instance.AddMediaFile(mediaFile.FullPath);
            LevelManager.LoadPlayerPlayScene();
        }
    }

    /// <summary>
    /// Removes the file from disk if present, drops the entry from ExperienceManager, then redraws
    /// the list right away.
    /// </summary>
    public void DeleteVRX(ExperienceManager.UserExperience uExp)
    {
        if (File.Exists(uExp.Path))
        {
            File.Delete(uExp.Path);
        }

        Singleton<ExperienceManager>.Instance.RemoveExperience(uExp);

        BuildUserExperiencesControls();
    }

    // Use this for initialization
    void Start () {
        // Subscribing first makes later experience changes redraw the list; OnDestroy removes this
        // listener.
        Singleton<ExperienceManager>.Instance.OnUpdated.AddListener(BuildUserExperiencesControls);

        Singleton<ControllerManager>.Instance.HideAllElements();

        Singleton<ControllerManager>.Instance.SetHeadline(Singleton<LocalizationManager>.Instance.GetString("ProductNamePlay", "BELRINOR VR-X Player"), string.Empty);

        Singleton<ControllerManager>.Instance.SetPosition(ControllerManager.GetDefaultControllerPosition_World());

        BuildMediaFilesControls();

        // open button
        Singleton<ControllerManager>.Instance.AddButton("Player_PlayFile", "OpenFile", ShowMediaFileBrowser);

        // settings
        Singleton<ControllerManager>.Instance.AddSettingsControl("Button_Settings");

        // vrx user experiences
        Singleton<ControllerManager>.Instance.AddSeparator("SEPARATOR_WELCOME", Singleton<LocalizationManager>.Instance.GetString("Header_Recent_Playlist", string.Empty), Singleton<LocalizationManager>.Instance.GetString("Header_Recent_Projects", string.Empty), Singleton<LocalizationManager>.Instance.GetString("Header_Download_VRCreate_Text", string.Empty), Singleton<LocalizationManager>.Instance.GetString("Header_Download_VRCreate_Linktext", string.Empty));
        Singleton<ControllerManager>.Instance.AddButton("Player_PlayProject", "OpenFile", ShowVRXFileBrowser);

        BuildUserExperiencesControls();        

        Singleton<ExperienceManager>.Instance.ActivateLivePresentationListening();
    }

    void OnDestroy()
    {
        // Checks IsInstanceAlive before touching Instance, because the ExperienceManager may
        // already be gone during teardown.
        if (Singleton<ExperienceManager>.IsInstanceAlive())
        {
            Singleton<ExperienceManager>.Instance.OnUpdated.RemoveListener(BuildUserExperiencesControls);
        }
    }

    /// <summary>
    /// Hides the previous VRX controls first, so repeated calls from OnUpdated replace the list
    /// instead of stacking it.
    /// </summary>
    private void BuildUserExperiencesControls()
    {
        // remove all vrx controls
        Singleton<ControllerManager>.Instance.HideAllElementsOfType(ControllerItem.ItemType.VRX);

        _userExperiences = Singleton<ExperienceManager>.Instance.GetUserExperiences();
        // Shows at most the first five experiences, e.g. with 8 entries only indices 0 to 4.
        for (int i = 0; i < Math.Min(_userExperiences.Count, 5); i++)
        {
            // Declared inside the loop, so each lambda captures its own entry; a plain click and
            // the edit sub-button both open it.
            var uExp = _userExperiences[i];
            var path = Path.GetFullPath(uExp.Path);
            ControllerManager.VRXControlCallback callbacks = new ControllerManager.VRXControlCallback
            {
                onClick = () => { OpenVRX(uExp); },
                onSubEditClick = () => { OpenVRX(uExp); },
                onSubLivePresentationClick = () => { StartLivePresentation(uExp); },
                onSubDeleteClick = () => { DeleteVRX(uExp); },
                onSubJoinLivePresentationClick = () => { JoinLivePresentation(uExp); }
            };

            // vrx
            Singleton<ControllerManager>.Instance.AddVRXControl(path, uExp, callbacks);
        }

        // Relays out the rows under the separator once the VRX controls have changed.
        Singleton<ControllerManager>.Instance.RebuildLineLayout("SEPARATOR_WELCOME", true);
    }

    private void BuildMediaFilesControls()
    {
        // remove all media file controls
        Singleton<ControllerManager>.Instance.HideAllElementsOfType(ControllerItem.ItemType.MediaFile);

        _mediaFiles = Singleton<ExperienceManager>.Instance.GetMediaFiles();
        if (_mediaFiles.Count > 0)
        {        
            // Takes the last five media files, e.g. 8 files give start 3 and count 5 (indices 3 to
            // 7), and 3 files give start 0 and count 3.
            int minIndex = Math.Max(_mediaFiles.Count - 5, 0);
            int maxRange = Math.Min(_mediaFiles.Count, 5);

            List<ExperienceManager.UserExperience> mediaFiles = _mediaFiles.GetRange(minIndex, maxRange);

            foreach (var uExp in mediaFiles)
            {
                // Resolved once when the list is built; the click passes this object to
                // OpenMediaFile, which ignores a null or missing file.
                VRMediaFile vrmf = Singleton<FileManager>.Instance.GetVRMediaFileFromPath(uExp.Path);

                var path = Path.GetFullPath(uExp.Path);

                ControllerManager.MediaFileButtonCallback callbacks = new ControllerManager.MediaFileButtonCallback
                {
                    onClick = () => { OpenMediaFile(vrmf); }
                };

                // media file
                Singleton<ControllerManager>.Instance.AddMediaFileButton(path, uExp.Path, callbacks);
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
    }

    #region Import
    /// <summary>
    /// Hides the controller while the browser is open; submit and cancel both show it again.
    /// </summary>
    public void ShowVRXFileBrowser()
    {
        Singleton<ControllerManager>.Instance.Hide();
        Singleton<FileManager>.Instance.ShowFileBrowser
        (
            null,
            FileBrowser_OnVRXSubmit,
            FileBrowser_OnCancel,
            FileManager.FileBrowserType.LOAD,
            FileManager.FileBrowserFilter.VRXONLY,
            true,
            false
        );
    }

    public void ShowMediaFileBrowser()
    {
        Singleton<ControllerManager>.Instance.Hide();
        Singleton<FileManager>.Instance.ShowFileBrowser
        (
            null,
            FileBrowser_OnMediaSubmit,
            FileBrowser_OnCancel,
            FileManager.FileBrowserType.LOAD,
            FileManager.FileBrowserFilter.VIDEOANDPICTURES,
            true,
            true
        );
    }

    private void FileBrowser_OnCancel()
    {
        Singleton<ControllerManager>.Instance.Show();
    }

    private void FileBrowser_OnVRXSubmit(List<VRMediaItem> items)
    {
        Singleton<ControllerManager>.Instance.Show();
        // Only the first selected item is used, and only when it is a file.
        if (items.Count > 0 && items[0].Type == VRMediaItem.MediaItemType.FILE)
        {
            Singleton<ImportManager>.Instance.VRMediaFile = items[0].FileItem;
            LoadPlayScene();
        }
    }

    private void FileBrowser_OnMediaSubmit(List<VRMediaItem> items)
    {
        Singleton<ControllerManager>.Instance.Show();
        if (items.Count > 0 && items[0].Type == VRMediaItem.MediaItemType.FILE)
        {
            VRMediaItem mediaItem = items[0];
            // Records the file in the recent media list before opening it.
            Singleton<ExperienceManager>.Instance.AddMediaFile(mediaItem.FileItem.FullPath);

            OpenMediaFile(mediaItem.FileItem);
        }
    }

    private void LoadPlayScene()
    {
        VRMediaFile mediaFile = Singleton<ImportManager>.Instance.VRMediaFile;

        if (mediaFile != null && mediaFile.Exists())
        {
            // Anything other than video or picture is an experience that must load before the
            // scene change; RemoveAllListeners clears every other OnLoaded listener so only
            // OnVRXLoaded reacts to this load.
            if (mediaFile.MediaType != MediaType.Video && mediaFile.MediaType != MediaType.Picture)
            {
                Singleton<ExperienceManager>.Instance.OnLoaded.RemoveAllListeners();
                Singleton<ExperienceManager>.Instance.OnLoaded.AddListener(OnVRXLoaded);
                Singleton<ExperienceManager>.Instance.StartLoadExperience(mediaFile.FullPath);
            }
            else
            {
                LevelManager.LoadPlayerPlayScene();
            }
        }
    }

    /// <summary>
    /// A failed load leaves the welcome screen as it is, with no further action.
    /// </summary>
    private void OnVRXLoaded(bool success, string path)
    {
        if (success)
        {
            LevelManager.LoadPlayerPlayScene();
        }
    }
    #endregion
}
