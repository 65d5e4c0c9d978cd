/*
 * Builds the welcome-scene menu on a shared controller and routes each menu choice to opening,
 * creating or deleting experience files before switching scenes. Start builds the menu, then, once
 * per process, checks the command line for a photo wizard file list. Menu buttons open file
 * browsers. Their submit callbacks clear the shared Experience, then either set its path or load
 * it through ExperienceManager, and then load an edit scene. Cancel only shows the controller
 * again. Loading from disk is asynchronous, and the scene changes only when OnExperienceLoaded
 * reports success.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using System;
using System.IO;
using System.Text;
/**
 * \class WelcomeSceneManager
 * 
 * Description:
 * This class is responsible for configuring the settings menus in the welcome scene.
 */

public class WelcomeSceneManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it keeps its value when the welcome scene is loaded again. The command line is
    /// processed only on the first Start in the process.
    /// </summary>
    private static bool _photoWizardCommandLineChecked = false;

    List<GameObject> _openUserVRXbuttons = new List<GameObject>();
    /// <summary>
    /// Refreshed from ExperienceManager every time the recent-project controls are rebuilt.
    /// </summary>
    List<ExperienceManager.UserExperience> _userExperiences = new List<ExperienceManager.UserExperience>();

    // Use this for initialization
    void Start()
    {
        BuildWelcomeController();
        if (!_photoWizardCommandLineChecked)
        {
            CheckForPhotoWizardCommandline();
            _photoWizardCommandLineChecked = true;
        }
    }

    void CheckForPhotoWizardCommandline()
    {
        // Photo Wizard command line looks like this:
        // <path to executable> -PhotoWizard <file path>
        // The file holds the photo paths, separated by ';'
        // e.g. PhotoStoryVR.exe -PhotoWizard "C:\Users\User\Documents\PhotoWizardFiles.vrpanofiles"
        string[] args = Environment.GetCommandLineArgs();
        bool hasPhotoWizard = false;

        foreach (string arg in args)
        {
            string argCL = arg.ToLower();
            // Matching is case-insensitive and by substring, so "-PhotoWizard" and "--photowizard"
            // both set the flag. Every later argument that names an existing file is read as a
            // list, and the lowercased argument is the path used.
            if (argCL.Contains("photowizard"))
            {
                hasPhotoWizard = true;
            }
            else if (hasPhotoWizard && File.Exists(argCL))
            {
                string files_string = File.ReadAllText(argCL, Encoding.UTF8);
                // RemoveEmptyEntries drops blank segments. "a.jpg;;b.jpg;" gives two entries, and
                // each is trimmed and kept only if that file exists.
                string[] filelist_string = files_string.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                List<string> files = new List<string>();
                foreach (string file in filelist_string)
                {
                    string f = file.Trim();
                    if (File.Exists(f))
                        files.Add(f);
                }

                // The wizard opens only if at least one listed file exists. An empty or fully
                // invalid list is ignored silently.
                if (files.Count > 0)
                    OpenPhotoWizard(files);
            }
        }
    }

    public void BuildWelcomeController()
    {
        // Resets the shared controller (room items removed, everything hidden) before the welcome
        // items are added.
        Singleton<ControllerManager>.Instance.DestroyAllElementsOfType(ControllerItem.ItemType.Room);
        Singleton<ControllerManager>.Instance.HideAllElements();
        Singleton<ControllerManager>.Instance.SetHeadline(BuildProductInfo.ProductName);
        Singleton<ControllerManager>.Instance.SetPosition(ControllerManager.GetDefaultControllerPosition_World());

        Singleton<ControllerManager>.Instance.AddSettingsControl("Button_Settings");

        // The tutorial button appears only when the localized Tutorial_URL string is non-empty, so
        // a language without a URL gets no button.
        if (!string.IsNullOrEmpty(GetTutorialURL()))
            Singleton<ControllerManager>.Instance.AddButton("Button_Tutorial", "ic_presentation_play_black", OpenTutorial);

        Singleton<ControllerManager>.Instance.AddButton("Button_NewVRX", "NewProject", OpenNewProject);
        if (BuildProductInfo.ProductType == BuildProductInfo.eProductType.photostoryvr)
            Singleton<ControllerManager>.Instance.AddButton("Button_NewWizardVRX", "PhotoWizard", () => { this.OpenPhotoWizard(); });

        Singleton<ControllerManager>.Instance.AddButton("Button_OpenVRX", "OpenFile", ShowVRXFileBrowser);
        // RebuildLineLayout later refers to this separator by name to lay out the recent-project
        // entries under it.
        Singleton<ControllerManager>.Instance.AddSeparator("SEPARATOR_WELCOME", "", Singleton<LocalizationManager>.Instance.GetString("Header_Recent_Projects"), "", "");
        BuildUserExperiencesControls();
    }
    private void BuildUserExperiencesControls()
    {
        ushort user_count = 0;
        // Old entries are hidden first, so a rebuild after a deletion does not show stale
        // controls.
        Singleton<ControllerManager>.Instance.HideAllElementsOfType(ControllerItem.ItemType.VRX);
        _userExperiences = Singleton<ExperienceManager>.Instance.GetUserExperiences();
        // At most five entries are shown, and URL entries are skipped without counting. With two
        // URLs first followed by six files, i runs from 0 to 6 and shows the files at indices 2 to
        // 6.
        for (ushort i = 0; user_count < 5 && i < _userExperiences.Count; ++i)
        {
            ExperienceManager.UserExperience uExp = _userExperiences[i];
            string valid_filename = Path.GetFullPath(uExp.Path);
            valid_filename.Replace(Path.AltDirectorySeparatorChar.ToString(), "_");
            valid_filename.Replace(Path.DirectorySeparatorChar.ToString(), "_");
            valid_filename.Replace(Path.PathSeparator.ToString(), "_");
            valid_filename.Replace(Path.VolumeSeparatorChar.ToString(), "_");

            ControllerManager.VRXControlCallback callback = new ControllerManager.VRXControlCallback();
            // uExp is declared inside the loop, so each closure captures its own entry. The main
            // click and the edit sub-button both open it.
            callback.onClick = (() => { OpenVRX(uExp); });
            callback.onSubEditClick = (() => { OpenVRX(uExp); });
            callback.onSubDeleteClick = (() => { DeleteVRX(uExp); });
            if (!uExp.IsUrl)
            {
                Singleton<ControllerManager>.Instance.AddVRXControl(valid_filename, uExp, callback, true);
                user_count++;
            }

        }
        Singleton<ControllerManager>.Instance.RebuildLineLayout("SEPARATOR_WELCOME");
    }
    private void Update()
    {

    }

    public void OpenVRX(ExperienceManager.UserExperience uExp)
    {
        // Loads from disk when nothing is loaded or a different file is loaded. If the same path
        // is already in memory, the editor opens directly without reloading.
        if (Singleton<Experience>.Instance == null || Singleton<Experience>.Instance.FilePath != uExp.Path)
            StartLoadExperience(uExp.Path);
        else
            LevelManager.LoadWorldEditScene();
    }
    public void DeleteVRX(ExperienceManager.UserExperience uExp)
    {
        // The file is deleted before the entry is removed from the list, and then the list is
        // rebuilt so the menu matches.
        File.Delete(uExp.Path);
        Singleton<ExperienceManager>.Instance.RemoveExperience(uExp);
        BuildUserExperiencesControls();
    }

    void StartLoadExperience(string path)
    {
        // Clearing all listeners first means repeated loads never stack callbacks, and only
        // OnExperienceLoaded reacts to this load.
        Singleton<ExperienceManager>.Instance.OnLoaded.RemoveAllListeners();
        Singleton<ExperienceManager>.Instance.OnLoaded.AddListener(OnExperienceLoaded);

        Singleton<ExperienceManager>.Instance.StartLoadExperience(path);
    }

    private void OnExperienceLoaded(bool success, string path)
    {
        // On failure nothing happens here, so the user stays in the welcome scene.
        if (success)
        {
            LevelManager.LoadWorldEditScene();
        }
    }

    private void OnNewVRXCreated(string path)
    {
        // The menu is rebuilt first, so it is current if the wizard returns without a scene
        // change.
        BuildWelcomeController();

        if (Singleton<Experience>.Instance == null || Singleton<Experience>.Instance.FilePath != path)
        {
            Singleton<Experience>.Instance.Clear();
            StartLoadExperience(path);
        }
        else
        {
            LevelManager.LoadWorldEditScene();
        }
    }

    public void OpenPhotoWizard(List<string> files = null)
    {
        // Tracks true for a start from the menu button and false for a start from the command
        // line.
        Singleton<UATracker>.Instance.Track_PhotostoryWizard(files == null);
        // The wizard object is looked up under this game object even while inactive.
        GameObject photoWizard = Singleton<GUIHelper>.Instance.FindInactiveObject(this.gameObject, "PhotoWizard");
        if (photoWizard != null)
        {
            var psWizard = photoWizard.GetComponent<PhotoStoryWizardSceneManager>();
            if (psWizard)
            {
                psWizard.OnVRXGenerated.AddListener(OnNewVRXCreated);
                psWizard.StartWizard(files);
            }
        }
    }

    string GetTutorialURL()
    {
        return Singleton<LocalizationManager>.Instance.GetString("Tutorial_URL");
    }

    void OpenTutorial()
    {
        string tutorialPath = GetTutorialURL();
        if (!string.IsNullOrEmpty(tutorialPath))
            Application.OpenURL(GetTutorialURL());
    }

    void OpenNewProject()
    {
        Singleton<ControllerManager>.Instance.Hide();
        // SAVE mode, so the user picks a path for a new project rather than an existing file.
        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnNewVRXSubmit, FileBrowser_OnCancel, FileManager.FileBrowserType.SAVE, FileManager.FileBrowserFilter.VRXONLY, false, false);
    }

    public void ShowVRXFileBrowser()
    {
        Singleton<ControllerManager>.Instance.Hide();
        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnVRXSubmit, FileBrowser_OnCancel, FileManager.FileBrowserType.LOAD, FileManager.FileBrowserFilter.VRXONLY, true, false);
    }

    public void ShowMediaFileBrowser()
    {
        Singleton<ControllerManager>.Instance.Hide();
        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnMediaSubmit, FileBrowser_OnCancel, FileManager.FileBrowserType.LOAD, FileManager.FileBrowserFilter.VIDEOANDPICTURES, false, true);
    }

    private void FileBrowser_OnCancel()
    {
        Singleton<ControllerManager>.Instance.Show();
    }
    private void FileBrowser_OnNewVRXSubmit(List<VRMediaItem> items)
    {
        Singleton<ControllerManager>.Instance.Show();
        // Only the first selected item is used, and only if it is a file.
        if (items.Count > 0 && items[0].Type == VRMediaItem.MediaItemType.FILE)
        {
            // Choosing an existing file overwrites it. The file is deleted, and an empty
            // experience is saved to the same path.
            if (items[0].FileItem.Exists())
                File.Delete(items[0].FileItem.FullPath);

            Singleton<Experience>.Instance.Clear();
            Singleton<Experience>.Instance.FilePath = items[0].FileItem.FullPath;
            ExperienceSerializer.SaveExperience(Singleton<Experience>.Instance);
            // If saving did not create the file, the save browser opens again instead of entering
            // the editor.
            if (items[0].FileItem.Exists())
                LevelManager.LoadWorldEditScene();
            else
                OpenNewProject();
        }
    }

    private void FileBrowser_OnVRXSubmit(List<VRMediaItem> items)
    {
        Singleton<ControllerManager>.Instance.Show();
        if (items.Count > 0 && items[0].Type == VRMediaItem.MediaItemType.FILE)
        {
            Singleton<Experience>.Instance.Clear();
            // A path with no file yet opens the editor with an empty experience at that path. An
            // existing file is loaded asynchronously.
            if (!items[0].FileItem.Exists())
            {
                Singleton<Experience>.Instance.FilePath = items[0].FileItem.FullPath;
                LevelManager.LoadWorldEditScene();
            }
            else
                StartLoadExperience(items[0].FileItem.FullPath);
        }
    }

    private void FileBrowser_OnMediaSubmit(List<VRMediaItem> items)
    {
        // Cleared before any rooms are added, so the new rooms start an experience from scratch.
        Singleton<Experience>.Instance.Clear();
        Singleton<ControllerManager>.Instance.Show();
        if (items.Count == 1)
        {
            // if this is a folder item, then we create a room for every file in that folder
            if (items[0].Type == VRMediaItem.MediaItemType.FILE)
            {
                Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(items[0].FileItem);
            }
            else
            {
                // The folder's Items must be filled with the media filter before they are
                // enumerated. Subfolders are skipped by the type check.
                items[0].FolderItem.FillFiles(FileManager.FileBrowserFilter.VIDEOANDPICTURES);
                foreach (var item in items[0].FolderItem.Items)
                {
                    if (item.Type == VRMediaItem.MediaItemType.FILE)
                    {
                        Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(item.FileItem);
                    }
                }
            }
        }
        else
        {
            // otherwise create rooms for each of the selected files
            foreach (var i in items)
            {
                if (i.Type == VRMediaItem.MediaItemType.FILE)
                {
                    Singleton<EditSceneManager>.Instance.AddNewRoomFromFile(i.FileItem);
                }
            }
        }
        // Called even when no room was added, for example when a folder holds no matching files.
        LevelManager.LoadEditScene();
    }
}
