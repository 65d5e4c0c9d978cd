/*
 * Opens file browser panels, remembers the last folder used per filter in settings, lists media
 * items for a folder or single file, and initializes listed media files a few per frame.
 * ShowFileBrowser picks a start folder (saved setting, else GetHomeFolder), clones an inactive
 * template, places it and wires its events; FileBrowser_OnBeforeClose then writes the chosen
 * folder back to settings. GetVRMediaItems refills the _VRFilesToInit queue that Update drains.
 * Single-file items are cached by normalized path. Awake prepares a thumbnail folder that
 * OnDestroy prunes, and Start extends PATH with the Plugins folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FileManager : Singleton<FileManager>
{
    public enum FileBrowserType
    {
        LOAD, SAVE
    }

    /// <summary>
    /// Filter passed to the most recent ShowFileBrowser call; a later call overwrites it for every
    /// open browser.
    /// </summary>
    public FileBrowserFilter CurrentFilter
    {
        get
        {
            return _filter;
        }
    }

    public enum FileBrowserFilter
    {
        ALLVISUALMEDIAS, ALLAUDIOMEDIAS, VIDEOONLY, PICTUREONLY, VIDEOANDPICTURES, VRXONLY
    }

    private FileBrowserFilter _filter;

    /// <summary>
    /// Browser clones created by ShowFileBrowser; destroyed and cleared by CleanScene when a scene
    /// unloads.
    /// </summary>
    private List<GameObject> _fileBrowsers = new List<GameObject>();

    /// <summary>
    /// Keyed by full path (web paths as given); an entry stays until DeleteFileCache removes it.
    /// </summary>
    private Dictionary<string, VRMediaItem> _VRMediaSingleFileCache = new Dictionary<string, VRMediaItem>();

    /// <summary>
    /// Files still to initialize, filled by GetVRMediaItems and consumed by Update; cleared on each
    /// new listing and whenever a browser closes.
    /// </summary>
    private List<VRMediaFile> _VRFilesToInit = new List<VRMediaFile>();

    public static string GetContentPackFolder()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + Path.DirectorySeparatorChar + "VR Studio 360";
    }

    /// <summary>
    /// Start folder: for SAVE the VRXONLY setting, then the setting for Filter if that is empty,
    /// then GetHomeFolder if the result is empty or no longer exists. A missing saved SAVE folder
    /// goes straight to the home folder without trying the Filter setting.
    /// </summary>
    public void ShowFileBrowser(GameObject Parent, UnityEngine.Events.UnityAction<List<VRMediaItem>> OnSubmit, UnityEngine.Events.UnityAction OnCancel, FileBrowserType Type = FileBrowserType.LOAD, FileBrowserFilter Filter = FileBrowserFilter.ALLVISUALMEDIAS, bool HideBtnOpenFolder = false, bool Filter360ByDefault = false)
    {
        string RecordPath = String.Empty;

        if (Type == FileBrowserType.SAVE)
        {
            RecordPath = SettingsManager.Instance.GetSetting("MediaPaths", FileBrowserFilter.VRXONLY.ToString());
        }

        if (String.IsNullOrEmpty(RecordPath))
        {
            RecordPath = SettingsManager.Instance.GetSetting("MediaPaths", Filter.ToString()); 
        }

        if (String.IsNullOrEmpty(RecordPath) || !Directory.Exists(RecordPath))
        {
            RecordPath = GetHomeFolder(Filter, Filter360ByDefault);
        }

        _filter = Filter;

        // Instantiate a clone of the file browser
        GameObject FileBrowserPrefab = GUIHelper.Instance.FindInactiveObject(this.gameObject, "FileBrowser", false);
        // Each call clones the inactive template, so several browsers can exist at once.
        GameObject newFileBrowser = Instantiate(FileBrowserPrefab);

        if ((bool)newFileBrowser)
        {
            // Place the browser in front of the parent or the camera

            if (Parent != null)
            {
                // Keeps the template's distance from the world origin and changes only its
                // direction, e.g. template at distance 2 and parent at (0,0,5) puts the browser at
                // (0,0,2).
                float distance = newFileBrowser.transform.position.magnitude;

                newFileBrowser.transform.position = Parent.transform.position.normalized * distance;
                newFileBrowser.transform.rotation = Quaternion.LookRotation(Parent.transform.position);                
            }
            else
            {
                // Same distance, along the main camera's forward direction; the rotation makes its
                // forward point away from the origin.
                newFileBrowser.transform.position = Camera.main.transform.forward.normalized * newFileBrowser.transform.position.magnitude;
                newFileBrowser.transform.rotation = Quaternion.LookRotation(newFileBrowser.transform.position);
            }

            newFileBrowser.SetActive(true);

            // Init and listen to events
            FileBrowser scriptFileBrowser = newFileBrowser.GetComponent<FileBrowser>();
            if (scriptFileBrowser)
            {
                scriptFileBrowser._onCancel.AddListener(OnCancel);
                scriptFileBrowser._onSubmit.AddListener(OnSubmit);
                // Besides the caller's callbacks, this handler persists the last folder on submit.
                scriptFileBrowser._onBeforeClose.AddListener(FileBrowser_OnBeforeClose);

                scriptFileBrowser.Init(RecordPath, Type, Filter, Filter360ByDefault);
                // Multi-select is turned off whenever the open-folder button is hidden.
                scriptFileBrowser.AllowMultiSelect = !HideBtnOpenFolder;
            }

            _fileBrowsers.Add(newFileBrowser);
        }
    }

    /// <summary>
    /// Video and picture filters use MyPictures (or the content pack folder when Filter360ByDefault
    /// is set and it exists), audio uses MyMusic, all others Personal.
    /// </summary>
    public string GetHomeFolder(FileBrowserFilter Filter, bool Filter360ByDefault = false)
    {
    	string RecordPath = String.Empty;

        if (Filter == FileBrowserFilter.PICTUREONLY || Filter == FileBrowserFilter.VIDEOANDPICTURES || Filter == FileBrowserFilter.VIDEOONLY)
        {
            RecordPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (Filter360ByDefault && Directory.Exists(GetContentPackFolder()))
            {
                RecordPath = GetContentPackFolder();
            }
        }
        else if (Filter == FileBrowserFilter.ALLAUDIOMEDIAS)
        {
            RecordPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
        }
        else 
        {
            RecordPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        if (String.IsNullOrEmpty(RecordPath) || !Directory.Exists(RecordPath))
        {
            // Falls back to a single separator, the filesystem root.
            RecordPath = Path.DirectorySeparatorChar.ToString();
        }

        return RecordPath;
    }

    /// <summary>
    /// A folder path returns its filtered contents; a file path returns a list with that item if it
    /// passes the filter, else an empty list. Any exception also yields an empty list.
    /// </summary>
    public List<VRMediaItem> GetVRMediaItems(string path, FileBrowserFilter filter, MediaCanvasMode canvasFilter = MediaCanvasMode.None)
    {
        try
        {
            // Dropping the previous queue keeps Update working only on the items of the current
            // listing.
            _VRFilesToInit.Clear();

            VRMediaItem vrItem = new VRMediaItem(path);

            if (vrItem.Type == VRMediaItem.MediaItemType.FOLDER)
            {
                vrItem.FolderItem.FillFiles(filter, canvasFilter);

                foreach (VRMediaItem item in vrItem.FolderItem.Items)
                {
                    if (item.FileItem != null && !item.FileItem.IsInitialized())
                    {
                        _VRFilesToInit.Add(item.FileItem);
                    }
                }
               
                return vrItem.FolderItem.Items;
            }
            else
            {
                List<VRMediaItem> vrItems = new List<VRMediaItem>();

                // The single-file branch ignores canvasFilter and checks with
                // MediaCanvasMode.None.
                if (VRMediaFolder.IsInFilter(vrItem, filter, MediaCanvasMode.None))
                {
                    vrItems.Add(vrItem);

                    if (vrItem.FileItem != null && !vrItem.FileItem.IsInitialized())
                    {
                        _VRFilesToInit.Add(vrItem.FileItem);
                    }
                }

                return vrItems;                
            }                
        }
        catch
        {
            return new List<VRMediaItem>();
        }
    }

    private void FileBrowser_OnBeforeClose(FileBrowser fb, bool canceled)
    {
        // Pending initializations are abandoned when any browser closes.
        _VRFilesToInit.Clear();

        // Canceling saves nothing; SAVE browsers store under the VRXONLY key, which is the key
        // ShowFileBrowser reads first for SAVE.
        if (fb != null && !canceled)
        {
            if (fb.Type == FileBrowserType.SAVE)
            {
                SettingsManager.Instance.SetSetting("MediaPaths", FileBrowserFilter.VRXONLY.ToString(), fb.LastFolder);
            }
            else
            {
                SettingsManager.Instance.SetSetting("MediaPaths", fb.Filter.ToString(), fb.LastFolder);
            }
        }
    }

    #region Cache

    private string _cachePath = string.Empty;

    public string CachePath
    {
        get
        {
            return _cachePath;
        }
    }

    /// <summary>
    /// Default until Awake replaces it with the device's SystemInfo.maxTextureSize.
    /// </summary>
    private int _maxTextureSize = 4096;
    
    public int MaxTextureSize
    {
        get
        {
            return _maxTextureSize;
        }
    }    

    /// <summary>
    /// Does nothing if the path was never cached; the key must match the normalized form used by
    /// GetVRMediaItemFromPath.
    /// </summary>
    public void DeleteFileCache(string Path)
    {
        if (_VRMediaSingleFileCache.ContainsKey(Path))
        {
            _VRMediaSingleFileCache.Remove(Path);            
        }
    }

    public VRMediaItem GetVRMediaItemFromPath(string Path)
    {
        if (!String.IsNullOrEmpty(Path))
        {
            FileInfo fi = new FileInfo(Path);
            // Local paths go through FileInfo.FullName so relative and absolute spellings share
            // one cache entry; web paths are used unchanged.
            string path_normalized = Experience.IsWebPath(Path) ? Path : fi.FullName;
            if (_VRMediaSingleFileCache.ContainsKey(path_normalized))
            {
                return _VRMediaSingleFileCache[path_normalized];
            }
            else
            {
                VRMediaItem item = new VRMediaItem(path_normalized);
                _VRMediaSingleFileCache.Add(path_normalized, item);
                return item;
            }
        }
        else
        {
            // Null or empty paths return null and nothing is cached.
            return null;
        }
    }

    public VRMediaFile GetVRMediaFileFromPath(string Path)
    {
        VRMediaItem vrItem = GetVRMediaItemFromPath(Path);
        if (vrItem != null && vrItem.FileItem != null)
        {
            return vrItem.FileItem;
        }

        // Also null when the path names something without a FileItem, such as a folder.
        return null;
    }
 
    /// Get Files with cached items to avoid reading medatada and creating the medias in memory (slow)
    public List<VRMediaItem> GetVRMediaItemsCached(DirectoryInfo di)
    {
        // A null directory lists the logical drives. Otherwise subfolders are built fresh each
        // call, while files come through the cache; hidden or system entries are skipped.
        List<VRMediaItem> vrItems = new List<VRMediaItem>();

        if (di == null)
        {
            string[] drivesNames = Directory.GetLogicalDrives();
            
            for (int i = 0; i < drivesNames.Length; i++)
            {
                VRMediaItem vrItem = new VRMediaItem(drivesNames[i]);
                vrItems.Add(vrItem);
            }
        }
        else
        {
            // Add Directories
            DirectoryInfo[] directoriesInFolder = di.GetDirectories();
            foreach (DirectoryInfo folder in directoriesInFolder)
            {
                VRMediaItem vrItem = new VRMediaItem(folder.FullName);
                if (!vrItem.IsHiddenOrSystem)
                {
                    vrItems.Add(vrItem);
                }
            }

            // Add files
            FileInfo[] filesInFolder = di.GetFiles();
            foreach (FileInfo file in filesInFolder)
            {
                VRMediaItem vrItem = GetVRMediaItemFromPath(file.FullName);
                // Only cached items that are files are kept, folders first, files after.
                if (vrItem != null && !vrItem.IsHiddenOrSystem && vrItem.FileItem != null && vrItem.Type != VRMediaItem.MediaItemType.FOLDER)
                {
                    vrItems.Add(vrItem);
                }
            }
        }

        return vrItems;
    }

    #endregion

    #region Main

    #region Monobehaviour

    /// <summary>
    /// Runs on every scene unload, so browsers never survive a scene change.
    /// </summary>
    private void CleanScene(Scene scene)
    {
        foreach (GameObject fb in _fileBrowsers)
        {
            Destroy(fb);
        }
        _fileBrowsers.Clear();
    }

    private void Awake()
    {
        SceneManager.sceneUnloaded += CleanScene;

        _maxTextureSize = SystemInfo.maxTextureSize;

        // Thumbnail folder under persistentDataPath, created if missing.
        _cachePath = Application.persistentDataPath + "/thumbs/";
        DirectoryInfo dirCache = new DirectoryInfo(_cachePath);
        if (!dirCache.Exists)
        {
            dirCache.Create();
        }
    }

    private void OnDestroy()
    {
        DirectoryInfo dirCache = new DirectoryInfo(_cachePath);
        foreach (FileInfo file in dirCache.GetFiles())
        {
            // Deletes .jpg thumbnails last accessed more than 14 days ago: 14.5 days is removed,
            // exactly 14 is kept.
            if (file.Extension.Equals(".jpg", StringComparison.CurrentCultureIgnoreCase))
            {
                TimeSpan span = DateTime.Now - file.LastAccessTime;
                if (span.TotalDays > 14)
                {
                    file.Delete();
                }
            }
        }
    }

    /// <summary>
    /// Caps how many queued files are started per frame; nothing here raises it above 1.
    /// </summary>
    int _coresCount = 1;
    bool _isInitializedMagick = false;

    void Start()
    {
        if (!_isInitializedMagick)
        {
            // The whole PATH is lowercased, and the Plugins path is converted to backslashes
            // before the contains check, so the append happens once per process even across
            // instances.
            string PATH = Environment.GetEnvironmentVariable("PATH").ToLower();
            string magickLibPath = Path.Combine(Application.dataPath, "Plugins").ToLower().Replace("/", @"\");

            if (!PATH.Contains(magickLibPath))
            {
                PATH = PATH + ";" + magickLibPath;
                Environment.SetEnvironmentVariable("PATH", PATH);
            }

            _isInitializedMagick = true;
        }
    }

    void Update()
    {
        // Only the first _coresCount queue entries are started; InitStarted keeps a file from
        // being started twice.
        for (int i = 0; i < Math.Min(_coresCount, _VRFilesToInit.Count); i++)
        {
            if (!_VRFilesToInit[i].InitStarted())
            {
                _VRFilesToInit[i].DoInit();
            }
        }

        // Walks backwards over the same window so RemoveAt does not shift unvisited indices; with
        // 3 queued and a limit of 1, the head is removed once initialized and the next entry
        // starts on the following frame.
        for (int j = Math.Min(_coresCount, _VRFilesToInit.Count) - 1; j >= 0; j--)
        {
            if (_VRFilesToInit[j].IsInitialized())
            {
                _VRFilesToInit.RemoveAt(j);
            }
        }
    }

    #endregion

    #endregion
}
