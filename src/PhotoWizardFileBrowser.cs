/*
 * A panel that lists media files and folders, or VRS items, in a paged grid and lets the user pick
 * items to submit. Init records the mode, loads the first listing through BrowseTo and sets the
 * INIT state. On the next frame, Update builds the grid buttons and labels once. After that it
 * redraws the visible page whenever BrowseTo or paging sets REFRESH. The selection is kept in
 * _selectedItems across pages and folders. Submit and cancel each raise the before-close event,
 * then their own event, and then hide the panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PhotoWizardFileBrowser : MonoBehaviour
{
    /// <summary>
    /// Raised by OnSubmit, whose listeners receive the browser's own _selectedItems list.
    /// </summary>
    public class PhotoWizardFileBrowserSubmitEvent : UnityEngine.Events.UnityEvent<List<VRMediaItem>>
    {
        public PhotoWizardFileBrowserSubmitEvent()
        {
        }
    }

    /// <summary>
    /// The bool is true for cancel and false for submit. This event is raised before the submit or
    /// cancel event.
    /// </summary>
    public class PhotoWizardFileBrowserBeforeClose : UnityEngine.Events.UnityEvent<PhotoWizardFileBrowser, bool>
    {
        public PhotoWizardFileBrowserBeforeClose()
        {
        }
    }

    /// <summary>
    /// State read in Update: INIT builds the UI, REFRESH redraws the current page, and SHOW only
    /// updates the submit button.
    /// </summary>
    private enum PhotoWizardFileBrowserState
    {
        UNKNOWN,
        INIT,
        SHOW,
        REFRESH
    }
    private PhotoWizardFileManager.PhotoWizardFileBrowserType _type;
    public PhotoWizardFileBrowserSubmitEvent _onSubmit = new PhotoWizardFileBrowserSubmitEvent();
    public UnityEngine.Events.UnityEvent _onCancel = new UnityEngine.Events.UnityEvent();
    public PhotoWizardFileBrowserBeforeClose _onBeforeClose = new PhotoWizardFileBrowserBeforeClose();
    /// <summary>
    /// Full listing for the current folder or mode. The buttons show a window of it that starts at
    /// _indexBeginVisibleVRMediaItem.
    /// </summary>
    private List<VRMediaItem> _currentItems = new List<VRMediaItem>();
    private int _currentFileCount;
    private string _currentFolder = string.Empty;
    private VRSManager _vrsManager = new VRSManager();
    private List<VRMediaItem> _selectedItems = new List<VRMediaItem>();
    /// <summary>
    /// When set in LOADMEDIA mode, the browser shows only these files and starts with them
    /// selected.
    /// </summary>
    private List<string> _preSelectedFiles;
    private PhotoWizardFileBrowserState _State = PhotoWizardFileBrowserState.UNKNOWN;
    private GameObject _templateVRMediaItem = null;
    /// <summary>
    /// One clone of the template per grid cell. Their count equals _countVisibleVRMediaItems, which
    /// is the page size.
    /// </summary>
    private List<GameObject> _itemButtons = new List<GameObject>();
    private int _indexBeginVisibleVRMediaItem = 0;
    private int _countVisibleVRMediaItems = 0;
    private InputItem _moverLeftBtn = null;
    private InputItem _moverRightBtn = null;
    /// <summary>
    /// Time of the last page step in each direction, used to limit held paging to one step per
    /// second.
    /// </summary>
    private float _lastMoveLeft = 0f;
    private bool _moveLeft = false;
    private float _lastMoveRight = 0f;
    private bool _moveRight = false;
    private Text _headLine = null;
    private Text _folderName = null;
    private InputItem _btnHome = null;
    private InputItem _btnUp = null;
    private InputItem _btnSubmit = null;
    private InputItem _btnCancel = null;
    public PhotoWizardFileManager.PhotoWizardFileBrowserType Type 
    { 
        get {
            return _type;
        }
    }
    /// <summary>
    /// Returns false when no non-empty folder has been accepted: the path was empty, or BrowseTo
    /// rejected it as nonexistent. INIT is set either way, so the UI still builds.
    /// </summary>
    public bool Init(string CurrentFolder, PhotoWizardFileManager.PhotoWizardFileBrowserType Type = PhotoWizardFileManager.PhotoWizardFileBrowserType.LOADMEDIA, List<string> preSelectedFiles = null)
    {
        _type = Type;
        _preSelectedFiles = preSelectedFiles;
        BrowseTo(CurrentFolder);
        _State = PhotoWizardFileBrowserState.INIT;
        return !string.IsNullOrEmpty(_currentFolder);
    }
    public void MoveLeft()
    {
        // Steps back by one item less than a page, so the first item of the old page ends the new
        // one. With 6 visible items, a start of 10 becomes 5, and a start of 3 becomes -2, which
        // is clamped to 0.
        if (Time.time - _lastMoveLeft > 1f)
        {
            _indexBeginVisibleVRMediaItem -= _countVisibleVRMediaItems - 1;
            if (_indexBeginVisibleVRMediaItem < 0)
            {
                _indexBeginVisibleVRMediaItem = 0;
            }
            _State = PhotoWizardFileBrowserState.REFRESH;
            _lastMoveLeft = Time.time;
        }
    }
    public void BeginMoveLeft()
    {
        // Zeroing the last time lets the first step happen on the next Update instead of waiting a
        // second, once the game has run for more than a second.
        _lastMoveLeft = 0f;
        _moverLeftBtn.LockDown(true);
        _moveLeft = true;
    }
    public void EndMoveLeft()
    {
        _moverLeftBtn.LockDown(false);
        _moveLeft = false;
    }
    private void MoveRight()
    {
        if (Time.time - _lastMoveRight > 1f)
        {

            // Not clamped here. RefreshButtons, which runs on the next Update because of REFRESH,
            // limits the start to the item count minus the page size. With 20 items and 6 visible,
            // the start goes 0, 5, 10, then 15, which becomes 14.
            _indexBeginVisibleVRMediaItem += _countVisibleVRMediaItems - 1;
            _State = PhotoWizardFileBrowserState.REFRESH;
            _lastMoveRight = Time.time;
        }
    }
    public void BeginMoveRight()
    {
        _lastMoveRight = 0f;
        _moverRightBtn.LockDown(true);
        _moveRight = true;
    }
    public void EndMoveRight()
    {
        _moverRightBtn.LockDown(false);
        _moveRight = false;
    }
    /// <summary>
    /// Derives the grid from the sizes of the items area and of the template: the number of whole
    /// template items that fit across and down, with at least one of each.
    /// </summary>
    private void InitButtons()
    {
        GameObject fileBrowserItems = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "FileBrowser_Items");
        _templateVRMediaItem = Singleton<GUIHelper>.Instance.FindInactiveObject(fileBrowserItems, "Template_VRMediaitem");
        _templateVRMediaItem.SetActive(false);

        GameObject btnMoverLeft = Singleton<GUIHelper>.Instance.FindInactiveObject(fileBrowserItems, "Button_MoverLeft");
        GameObject btnMoverRight = Singleton<GUIHelper>.Instance.FindInactiveObject(fileBrowserItems, "Button_MoverRight");
        
        _moverLeftBtn = btnMoverLeft.GetComponent<InputItem>();
        _moverLeftBtn.gameObject.SetActive(true);
        _moverRightBtn = btnMoverRight.GetComponent<InputItem>();
        _moverRightBtn.gameObject.SetActive(true);

        int availableHeight = (int)(fileBrowserItems.transform as RectTransform).rect.height;
        int availableWidth = (int)(fileBrowserItems.transform as RectTransform).rect.width;
        int itemHeight = (int)(_templateVRMediaItem.transform as RectTransform).rect.height;
        int itemWidth = (int)(_templateVRMediaItem.transform as RectTransform).rect.width;
        
        // Leftover width is spread over the gaps between columns. With an area 500 wide and items
        // 120 wide there are 4 columns and 20 units left over. 20 / 3 = 6 by integer division, so
        // columns sit 126 apart.
        int columnCount = Math.Max(1, availableWidth / itemWidth);
        if (columnCount > 1)
        {
            itemWidth = itemWidth + (availableWidth - columnCount * itemWidth) / (columnCount - 1);
        }

        // With an area 300 high and items 140 high there are 2 rows, so 8 buttons form one page.
        // Rows are not stretched the way columns are.
        int rowCount = Math.Max(1, availableHeight / itemHeight);
        _countVisibleVRMediaItems = rowCount * columnCount;
        int horizontalCnt = 0;
        int verticalCnt = 0;

        // Cells fill left to right and then wrap to the next row down. Each is placed relative to
        // the template's local position, which marks the top-left cell.
        for (int i=0; i<_countVisibleVRMediaItems; i++)
        {
            if (horizontalCnt >= columnCount)
            {
                horizontalCnt = 0;
                verticalCnt++;
            }

            GameObject buttonTmp = GameObject.Instantiate(_templateVRMediaItem, fileBrowserItems.transform);
            // Clones start hidden, and RefreshButtons activates only those that receive an item.
            buttonTmp.SetActive(false);
            int newX = horizontalCnt * itemWidth;
            int newY = verticalCnt * (itemHeight * -1);
            Vector3 newPos = new Vector3(_templateVRMediaItem.transform.localPosition.x + newX, _templateVRMediaItem.transform.localPosition.y + newY, _templateVRMediaItem.transform.localPosition.z);
            buttonTmp.transform.localPosition = newPos;
            buttonTmp.transform.localScale = buttonTmp.transform.localScale;
            buttonTmp.transform.rotation = buttonTmp.transform.rotation;
            
            _itemButtons.Add(buttonTmp);

            InputItem inputItem = buttonTmp.GetComponent<InputItem>();
            VRMediaItemButton mediaButton = buttonTmp.GetComponent<VRMediaItemButton>();


            // Enter and leave handlers depend only on the button, so they are bound once here.
            // Click handlers depend on the item shown, so they are rebound on every refresh.
            inputItem.OnLeave.RemoveAllListeners();
            inputItem.OnLeave.AddListener(() => OnLeaveItem(mediaButton));

            inputItem.OnEnter.RemoveAllListeners();
            inputItem.OnEnter.AddListener(() => OnEnterItem(mediaButton));

            horizontalCnt++;
        }
    }
    /// <summary>
    /// A mover button is interactable only when there are more items than buttons and the page can
    /// still move that way. Otherwise it gets a leave event and is made non-interactable.
    /// </summary>
    public void RefreshButtons()
    {
        if (_moverLeftBtn)
        {
            if (_indexBeginVisibleVRMediaItem > 0 && _currentItems.Count  > _countVisibleVRMediaItems)
            {
                _moverLeftBtn.SetInteractable(true, true);
            }
            else
            {
                _moverLeftBtn.Invoke_Leave(true);
                _moverLeftBtn.SetInteractable(false, true);
            }
        }
        if (_moverRightBtn)
        {
            if (_indexBeginVisibleVRMediaItem < (_currentItems.Count - _countVisibleVRMediaItems) && _currentItems.Count > _countVisibleVRMediaItems)
            {
                _moverRightBtn.SetInteractable(true, true);
            }
            else
            {
                _moverRightBtn.Invoke_Leave(true);
                _moverRightBtn.SetInteractable(false, true);
            }
        }

        // Clamps the start so that the last page is full. With 20 items and 6 buttons, the start
        // ranges from 0 to 14. With fewer items than buttons the upper bound is negative, and
        // Math.Max brings it to 0.
        _indexBeginVisibleVRMediaItem = Math.Max(0, Math.Min(_indexBeginVisibleVRMediaItem, _currentItems.Count - _countVisibleVRMediaItems));
        for (int i = 0; i < _itemButtons.Count; i++)
        {
            int currentDataItemIndex = i + _indexBeginVisibleVRMediaItem;
            if (currentDataItemIndex < _currentItems.Count)
            {
                VRMediaItem item = _currentItems[currentDataItemIndex];

                GameObject buttonTmp = _itemButtons[i];
                InputItem inputItem = buttonTmp.GetComponent<InputItem>();
                VRMediaItemButton mediaButton = buttonTmp.GetComponent<VRMediaItemButton>();

                inputItem.OnClick.RemoveAllListeners();
                // The lambda captures this iteration's item and button, so each button acts on its
                // own item. Removing the old listeners first keeps a click from also firing for
                // items shown earlier.
                inputItem.OnClick.AddListener(() => ClickItem(item, inputItem, mediaButton));

                buttonTmp.SetActive(true);
                mediaButton.SetItem(item);
                // The highlight follows _selectedItems, so items selected on other pages show as
                // selected again when their page returns.
                if (_selectedItems.Contains(item))
                {
                    mediaButton.Select(true);
                }
                else
                {
                    mediaButton.Select(false);
                }
            }
            else
            {
                // Buttons past the end of the listing stay hidden, as on a short last page or an
                // empty folder.
                _itemButtons[i].SetActive(false);
            }
        }
    }
    /// <summary>
    /// Looks up the header texts and buttons by fixed child names. Any that is not found stays
    /// null, and every use of it below checks for null first.
    /// </summary>
    private void InitComponents()
    {
        GameObject headline = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Headline_Area");
        GameObject txtTitle = Singleton<GUIHelper>.Instance.FindInactiveObject(headline, "Title_FileBrowser");
        if (txtTitle)
        {
            _headLine = txtTitle.GetComponent<Text>();
        }
        GameObject txtFolder = Singleton<GUIHelper>.Instance.FindInactiveObject(headline, "Title_FolderName");
        if (txtFolder)
        {
            _folderName = txtFolder.GetComponent<Text>();
        }
        GameObject btnHome = Singleton<GUIHelper>.Instance.FindInactiveObject(headline, "Button_Home");
        if (btnHome)
        {
            _btnHome = btnHome.GetComponent<InputItem>();
        }
        GameObject btnUp = Singleton<GUIHelper>.Instance.FindInactiveObject(headline, "Button_Up");
        if (btnUp)
        {
            _btnUp = btnUp.GetComponent<InputItem>();
        }

        GameObject fileBrowserButtons = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "FileBrowser_Buttons");
        GameObject btnSubmit = Singleton<GUIHelper>.Instance.FindInactiveObject(fileBrowserButtons, "Button_Submit");
        if (btnSubmit)
        {
            _btnSubmit = btnSubmit.GetComponent<InputItem>();
        }
        GameObject btnCancel = Singleton<GUIHelper>.Instance.FindInactiveObject(fileBrowserButtons, "Button_Cancel");
        if (btnCancel)
        {
            _btnCancel = btnCancel.GetComponent<InputItem>();
        }
    }
    /// <summary>
    /// Sets the labels for the current mode and places the paging buttons. Update calls it once, in
    /// INIT, right after InitButtons.
    /// </summary>
    private void InitAppearance()
    {
        InitComponents();
        if (_headLine)
        {
            if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.LOADMEDIA)
            {
                _headLine.text = Singleton<LocalizationManager>.Instance.GetString("Photowizard_LoadMedia", string.Empty);
            }
            else if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.VRS)
            {
                _headLine.text = Singleton<LocalizationManager>.Instance.GetString("Photowizard_LoadVRS", string.Empty);
            }
        }
        if (_btnSubmit)
        {
            Text txt = _btnSubmit.GetComponentInChildren<Text>();
            if (txt)
            {
                if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.LOADMEDIA)
                {
                    txt.text = Singleton<LocalizationManager>.Instance.GetString("Photowizard_LoadMedia_Next", string.Empty);
                }
                else if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.VRS)
                {
                    txt.text = Singleton<LocalizationManager>.Instance.GetString("Photowizard_LoadVRS_Next", string.Empty);
                }
            }
        }
        if (_btnCancel)
        {
            Text txt = _btnCancel.GetComponentInChildren<Text>();
            if (txt)
            {
                if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.LOADMEDIA)
                {
                    txt.text = Singleton<LocalizationManager>.Instance.GetString("Photowizard_LoadMedia_Cancel", string.Empty);
                }
                else if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.VRS)
                {
                    txt.text = Singleton<LocalizationManager>.Instance.GetString("Photowizard_LoadVRS_Cancel", string.Empty);
                }
            }
        }

        GameObject fileBrowserItems = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "FileBrowser_Items");
        GameObject btnMoverLeft = Singleton<GUIHelper>.Instance.FindInactiveObject(fileBrowserItems, "Button_MoverLeft");
        if (btnMoverLeft)
        {
            int availableWidth = (int)fileBrowserItems.GetComponent<RectTransform>().rect.width;
            int availableHeight = (int)fileBrowserItems.GetComponent<RectTransform>().rect.height;
            // Anchor and pivot sit at the top-left corner of the items area, so anchoredPosition
            // counts from there, and downward positions are negative y.
            btnMoverLeft.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
            btnMoverLeft.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);
            btnMoverLeft.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);

            // Places the left button just left of the horizontal centre with a 10-unit gap, with
            // its bottom edge 25 units below the area. For an area 600 by 400 and a button 80 by
            // 50: x = 300 - 80 - 10 = 210, and y = -(400 - 50) - 25 = -375.
            int newX = (availableWidth / 2) - (int)btnMoverLeft.GetComponent<RectTransform>().rect.width - 10;
            int newY = -(availableHeight - (int)btnMoverLeft.GetComponent<RectTransform>().rect.height);
            btnMoverLeft.GetComponent<RectTransform>().anchoredPosition = new Vector2(newX, newY - 25);
        }
        GameObject btnMoverRight = Singleton<GUIHelper>.Instance.FindInactiveObject(fileBrowserItems, "Button_MoverRight");
        if (btnMoverRight)
        {
            int availableWidth = (int)fileBrowserItems.GetComponent<RectTransform>().rect.width;
            int availableHeight = (int)fileBrowserItems.GetComponent<RectTransform>().rect.height;
            btnMoverRight.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
            btnMoverRight.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);
            btnMoverRight.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);

            // Starts 10 units right of centre, mirroring the left button. Its vertical offset uses
            // the left button's height, so both sit on one row when the two buttons are the same
            // size.
            int newX = (availableWidth / 2) + 10;
            int newY = -(availableHeight - (int)btnMoverLeft.GetComponent<RectTransform>().rect.height);
            btnMoverRight.GetComponent<RectTransform>().anchoredPosition = new Vector2(newX, newY - 25);
        }

        // In these modes BrowseTo ignores the folder it is given, so Home, Up and the folder name
        // are hidden.
        if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.VRS || _preSelectedFiles != null)
        {
            if (_btnHome != null)
            {
                _btnHome.gameObject.SetActive(false);
            }
            if (_btnUp != null)
            {
                _btnUp.gameObject.SetActive(false);
            }
            if (_folderName != null)
            {
                _folderName.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs on every REFRESH, so the label follows the last folder BrowseTo accepted.
    /// </summary>
    private void RefreshAppearance()
    {
        if (_folderName != null)
        {
            _folderName.text = _currentFolder;
        }
    }

    private void OnEnterItem(VRMediaItemButton mediaButton)
    {
        mediaButton.OnEnter();
    }

    private void OnLeaveItem(VRMediaItemButton mediaButton)
    {
        mediaButton.OnLeave();
    }
    /// <summary>
    /// Folders open at once. In LOADMEDIA mode, files toggle in and out of a multiple selection. In
    /// the other mode, a click replaces the selection with that one item and clears the highlight
    /// on every grid button before marking the clicked one.
    /// </summary>
    private void ClickItem(VRMediaItem item, InputItem inputItem, VRMediaItemButton mediaButton)
    {
        if (item != null)
        {
            if (item.Type == VRMediaItem.MediaItemType.FOLDER)
            {
                BrowseTo(item.FolderItem.FullPath);
            }
            else
            {
                if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.LOADMEDIA)
                {
                    if (_selectedItems.Contains(item))
                    {
                        _selectedItems.Remove(item);
                        mediaButton.Select(false);
                    }
                    else
                    {
                        _selectedItems.Add(item);
                        mediaButton.Select(true);
                    }
                }
                else
                {
                    _selectedItems.Clear();
                    _selectedItems.Add(item);
                    foreach(GameObject otherButton in _itemButtons)
                    {
                        VRMediaItemButton otherMediaButton = otherButton.GetComponent<VRMediaItemButton>();
                        if (otherMediaButton != null)
                        {
                            otherMediaButton.Select(false);
                        }
                    }
                    mediaButton.Select(true);
                }
            }
        }
    }

    public void OnSubmit()
    {
        _onBeforeClose.Invoke(this, false);
        _onSubmit.Invoke(_selectedItems);
        gameObject.SetActive(false);
    }
    public void OnCancel()
    {
        _onBeforeClose.Invoke(this, true);
        _onCancel.Invoke();
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Selects every file in the whole listing, including items on pages not shown, and leaves out
    /// folders. It drops any earlier choices, including those made in other folders.
    /// </summary>
    public void OnSubmitFolder()
    {
        _selectedItems.Clear();
        foreach (VRMediaItem item in _currentItems)
        {
            if (item.Type == VRMediaItem.MediaItemType.FILE)
            {
                _selectedItems.Add(item);
            }
        }
        OnSubmit();
    }

    /// <summary>
    /// Accepts an existing directory or a null or empty string. Any other path leaves the listing,
    /// page and folder unchanged. On success it returns to the first page and sets REFRESH, so the
    /// next Update redraws.
    /// </summary>
    private void BrowseTo(string Folder)
    {

        if (Directory.Exists(Folder) || string.IsNullOrEmpty(Folder))
        {
            _indexBeginVisibleVRMediaItem = 0;
            if (_type == PhotoWizardFileManager.PhotoWizardFileBrowserType.LOADMEDIA)
            {
                // Preselected files replace the folder listing. Each path must resolve to exactly
                // one item whose file exists. Such items are shown, start initializing if that has
                // not already begun, and are added to the selection.
                if (_preSelectedFiles != null)
                {
                    _currentItems = new List<VRMediaItem>();
                    foreach (string file in _preSelectedFiles)
                    {
                        List<VRMediaItem> fileItems = Singleton<FileManager>.Instance.GetVRMediaItems(file, FileManager.FileBrowserFilter.VIDEOANDPICTURES);
                        if (fileItems.Count == 1)
                        {
                            if (fileItems[0].FileItem != null && fileItems[0].FileItem.Exists())
                            {
                                _currentItems.Add(fileItems[0]);
                                if (!fileItems[0].FileItem.IsInitialized() && !fileItems[0].FileItem.InitStarted())
                                {
                                    fileItems[0].FileItem.DoInit();
                                }
                                _selectedItems.Add(fileItems[0]);
                            }
                        }
                    }

                }
                else
                {
                    _currentItems = Singleton<FileManager>.Instance.GetVRMediaItems(Folder, FileManager.FileBrowserFilter.VIDEOANDPICTURES);
                }
            }
            else
            {
                // VRS mode lists every VRS item regardless of the folder, and the manager is
                // re-initialized on each browse.
                _vrsManager.Init();
                _currentItems = _vrsManager.GetAllVRSMediaItems();
            }
            
            // Counts only file entries, so folders in the listing are excluded.
            _currentFileCount = 0;
            foreach (VRMediaItem item in _currentItems)
            {
                if (item.Type == VRMediaItem.MediaItemType.FILE)
                {
                    _currentFileCount++;
                }
            }

            _currentFolder = Folder;
            _State = PhotoWizardFileBrowserState.REFRESH;
        }
    }
    public void OnBtnHome()
    {
        BrowseTo(Singleton<FileManager>.Instance.GetHomeFolder(FileManager.FileBrowserFilter.VIDEOANDPICTURES));
    }

    /// <summary>
    /// At a root, where DirectoryInfo has no parent, this browses to the separator character alone.
    /// BrowseTo accepts that only if the path exists.
    /// </summary>
    public void OnBtnUp()
    {
        DirectoryInfo CurrentDirInfo = new DirectoryInfo(_currentFolder);
        if (CurrentDirInfo.Parent != null)
        {
            BrowseTo(CurrentDirInfo.Parent.FullName);
        }
        else
        {
            char sep = Path.DirectorySeparatorChar;
            BrowseTo(sep.ToString());
        }
    }

    void Start ()
    {
	}

	/// <summary>
	/// The checks run in sequence, so an INIT frame builds the UI, refreshes it and reaches SHOW in
	/// one pass. Submit stays enabled only while something is selected. When both paging directions
	/// are held, right wins.
	/// </summary>
	void Update ()
    {
        if (_State == PhotoWizardFileBrowserState.INIT)
        {
            InitButtons();
            InitAppearance();
            _State = PhotoWizardFileBrowserState.REFRESH;
        }
        if (_State == PhotoWizardFileBrowserState.REFRESH)
        {
            RefreshButtons();
            RefreshAppearance();
            _State = PhotoWizardFileBrowserState.SHOW;
        }
        if (_State == PhotoWizardFileBrowserState.SHOW)
        {
            if (_btnSubmit)
            {
                _btnSubmit.Interactable = _selectedItems.Count > 0;
            }
        }
        if (_moveRight)
        {
            MoveRight();
        }
        else if (_moveLeft)
        {
            MoveLeft();
        }
    }
}
