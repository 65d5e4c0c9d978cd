/*
 * Runs the photo story wizard as a three-step browser flow: choose media, choose a VRS style, then
 * choose where to save. Browser callbacks only set _step. Update opens the matching browser on the
 * next frame and resets _step to NONE, so each browser opens once per step. Cancelling the style
 * or save browser moves back one step. Submitting the save path generates the experience through
 * PhotoStoryWizard and starts saving it, and OnSaved raises OnVRXGenerated when that exact path
 * saves successfully.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


public class PhotoStoryWizardSceneManager : MonoBehaviour
{
    /// <summary>
    /// Raised with the saved file path, and only after a successful save of the path chosen in this
    /// wizard.
    /// </summary>
    public OnVRXGeneratedEvent OnVRXGenerated = new OnVRXGeneratedEvent();
    private PhotoStoryWizard _wizard;
    private PhotoStoryWizardStep _step;
    private List<string> _preSelectedFiles;
    private VRS _vrsStyle;
    private string _savePath = string.Empty;

    public void StartWizard(List<string> files = null) {
        _wizard = new PhotoStoryWizard();
        _preSelectedFiles = files;

        // Exactly one preselected file skips the media browser and goes straight to style
        // selection. If the path does not resolve, an empty list is passed and the wizard
        // continues with no items. Otherwise the files are handed to the media browser as its
        // preselection.
        if(_preSelectedFiles != null && _preSelectedFiles.Count == 1)
        {
            List<VRMediaItem> items = new List<VRMediaItem>();
            VRMediaItem preSelectedItem = Singleton<FileManager>.Instance.GetVRMediaItemFromPath(_preSelectedFiles[0]);
            if (preSelectedItem != null)
                items.Add(preSelectedItem);
            FileBrowser_OnMediaSubmit(items);
        }
        else
        {
            _step = PhotoStoryWizardStep.CHOOSE_MEDIA;
        }
    }
    public void ShowMediaFileBrowser() {
        Singleton<ControllerManager>.Instance.Hide(); 
        // Controllers are hidden while a browser is open. Only a media cancel or a finished save
        // shows them again.
        Singleton<PhotoWizardFileManager>.Instance.ShowPhotoWizardFileBrowser( null, FileBrowser_OnMediaSubmit, FileBrowser_OnCancelMedia,
            PhotoWizardFileManager.PhotoWizardFileBrowserType.LOADMEDIA, _preSelectedFiles );
    }
    private void FileBrowser_OnCancelMedia() {
        Singleton<ControllerManager>.Instance.Show();
    }
    private void FileBrowser_OnCancelStyle()
    {
        _step = PhotoStoryWizardStep.CHOOSE_MEDIA; 
    }
    private void FileBrowser_OnCancelSave()
    {
        _step = PhotoStoryWizardStep.CHOOSE_STYLE;
    }
    private void FileBrowser_OnMediaSubmit(List<VRMediaItem> items) {
        // A new wizard on each submit drops items from any earlier selection.
        _wizard = new PhotoStoryWizard();

        foreach( VRMediaItem item in items )
        {
            if ( item.FileItem != null )
                _wizard.AddItem(item.FileItem);
        }

        _step = PhotoStoryWizardStep.CHOOSE_STYLE;
    }

    public void ShowVRSBrowser() {
        Singleton<ControllerManager>.Instance.Hide();
        Singleton<PhotoWizardFileManager>.Instance.ShowPhotoWizardFileBrowser(null, FileBrowser_OnVRSSubmit, FileBrowser_OnCancelStyle,
            PhotoWizardFileManager.PhotoWizardFileBrowserType.VRS, null );
    }

    private void FileBrowser_OnVRSSubmit(List<VRMediaItem> items) {
        foreach( VRMediaItem item in items )
        {
            // If several VRS files are submitted, the last one wins. If none is a VRS, the earlier
            // style, or null, is kept, yet the flow still moves on to saving.
            if( item.FileItem != null && item.FileItem.MediaType == MediaType.Vrs )
            {
                _vrsStyle =  VRSLoader.LoadVRS(item.FileItem.FullPath);
            }
        }
        _step = PhotoStoryWizardStep.SAVE;
    }

    public void ShowSaveBrowser() {
        Singleton<ControllerManager>.Instance.Hide();
        Singleton<FileManager>.Instance.ShowFileBrowser(null, FileBrowser_OnVRXSubmit, FileBrowser_OnCancelSave, 
            FileManager.FileBrowserType.SAVE, FileManager.FileBrowserFilter.VRXONLY, false, false );
    }

    private void OnSaved( bool success, string path)
    {
        // ExperienceManager reports saves for any path, so the result is ignored unless it matches
        // the path this wizard asked for.
        if ( path == _savePath )
        {
            Singleton<ControllerManager>.Instance.Show();
            if ( success )
                OnVRXGenerated.Invoke(_savePath);
        }
    }

    private void FileBrowser_OnVRXSubmit(List<VRMediaItem> items) {

        // An empty selection or a folder does nothing, and _step stays NONE until another browser
        // is shown.
        if (items.Count > 0 && items[0].Type != VRMediaItem.MediaItemType.FOLDER)
        {
            string fileName = System.IO.Path.GetFileNameWithoutExtension(items[0].FileItem.FullPath);

            // Clears every existing OnSaved listener first, so repeated submissions do not stack
            // handlers.
            Singleton<ExperienceManager>.Instance.OnSaved.RemoveAllListeners();
            Singleton<ExperienceManager>.Instance.OnSaved.AddListener(OnSaved);

            _savePath = _wizard.GenerateVRX(_vrsStyle, fileName, items[0].FileItem.FullPath);
            // An empty path means the style had no picture slots, so the user is sent back to pick
            // another style.
            if (string.IsNullOrEmpty(_savePath))
            {
                _step = PhotoStoryWizardStep.CHOOSE_STYLE;
                return;
            }

            Singleton<ExperienceManager>.Instance.StartSaveExperience(Singleton<Experience>.Instance, _savePath);
        }
    }

    /// <summary>
    /// Polls _step each frame, and resetting it to NONE keeps a browser from reopening on every
    /// frame.
    /// </summary>
    void Update () {
        if (_step == PhotoStoryWizardStep.CHOOSE_MEDIA)
        {
            ShowMediaFileBrowser();
            _step = PhotoStoryWizardStep.NONE;
        }
        else if (_step == PhotoStoryWizardStep.CHOOSE_STYLE)
        {
            ShowVRSBrowser();
            _step = PhotoStoryWizardStep.NONE;
        }
        else if (_step == PhotoStoryWizardStep.SAVE)
        {
            ShowSaveBrowser();
            _step = PhotoStoryWizardStep.NONE;
        }
    }

    enum PhotoStoryWizardStep
    {
        NONE, CHOOSE_MEDIA, CHOOSE_STYLE, SAVE,
    }

    public class OnVRXGeneratedEvent : UnityEvent<string> {
    }
}
