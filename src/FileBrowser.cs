/*
 * A Unity panel for browsing folders and either picking media files to open or typing a name under
 * which to save a .vrx file. Init records the mode and filter, loads the starting folder and sets
 * a state that Update then drives. In INIT it builds a grid of reusable cells and sets labels and
 * buttons; in REFRESH it binds the current page of items to those cells; in SHOW it keeps the
 * submit button's enabled state current each frame. Navigation, filter and paging handlers change
 * the folder, the item list or the first visible index, then set REFRESH so the next Update
 * redraws. Submit raises _onBeforeClose and then _onSubmit with the selection; cancel raises
 * _onBeforeClose with true and then _onCancel; both deactivate the panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FileBrowser : MonoBehaviour
{
    /// <summary>
    /// LOAD or SAVE, set by Init; it decides what a click on a file does, which labels and buttons
    /// are shown and how OnSubmit builds its result.
    /// </summary>
    private FileManager.FileBrowserType _type;
    /// <summary>
    /// Base filter from Init; the picture and video toggles fall back to it when switched off, and
    /// the home folder is looked up with it.
    /// </summary>
    private FileManager.FileBrowserFilter _filter;
    /// <summary>
    /// Filter that BrowseTo actually queries with; starts equal to _filter and is swapped by the
    /// picture and video toggles.
    /// </summary>
    private FileManager.FileBrowserFilter _currentFilter;
    /// <summary>
    /// When set, BrowseTo asks for Sphere-mode items instead of None. Init can only turn it on;
    /// only the 360 toggle turns it off.
    /// </summary>
    private bool _filter360;
    private bool _filter360ByDefault;
    /// <summary>
    /// Folders and files returned by the last accepted BrowseTo; paging and OnSubmitFolder index
    /// into this whole list, not just the visible cells.
    /// </summary>
    private List<VRMediaItem> _currentItems = new List<VRMediaItem>();
    private int _currentFileCount;
    private bool _allowMultiSelect;
    /// <summary>
    /// Drives Update: INIT builds the grid, REFRESH rebinds cells, SHOW only updates the submit
    /// button.
    /// </summary>
    private FileBrowserState _State;
    private GameObject _templateVRMediaItem;
    /// <summary>
    /// Index into _currentItems shown by the first cell; RefreshButtons clamps it to
    /// 0..Count-visible.
    /// </summary>
    private int _indexBeginVisibleVRMediaItem;
    /// <summary>
    /// Number of cells in the grid (rows times columns), computed in InitButtons; zero until the
    /// first INIT pass.
    /// </summary>
    private int _countVisibleVRMediaItems;
    private InputItem _moverLeftBtn;
    private InputItem _moverRightBtn;
    /// <summary>
    /// Time of the last page step; together with the flag below it makes a held mover step at most
    /// once per second.
    /// </summary>
    private float _lastMoveLeft;
    private bool _moveLeft;
    private float _lastMoveRight;
    private bool _moveRight;
    private Text _headLine;
    private Text _folderName;
    private InputItem _btnHome;
    private InputItem _btnUp;
    private InputItem _btnFilterPictures;
    private InputItem _btnFilterVideo;
    private InputItem _btnFilter360;
    private InputItem _btnSubmitFolder;
    private InputItem _btnSubmit;
    private InputField _editFilename;
    /// <summary>
    /// Receives _selectedItems on submit; in SAVE mode it holds the single new file built from the
    /// typed name.
    /// </summary>
    public FileBrowserSubmitEvent _onSubmit = new FileBrowserSubmitEvent();
    public UnityEvent _onCancel = new UnityEvent();
    /// <summary>
    /// Raised before both submit (false) and cancel (true), ahead of the matching event.
    /// </summary>
    public FileBrowserBeforeClose _onBeforeClose = new FileBrowserBeforeClose();
    /// <summary>
    /// Starts empty, which BrowseTo accepts; Init reports failure while this is still empty.
    /// </summary>
    private string _currentFolder = string.Empty;
    private VRContollerInputManager _vrControllerInputManager = new VRContollerInputManager();
    /// <summary>
    /// Items chosen by clicks or by OnSubmitFolder; RefreshButtons uses it to highlight cells, so a
    /// selection survives paging.
    /// </summary>
    private List<VRMediaItem> _selectedItems = new List<VRMediaItem>();
    /// <summary>
    /// Grid cells cloned from the template; they persist across pages and are destroyed only when
    /// InitButtons runs again.
    /// </summary>
    private List<GameObject> _itemButtons = new List<GameObject>();

    public FileManager.FileBrowserType Type
    {
        get { return _type; }
    }

    public FileManager.FileBrowserFilter Filter
    {
        get { return _filter; }
    }

    public string LastFolder
    {
        get { return _currentFolder; }
    }

    public FileManager.FileBrowserFilter CurrentFilter
    {
        get { return _currentFilter; }
    }

    /// <summary>
    /// BrowseTo runs first and sets REFRESH, so INIT must be assigned after it; in the reverse
    /// order the grid would never be built. Returns false when no folder has been accepted yet,
    /// because a missing folder leaves _currentFolder unchanged.
    /// </summary>
    public bool Init(string CurrentFolder, FileManager.FileBrowserType Type = FileManager.FileBrowserType.LOAD, FileManager.FileBrowserFilter Filter = FileManager.FileBrowserFilter.ALLVISUALMEDIAS, bool Filter360ByDefault = false)
    {
        _type = Type;
        _filter = Filter;
        _currentFilter = _filter;
        _filter360ByDefault = Filter360ByDefault;
        if (_filter360ByDefault)
        {
            _filter360 = true;
        }
        BrowseTo(CurrentFolder);
        _State = FileBrowserState.INIT;
        return !string.IsNullOrEmpty(_currentFolder);
    }

    public bool AllowMultiSelect
    {
        get { return _allowMultiSelect; }
        set { _allowMultiSelect = value; }
    }

    /// <summary>
    /// Steps back by one cell fewer than a page, so one item from the previous page stays visible.
    /// With 12 cells, index 22 becomes 11; index 5 would become -6 and is clamped to 0.
    /// </summary>
    public void MoveLeft()
    {
        if (Time.time - _lastMoveLeft > 1f)
        {
            _indexBeginVisibleVRMediaItem -= _countVisibleVRMediaItems - 1;
            if (_indexBeginVisibleVRMediaItem < 0)
            {
                _indexBeginVisibleVRMediaItem = 0;
            }
            _State = FileBrowserState.REFRESH;
            _lastMoveLeft = Time.time;
        }
    }

    public void BeginMoveLeft()
    {
        // Zeroing the timestamp lets the first step happen on the next Update instead of waiting a
        // second, once game time is past one second.
        _lastMoveLeft = 0f;
        // Keeps the mover drawn as pressed while it is held; EndMoveLeft releases it.
        _moverLeftBtn.LockDown(true);
        _moveLeft = true;
    }

    public void EndMoveLeft()
    {
        _moverLeftBtn.LockDown(false);
        _moveLeft = false;
    }

    /// <summary>
    /// Has no upper bound of its own; RefreshButtons clamps the result. With 30 items and 12 cells,
    /// index 11 steps to 22 and is then clamped to 18.
    /// </summary>
    private void MoveRight()
    {
        if (Time.time - _lastMoveRight > 1f)
        {
            _indexBeginVisibleVRMediaItem += _countVisibleVRMediaItems - 1;
            _State = FileBrowserState.REFRESH;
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

    private void InitButtons()
    {
        // Lays out the grid from the size of the items area and the template, destroying any cells
        // from a previous Init.
        GameObject itemsArea = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "FileBrowser_Items", false);
        _templateVRMediaItem = Singleton<GUIHelper>.Instance.FindInactiveObject(itemsArea, "Template_VRMediaitem", false);
        // The template stays hidden; it serves only as the clone source and as the origin for cell
        // positions.
        _templateVRMediaItem.SetActive(false);
        GameObject moverLeft = Singleton<GUIHelper>.Instance.FindInactiveObject(itemsArea, "Button_MoverLeft", false);
        GameObject moverRight = Singleton<GUIHelper>.Instance.FindInactiveObject(itemsArea, "Button_MoverRight", false);
        _moverLeftBtn = moverLeft.GetComponent<InputItem>();
        _moverLeftBtn.gameObject.SetActive(true);
        _moverRightBtn = moverRight.GetComponent<InputItem>();
        _moverRightBtn.gameObject.SetActive(true);

        RectTransform areaRect = itemsArea.transform as RectTransform;
        RectTransform templateRect = _templateVRMediaItem.transform as RectTransform;
        int areaHeight = (int)areaRect.rect.height;
        int areaWidth = (int)areaRect.rect.width;
        int itemHeight = (int)templateRect.rect.height;
        int itemWidth = (int)templateRect.rect.width;

        // Spread the columns over the full width of the area
        int columns = Math.Max(1, areaWidth / itemWidth);
        if (columns > 1)
        {
            itemWidth += (areaWidth - columns * itemWidth) / (columns - 1);
        }
        // At least one row, even if the area is shorter than one item; an area 500 high with
        // 200-high items gives 2 rows, 6 cells with the example above.
        int rows = Math.Max(1, areaHeight / itemHeight);
        _countVisibleVRMediaItems = rows * columns;

        // Clears cells from an earlier Init so that a re-Init does not stack a second grid.
        foreach (GameObject oldItem in _itemButtons)
        {
            Destroy(oldItem);
        }
        _itemButtons.Clear();
        int column = 0;
        int row = 0;
        // The cells are built once per Init and are reused on every page. Later refreshes rebind them
        // and never create or destroy cells.
        for (int i = 0; i < _countVisibleVRMediaItems; i++)
        {
            if (column >= columns)
            {
                column = 0;
                row++;
            }
            GameObject itemObject = Instantiate(_templateVRMediaItem, itemsArea.transform);
            itemObject.SetActive(false);
            int offsetX = column * itemWidth;
            // Rows grow downward from the template, so the vertical offset is negative.
            int offsetY = -1 * row * itemHeight;
            Vector3 templatePosition = _templateVRMediaItem.transform.localPosition;
            Vector3 position = new Vector3(templatePosition.x + offsetX, templatePosition.y + offsetY, templatePosition.z);
            itemObject.transform.localPosition = position;
            itemObject.transform.localScale = itemObject.transform.localScale;
            itemObject.transform.rotation = itemObject.transform.rotation;
            _itemButtons.Add(itemObject);

            InputItem inputItem = itemObject.GetComponent<InputItem>();
            // Declared inside the loop, so each enter/leave closure captures its own cell's button
            // rather than the last one.
            VRMediaItemButton vrMediaItemButton = itemObject.GetComponent<VRMediaItemButton>();
            inputItem.OnLeave.RemoveAllListeners();
            inputItem.OnLeave.AddListener(() => OnLeaveItem(vrMediaItemButton));
            inputItem.OnEnter.RemoveAllListeners();
            inputItem.OnEnter.AddListener(() => OnEnterItem(vrMediaItemButton));
            column++;
        }
    }

    /// <summary>
    /// Enables the movers, clamps the page start and binds each cell to the item at its page
    /// offset.
    /// </summary>
    public void RefreshButtons()
    {
        if (_moverLeftBtn)
        {
            // Left is enabled only when not on the first page and the items overflow the grid.
            if (_indexBeginVisibleVRMediaItem > 0 && _currentItems.Count > _countVisibleVRMediaItems)
            {
                _moverLeftBtn.SetInteractable(true, true);
            }
            else
            {
                // Sends a leave before disabling so a hovered mover does not keep its hover state.
                _moverLeftBtn.Invoke_Leave(true);
                _moverLeftBtn.SetInteractable(false, true);
            }
        }
        if (_moverRightBtn)
        {
            // Right is enabled while items remain past the current page. With 30 items and 12
            // cells it stays on until the index reaches 18.
            if (_indexBeginVisibleVRMediaItem < _currentItems.Count - _countVisibleVRMediaItems && _currentItems.Count > _countVisibleVRMediaItems)
            {
                _moverRightBtn.SetInteractable(true, true);
            }
            else
            {
                _moverRightBtn.Invoke_Leave(true);
                _moverRightBtn.SetInteractable(false, true);
            }
        }

        // Keeps the last page full when possible. With 8 items and 12 cells, Min gives -4 and Max
        // lifts it to 0.
        _indexBeginVisibleVRMediaItem = Math.Max(0, Math.Min(_indexBeginVisibleVRMediaItem, _currentItems.Count - _countVisibleVRMediaItems));
        for (int i = 0; i < _itemButtons.Count; i++)
        {
            int itemIndex = i + _indexBeginVisibleVRMediaItem;
            if (itemIndex < _currentItems.Count)
            {
                VRMediaItem item = _currentItems[itemIndex];
                InputItem inputItem = _itemButtons[i].GetComponent<InputItem>();
                VRMediaItemButton vrMediaItemButton = _itemButtons[i].GetComponent<VRMediaItemButton>();
                // Click handlers are rebound on every refresh because a cell shows a different
                // item after paging or browsing; the locals captured by the closure are per
                // iteration.
                inputItem.OnClick.RemoveAllListeners();
                inputItem.OnClick.AddListener(() => ClickItem(item, inputItem, vrMediaItemButton));
                _itemButtons[i].SetActive(true);
                vrMediaItemButton.SetItem(item);
                vrMediaItemButton.Select(_selectedItems.Contains(item));
            }
            else
            {
                // Cells past the end of the list are hidden rather than destroyed, so the next
                // refresh can reuse them.
                _itemButtons[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Finds the panel's parts by child name. Optional parts are tested before use, so a missing
    /// child leaves its field null and later code skips it.
    /// </summary>
    private void InitComponents()
    {
        GameObject headlineArea = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Headline_Area", false);
        GameObject background = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "Background_Image", false);
        // Puts the background on the Background sorting layer, through its Canvas if it has one,
        // otherwise through its Renderer.
        if (background)
        {
            if (background.GetComponent<Canvas>())
            {
                background.GetComponent<Canvas>().overrideSorting = true;
                background.GetComponent<Canvas>().sortingLayerName = "Background";
            }
            else if (background.GetComponent<Renderer>())
            {
                background.GetComponent<Renderer>().sortingLayerName = "Background";
            }
        }

        GameObject title = Singleton<GUIHelper>.Instance.FindInactiveObject(headlineArea, "Title_FileBrowser", false);
        if (title)
        {
            _headLine = title.GetComponent<Text>();
        }
        GameObject folderName = Singleton<GUIHelper>.Instance.FindInactiveObject(headlineArea, "Title_FolderName", false);
        if (folderName)
        {
            _folderName = folderName.GetComponent<Text>();
        }
        GameObject btnHome = Singleton<GUIHelper>.Instance.FindInactiveObject(headlineArea, "Button_Home", false);
        if (btnHome)
        {
            _btnHome = btnHome.GetComponent<InputItem>();
        }
        GameObject btnUp = Singleton<GUIHelper>.Instance.FindInactiveObject(headlineArea, "Button_Up", false);
        if (btnUp)
        {
            _btnUp = btnUp.GetComponent<InputItem>();
        }
        GameObject btnFilterPicture = Singleton<GUIHelper>.Instance.FindInactiveObject(headlineArea, "Button_FilterPicture", false);
        if (btnFilterPicture)
        {
            _btnFilterPictures = btnFilterPicture.GetComponent<InputItem>();
        }
        GameObject btnFilterVideo = Singleton<GUIHelper>.Instance.FindInactiveObject(headlineArea, "Button_FilterVideo", false);
        if (btnFilterVideo)
        {
            _btnFilterVideo = btnFilterVideo.GetComponent<InputItem>();
        }
        GameObject btnFilter360 = Singleton<GUIHelper>.Instance.FindInactiveObject(headlineArea, "Button_Filter360", false);
        if (btnFilter360)
        {
            _btnFilter360 = btnFilter360.GetComponent<InputItem>();
            if (_btnFilter360)
            {
                // Shows the 360 toggle pressed when the 360 mode is already on at Init.
                _btnFilter360.LockDown(_filter360);
            }
        }

        GameObject buttonsArea = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "FileBrowser_Buttons", false);
        GameObject btnSubmitFolder = Singleton<GUIHelper>.Instance.FindInactiveObject(buttonsArea, "Button_SubmitFolder", false);
        if (btnSubmitFolder)
        {
            _btnSubmitFolder = btnSubmitFolder.GetComponent<InputItem>();
        }
        GameObject btnSubmit = Singleton<GUIHelper>.Instance.FindInactiveObject(buttonsArea, "Button_Submit", false);
        if (btnSubmit)
        {
            _btnSubmit = btnSubmit.GetComponent<InputItem>();
        }

        GameObject itemsArea = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "FileBrowser_Items", false);
        GameObject editFilename = Singleton<GUIHelper>.Instance.FindInactiveObject(itemsArea, "Edit_Filename", false);
        if (editFilename)
        {
            _editFilename = editFilename.GetComponent<InputField>();
        }
    }

    /// <summary>
    /// Sets the headline, the submit label and which controls are visible, from the mode and the
    /// filter; it runs once per INIT.
    /// </summary>
    private void InitAppearance()
    {
        InitComponents();
        if (_type == FileManager.FileBrowserType.SAVE)
        {
            if (_headLine)
            {
                _headLine.text = Singleton<LocalizationManager>.Instance.GetString("FileBrowser_SaveVRX", string.Empty);
            }
            if (_btnSubmitFolder)
            {
                _btnSubmitFolder.gameObject.SetActive(false);
            }
            if (_btnSubmit)
            {
                Text submitText = _btnSubmit.GetComponentInChildren<Text>();
                if (submitText)
                {
                    submitText.text = Singleton<LocalizationManager>.Instance.GetString("FileBrowser_Btn_Save", string.Empty);
                }
            }
        }
        else
        {
            if (_headLine)
            {
                // The headline is picked in priority order: product type first, then 360 mode,
                // then VRX against other media.
                if (BuildProductInfo.ProductType == BuildProductInfo.eProductType.vrxplayer)
                {
                    if (_filter == FileManager.FileBrowserFilter.VRXONLY)
                    {
                        _headLine.text = Singleton<LocalizationManager>.Instance.GetString("FileBrowser_LoadVRX_Player", string.Empty);
                    }
                    else
                    {
                        _headLine.text = Singleton<LocalizationManager>.Instance.GetString("FileBrowser_LoadMedia_Player", string.Empty);
                    }
                }
                else if (_filter360)
                {
                    _headLine.text = Singleton<LocalizationManager>.Instance.GetString("FileBrowser_Load360", string.Empty);
                }
                else if (_filter == FileManager.FileBrowserFilter.VRXONLY)
                {
                    _headLine.text = Singleton<LocalizationManager>.Instance.GetString("FileBrowser_LoadVRX", string.Empty);
                }
                else
                {
                    _headLine.text = Singleton<LocalizationManager>.Instance.GetString("FileBrowser_LoadMedia", string.Empty);
                }
            }
            if (_editFilename)
            {
                _editFilename.gameObject.SetActive(false);
            }
            if (_btnSubmit)
            {
                Text submitText = _btnSubmit.GetComponentInChildren<Text>();
                if (submitText)
                {
                    submitText.text = Singleton<LocalizationManager>.Instance.GetString("FileBrowser_Btn_Open", string.Empty);
                }
            }

            // In LOAD mode both movers are anchored at the top-left of the items area and placed
            // side by side around its centre, 25 units below the area.
            GameObject itemsArea = Singleton<GUIHelper>.Instance.FindInactiveObject(gameObject, "FileBrowser_Items", false);
            GameObject moverLeft = Singleton<GUIHelper>.Instance.FindInactiveObject(itemsArea, "Button_MoverLeft", false);
            if (moverLeft)
            {
                int areaWidth = (int)itemsArea.GetComponent<RectTransform>().rect.width;
                int areaHeight = (int)itemsArea.GetComponent<RectTransform>().rect.height;
                RectTransform moverRect = moverLeft.GetComponent<RectTransform>();
                moverRect.anchorMin = new Vector2(0f, 1f);
                moverRect.anchorMax = new Vector2(0f, 1f);
                moverRect.pivot = new Vector2(0f, 1f);
                // The left mover ends 10 units left of centre. With an area of 1000 by 500 and a
                // mover of 80 by 60, x is 420 and y is -465 - 25 = -490, so the mover's bottom
                // edge sits 50 below the area's bottom.
                int x = areaWidth / 2 - (int)moverRect.rect.width - 10;
                int y = -(areaHeight - (int)moverRect.rect.height);
                moverRect.anchoredPosition = new Vector2(x, y - 25);
            }
            GameObject moverRight = Singleton<GUIHelper>.Instance.FindInactiveObject(itemsArea, "Button_MoverRight", false);
            if (moverRight)
            {
                int areaWidth = (int)itemsArea.GetComponent<RectTransform>().rect.width;
                int areaHeight = (int)itemsArea.GetComponent<RectTransform>().rect.height;
                RectTransform moverRect = moverRight.GetComponent<RectTransform>();
                moverRect.anchorMin = new Vector2(0f, 1f);
                moverRect.anchorMax = new Vector2(0f, 1f);
                moverRect.pivot = new Vector2(0f, 1f);
                // The right mover starts 10 units right of centre, leaving a 20-unit gap; x is 510
                // in the same example.
                int x = areaWidth / 2 + 10;
                int y = -(areaHeight - (int)moverRect.rect.height);
                moverRect.anchoredPosition = new Vector2(x, y - 25);
            }
        }

        // Audio and VRX lists offer no media-type, 360 or whole-folder choices, so those buttons
        // are hidden.
        if (_filter == FileManager.FileBrowserFilter.ALLAUDIOMEDIAS || _filter == FileManager.FileBrowserFilter.VRXONLY)
        {
            if (_btnFilter360)
            {
                _btnFilter360.gameObject.SetActive(false);
            }
            if (_btnFilterPictures)
            {
                _btnFilterPictures.gameObject.SetActive(false);
            }
            if (_btnFilterVideo)
            {
                _btnFilterVideo.gameObject.SetActive(false);
            }
            if (_btnSubmitFolder)
            {
                _btnSubmitFolder.gameObject.SetActive(false);
            }
        }
        else if (_filter == FileManager.FileBrowserFilter.PICTUREONLY)
        {
            if (_btnFilterVideo)
            {
                _btnFilterVideo.gameObject.SetActive(false);
            }
            if (_btnFilterPictures)
            {
                _btnFilterPictures.gameObject.SetActive(false);
            }
        }
        else if (_filter == FileManager.FileBrowserFilter.VIDEOONLY)
        {
            if (_btnFilterPictures)
            {
                _btnFilterPictures.gameObject.SetActive(false);
            }
            if (_btnFilterVideo)
            {
                _btnFilterVideo.gameObject.SetActive(false);
            }
        }
    }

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
    /// Folders are entered in either mode. Files toggle in multi-select LOAD, replace the selection
    /// in single-select LOAD, and fill the name field in SAVE.
    /// </summary>
    private void ClickItem(VRMediaItem item, InputItem ii, VRMediaItemButton mediaButton)
    {
        if (item == null)
        {
            return;
        }

        if (item.Type == VRMediaItem.MediaItemType.FOLDER)
        {
            BrowseTo(item.FolderItem.FullPath);
        }
        else if (_type == FileManager.FileBrowserType.LOAD)
        {
            if (_allowMultiSelect)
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
                // Clears the highlight on every cell, including hidden ones, so only the clicked
                // cell stays marked.
                foreach (GameObject itemButton in _itemButtons)
                {
                    VRMediaItemButton button = itemButton.GetComponent<VRMediaItemButton>();
                    if (button != null)
                    {
                        button.Select(false);
                    }
                }
                mediaButton.Select(true);
            }
        }
        else
        {
            // In SAVE the selection is only provisional; OnSubmit clears it and rebuilds it from
            // the name field.
            _selectedItems.Clear();
            _selectedItems.Add(item);
            if (_editFilename)
            {
                _editFilename.text = item.FileItem.Name;
            }
        }
    }

    /// <summary>
    /// In SAVE mode the typed name is cleaned and turned into a new .vrx item before the events
    /// fire; an unusable name leaves the panel open.
    /// </summary>
    public void OnSubmit()
    {
        if (_type == FileManager.FileBrowserType.SAVE)
        {
            _selectedItems.Clear();
            if (_editFilename)
            {
                string fileName = _editFilename.text;
                string originalName = fileName;
                // Invalid characters are removed one at a time until none remain.
                int invalidIndex = fileName.IndexOfAny(Path.GetInvalidFileNameChars());
                while (invalidIndex >= 0)
                {
                    fileName = fileName.Remove(invalidIndex, 1);
                    invalidIndex = fileName.IndexOfAny(Path.GetInvalidFileNameChars());
                }
                // If anything was removed, the cleaned name is written back and the panel stays
                // open so the user sees it before submitting again. For example, "a/b.vrx" becomes
                // "ab.vrx".
                if (originalName != fileName)
                {
                    fileName = Path.GetFileNameWithoutExtension(fileName);
                    fileName += ".vrx";
                    _editFilename.text = fileName;
                    return;
                }
                // The extension is dropped and the name trimmed, so "trip.png" becomes "trip" and
                // is saved as "trip.vrx"; a blank result keeps the panel open.
                fileName = Path.GetFileNameWithoutExtension(fileName);
                fileName = fileName.Trim();
                _editFilename.text = fileName;
                if (string.IsNullOrEmpty(fileName))
                {
                    return;
                }
                fileName += ".vrx";
                _selectedItems.Add(new VRMediaItem(_currentFolder, fileName));
            }
        }
        // _onBeforeClose runs before _onSubmit, and the panel deactivates only after both.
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
    /// Selects every file in the folder under the current filter, on all pages, leaving out
    /// folders, then submits as usual. InitAppearance hides this button in SAVE mode.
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
    /// A path that is neither empty nor an existing directory is ignored: folder, items and state
    /// stay as they were.
    /// </summary>
    private void BrowseTo(string Folder)
    {
        if (Directory.Exists(Folder) || string.IsNullOrEmpty(Folder))
        {
            // Selection and page reset only when the folder changes, compared without case, so
            // re-querying the same folder after a filter toggle keeps both.
            if (!_currentFolder.Equals(Folder, StringComparison.CurrentCultureIgnoreCase))
            {
                _selectedItems.Clear();
                _indexBeginVisibleVRMediaItem = 0;
            }
            if (_filter360)
            {
                // The 360 mode picks Sphere items; otherwise mode None is passed.
                _currentItems = Singleton<FileManager>.Instance.GetVRMediaItems(Folder, _currentFilter, MediaCanvasMode.Sphere);
            }
            else
            {
                _currentItems = Singleton<FileManager>.Instance.GetVRMediaItems(Folder, _currentFilter, MediaCanvasMode.None);
            }
            _currentFileCount = 0;
            foreach (VRMediaItem item in _currentItems)
            {
                if (item.Type == VRMediaItem.MediaItemType.FILE)
                {
                    _currentFileCount++;
                }
            }
            _currentFolder = Folder;
            // Only an accepted folder schedules a redraw; Init overrides this with INIT straight
            // afterwards.
            _State = FileBrowserState.REFRESH;
        }
    }

    public void OnBtnHome()
    {
        // Home is chosen from the base filter and the Init default for 360, not from the current
        // toggles.
        BrowseTo(Singleton<FileManager>.Instance.GetHomeFolder(_filter, _filter360ByDefault));
    }

    public void OnBtnUp()
    {
        DirectoryInfo directory = new DirectoryInfo(_currentFolder);
        _currentItems.Clear();
        if (directory.Parent != null)
        {
            BrowseTo(directory.Parent.FullName);
        }
        else
        {
            // At a root with no parent it browses to the bare separator string, which BrowseTo
            // accepts only if it exists as a directory.
            BrowseTo(Path.DirectorySeparatorChar.ToString());
        }
    }

    /// <summary>
    /// Toggling pictures on replaces any video filter and releases the video button; toggling it
    /// off returns to the base filter. Both then re-query the same folder.
    /// </summary>
    public void OnBtnFilterPicture()
    {
        if (_currentFilter != FileManager.FileBrowserFilter.PICTUREONLY)
        {
            _currentFilter = FileManager.FileBrowserFilter.PICTUREONLY;
            if (_btnFilterPictures)
            {
                _btnFilterPictures.LockDown(true);
            }
            if (_btnFilterVideo)
            {
                _btnFilterVideo.LockDown(false);
            }
        }
        else
        {
            _currentFilter = _filter;
            if (_btnFilterPictures)
            {
                _btnFilterPictures.LockDown(false);
            }
        }
        BrowseTo(_currentFolder);
    }

    /// <summary>
    /// Mirror of the picture toggle: switches to videos only, or back to the base filter.
    /// </summary>
    public void OnBtnFilterVideo()
    {
        if (_currentFilter != FileManager.FileBrowserFilter.VIDEOONLY)
        {
            _currentFilter = FileManager.FileBrowserFilter.VIDEOONLY;
            if (_btnFilterPictures)
            {
                _btnFilterPictures.LockDown(false);
            }
            if (_btnFilterVideo)
            {
                _btnFilterVideo.LockDown(true);
            }
        }
        else
        {
            _currentFilter = _filter;
            if (_btnFilterVideo)
            {
                _btnFilterVideo.LockDown(false);
            }
        }
        BrowseTo(_currentFolder);
    }

    /// <summary>
    /// Flips the 360 mode and the button's pressed state, then re-queries the current folder in the
    /// new mode.
    /// </summary>
    public void OnBtnFilter360()
    {
        if (!_filter360)
        {
            _filter360 = true;
            if (_btnFilter360)
            {
                _btnFilter360.LockDown(true);
            }
        }
        else
        {
            _filter360 = false;
            if (_btnFilter360)
            {
                _btnFilter360.LockDown(false);
            }
        }
        BrowseTo(_currentFolder);
    }

    private void Start()
    {
    }

    /// <summary>
    /// The state checks are not chained with else, so INIT, REFRESH and SHOW all run within the
    /// same frame.
    /// </summary>
    private void Update()
    {
        if (_State == FileBrowserState.INIT)
        {
            InitButtons();
            InitAppearance();
            _State = FileBrowserState.REFRESH;
        }
        if (_State == FileBrowserState.REFRESH)
        {
            RefreshButtons();
            RefreshAppearance();
            _State = FileBrowserState.SHOW;
        }
        if (_State == FileBrowserState.SHOW && _btnSubmit)
        {
            if (_type == FileManager.FileBrowserType.LOAD)
            {
                _btnSubmit.Interactable = _selectedItems.Count > 0;
            }
            else if (_type == FileManager.FileBrowserType.SAVE)
            {
                // Save is allowed only when a name is typed and no file of that exact name exists.
                // The name is checked as typed and also with the .vrx extension that OnSubmit uses.
                _btnSubmit.Interactable = _editFilename && _editFilename.text.Length > 0 && !CheckIfExist(_editFilename.text);
            }
        }
        // A held right mover takes priority over a held left one in the same frame.
        if (_moveRight)
        {
            MoveRight();
        }
        else if (_moveLeft)
        {
            MoveLeft();
        }
        // The back button on an Android headset acts like cancel.
        if (_vrControllerInputManager.IsAndroidHMDBackPressed())
        {
            OnCancel();
        }
    }

    /// <summary>
    /// Checks the name as typed and again with its extension set to .vrx. Typing "trip.png" also
    /// tests "trip.vrx", the file OnSubmit would create.
    /// </summary>
    private bool CheckIfExist(string fileName)
    {
        string path = Path.Combine(_currentFolder, fileName);
        return File.Exists(path) || File.Exists(Path.ChangeExtension(path, ".vrx"));
    }

    public class FileBrowserSubmitEvent : UnityEvent<List<VRMediaItem>>
    {
    }

    /// <summary>
    /// The bool is true for cancel and false for submit.
    /// </summary>
    public class FileBrowserBeforeClose : UnityEvent<FileBrowser, bool>
    {
    }

    /// <summary>
    /// UNKNOWN is the default before Init; in that state Update only handles paging and the back
    /// button.
    /// </summary>
    private enum FileBrowserState
    {
        UNKNOWN = 0,
        INIT = 1,
        SHOW = 2,
        REFRESH = 3,
    }
}
