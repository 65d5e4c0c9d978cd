/*
 * Drives one tile of the media browser. SetItem only records the item and raises flags, and Update
 * does the work across frames. It resets the visuals once, shows type icons once the item reports
 * initialized, and applies a pending selection highlight. It then keeps polling until a thumbnail,
 * extension text or folder count is set. Child objects are looked up by name in Start, and calls
 * made before that are buffered through the flags.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class VRMediaItemButton : MonoBehaviour
{
	VRMediaItem _item = null;
	
	private bool _itemInitialized = false;
	private bool _itemPreviewSet = false;
	/// <summary>
	/// Set when Select runs while Image_Selected is not yet found; Update applies it later.
	/// </summary>
	private bool _itemSelectedNeedsUpdate = false;
	private bool _itemSelected = false;
    /// <summary>
    /// Starts true, but Update only acts on it once an item has been set.
    /// </summary>
    private bool _cleanUpNeeded = true;

	private Renderer _flatImagePreview = null;
	private Material _flatImagePreviewOrigMaterial = null;
	private Material _flatImagePreviewMaterial = null;
	private int _flatImagePreviewHeight = 0;
	private int _flatImagePreviewWidth = 0;
	
	private GameObject _imageSelected = null;
	private GameObject _imageOverFile = null;
	private GameObject _imageOverFolder = null;
	private Text _textFilename = null;
	private Text _textDuration = null;
	private Text _textFileExt = null;
	private Text _textFileCount = null;
	/// <summary>
	/// Icon objects under "Icons", keyed by GameObject name such as Icon_Video or
	/// Icon_Video_3D_360. Names must be unique, or Dictionary.Add throws.
	/// </summary>
	private Dictionary<string, GameObject> _icons = new Dictionary<string, GameObject> ();
	
	
	/// <summary>
	/// Resets all per-item flags so the next Update redraws the tile from scratch. The icons and
	/// preview material are cleared there, not here.
	/// </summary>
	public void SetItem (VRMediaItem item)
	{
		_item = item;
		_itemInitialized = false;
		_itemPreviewSet = false;
		Select (false);
        _cleanUpNeeded = true;
    }
	
	public void Select (bool select)
	{
		// A repeated call with the same state does nothing, so it never re-raises the deferred
		// update.
		if (select != _itemSelected) {
			_itemSelected = select;
			
			if (_imageSelected != null) {
				_imageSelected.SetActive(_itemSelected);
			} else {
				_itemSelectedNeedsUpdate = true;
			}
		}
	}

	/// <summary>
	/// The hover overlay depends on the item type; UNKNOWN items show none.
	/// </summary>
	public void OnEnter()
	{
		if (_item != null) {

			if (_item.Type == VRMediaItem.MediaItemType.FILE) {
				if (_imageOverFile) {
					_imageOverFile.SetActive (true);
				}
			}
			else if (_item.Type == VRMediaItem.MediaItemType.FOLDER) {
				if (_imageOverFolder) {
					_imageOverFolder.SetActive (true);
				}
			}
		}
	}

	public void OnLeave()
	{
		if (_imageOverFolder) {
			_imageOverFolder.SetActive (false);
		}
		if (_imageOverFile) {
			_imageOverFile.SetActive (false);
		}
    }

    /// <summary>
    /// Returns the tile to a neutral state between items by hiding every icon and optional text.
    /// The filename stays visible because Update either fills it or hides it right after.
    /// </summary>
    private void CleanUp()
    {
        foreach (GameObject g in _icons.Values)
        {
            g.SetActive(false);
        }
        if (_textDuration != null)
        {
            _textDuration.gameObject.SetActive(false);
        }
        if (_textFileExt != null)
        {
            _textFileExt.gameObject.SetActive(false);
        }
        if (_textFilename != null)
        {
            _textFilename.gameObject.SetActive(true);
        }
        if (_textFileCount != null)
        {
            _textFileCount.gameObject.SetActive(false);
        }
        if (_imageOverFolder)
        {
            _imageOverFolder.SetActive(false);
        }
        if (_imageOverFile)
        {
            _imageOverFile.SetActive(false);
        }
    }
    
    /// <summary>
    /// Passing true includes inactive children, so icons hidden by CleanUp are still found. A
    /// second call would throw on duplicate keys.
    /// </summary>
    private void InitIcons()
	{
		GameObject rootIcons = GUIHelper.Instance.FindInactiveObject (gameObject, "Icons");
		if (rootIcons != null) {
			RawImage[] icons = rootIcons.GetComponentsInChildren<RawImage> (true);
			foreach (RawImage iconImage in icons) {
				_icons.Add(iconImage.gameObject.name, iconImage.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Gives the suffix for icon names. An unrecognised file gives "", so ShowIcons looks up plain
	/// "Icon_".
	/// </summary>
	string ItemTypeToString ()
	{
		if (_item.Type == VRMediaItem.MediaItemType.FOLDER) {
			return "Folder";
		} else if (_item.FileItem != null) {
			if (_item.FileItem.Type == VRMediaFile.VRMediaFileType.VRX) {
				return "VRX";
			} else if (_item.FileItem.MediaType == MediaType.Audio) {
				return "Audio";
			} else if (_item.FileItem.MediaType == MediaType.Picture) {
				return "Photo";
			} else if (_item.FileItem.MediaType == MediaType.Video) {
				return "Video";
			} else if (_item.FileItem.MediaType == MediaType.Vrs) {
				return "Vrs";
			}
		}
		return string.Empty;	// intentional not known
	}
	
	/// <summary>
	/// Icon names build on each other. A 3D sphere video activates Icon_Video, Icon_Video_3D and
	/// Icon_Video_3D_360, and a 2D sphere picture activates Icon_Photo and Icon_Photo_2D_360. Names
	/// with no icon are skipped.
	/// </summary>
	private void ShowIcons ()
	{
		string filetype = "Icon_" + ItemTypeToString ();
		if (_icons.ContainsKey (filetype)) {
			_icons [filetype].SetActive (true);
		}
		if (_item.Type == VRMediaItem.MediaItemType.FOLDER) {
			if (_textFileExt) {
				_textFileExt.text = _item.FolderItem.Name;
				_textFileExt.gameObject.SetActive (true);
			}
		} else if (_item.Type == VRMediaItem.MediaItemType.FILE) {
			if (_item.FileItem.Duration.Ticks > 0 && _textDuration != null) {
				if (_icons.ContainsKey ("Icon_Duration")) {
					_icons ["Icon_Duration"].SetActive (true);
				}
				// Minutes are the total, so they can exceed 59: 75 s shows "01:15" and 3725 s
				// shows "62:05".
				string durationString = string.Format ("{0:D2}:{1:D2}", ((int)_item.FileItem.Duration.TotalMinutes), _item.FileItem.Duration.Seconds);
				_textDuration.text = durationString;
				_textDuration.gameObject.SetActive (true);
			}
			// Any camera mode ordered after Mono in the enum counts as stereo here.
			if (_item.FileItem.MediaCameraMode > MediaCameraMode.Mono) {
				filetype += "_3D";
				if (_icons.ContainsKey (filetype)) {
					_icons [filetype].SetActive (true);
				}
				if (_item.FileItem.MediaCanvasMode == MediaCanvasMode.Sphere) {
					filetype += "_360";
					if (_icons.ContainsKey (filetype)) {
						_icons [filetype].SetActive (true);
					}
				}
			} else {
				if (_item.FileItem.MediaCanvasMode == MediaCanvasMode.Sphere) {
					filetype += "_2D_360";
					if (_icons.ContainsKey (filetype)) {
						_icons [filetype].SetActive (true);
					}
				}
			}
		}
	}

	private void InitComponents()
	{
        GameObject go;

        go = GUIHelper.Instance.FindInactiveObject(gameObject, "Text_Filename");
        if (go != null)
        {
            _textFilename = go.GetComponent<Text>();
        }

        go = GUIHelper.Instance.FindInactiveObject(gameObject, "Text_Duration");
        if (go != null)
        {
            _textDuration = go.GetComponent<Text>();
        }

        go = GUIHelper.Instance.FindInactiveObject(gameObject, "Text_FileExt");
        if (go != null)
        {
            _textFileExt = go.GetComponent<Text>();
        }

        go = GUIHelper.Instance.FindInactiveObject(gameObject, "Text_Filecount");
        if (go != null)
        {
            _textFileCount = go.GetComponent<Text>();
        }

        go = GUIHelper.Instance.FindInactiveObject(gameObject, "FlatPreview");
        if (go != null)
        {
            _flatImagePreview = go.GetComponent<Renderer>();

            // The scale is truncated to whole units, so a scale below 1 gives 0.
            _flatImagePreviewWidth = (int)(go.transform.localScale.x);
            _flatImagePreviewHeight = (int)(go.transform.localScale.y);

            // make sure to create own copy of material
            _flatImagePreviewOrigMaterial = new Material(_flatImagePreview.material);
            // The first copy stays untouched so each new item can start from a fresh copy of it.
            // Thumbnails are applied to copies of the second.
            _flatImagePreviewMaterial = new Material(_flatImagePreviewOrigMaterial);

            _flatImagePreview.sortingLayerName = "BehindUI";
        }

        _imageSelected = GUIHelper.Instance.FindInactiveObject(gameObject, "Image_Selected");
        if (_imageSelected != null)
        {
            _imageSelected.SetActive(false);
        }

        _imageOverFile = GUIHelper.Instance.FindInactiveObject(gameObject, "Image_Over_File");
        if (_imageOverFile != null)
        {
            _imageOverFile.SetActive(false);
        }

        _imageOverFolder = GUIHelper.Instance.FindInactiveObject(gameObject, "Image_Over_Folder");
        if (_imageOverFolder != null)
        {
            _imageOverFolder.SetActive(false);
        }

        InitIcons();
	}

    // Use this for initialization
    void Start()
	{
        InitComponents();
	}
	
	void Update()
	{
		if (_item != null && _cleanUpNeeded) {

            // CleanUp runs before the filename step, so folders end with the filename hidden and
            // files with it shown.
            CleanUp();
			
			if (_textFilename != null) {
				if (_item.Type == VRMediaItem.MediaItemType.FILE) {
					_textFilename.text = _item.FileItem.Name;
				} else {
					_textFilename.gameObject.SetActive (false);

				}
			}
			
			if (_flatImagePreview != null) {
				// Replaces the previous item's thumbnail with a fresh copy of the original
				// material.
				_flatImagePreview.material = new Material (_flatImagePreviewOrigMaterial);
			}
			
		    _cleanUpNeeded = false;
		}
		
		// Polled every frame until the item reports initialized, after which icons are shown
		// exactly once.
		if (_item != null && !_itemInitialized) {
			if (_item.IsInitialized ()) {
				ShowIcons ();
				_itemInitialized = true;
			}
		}
		
		if (_imageSelected != null && _itemSelectedNeedsUpdate) {
			_imageSelected.SetActive (_itemSelected);
			_itemSelectedNeedsUpdate = false;
		}
		
		// Retried each frame until a preview sticks. It waits for _itemInitialized so the icons
		// are set first.
		if (_item != null && !_itemPreviewSet) {
			if (_itemInitialized) {
				if (_item.Type == VRMediaItem.MediaItemType.FOLDER) {
					if (_textFileCount != null) {
						_textFileCount.text = _item.FolderItem.GetItemCountString ();
						// GetItemCountString returns "" while the background count runs, so this
						// keeps polling until a count or "-" arrives. If the count never
						// completes, it polls on every frame.
						_itemPreviewSet = !string.IsNullOrEmpty (_textFileCount.text);
						if (_itemPreviewSet) {
							_textFileCount.gameObject.SetActive (true);
						}
					}
				} else {
					// Thumbnail types wait until HasThumb is true. Any other file shows its
					// extension text and finishes at once.
					if (_item.FileItem.MediaType == MediaType.Picture || 
						_item.FileItem.MediaType == MediaType.Video || 
						_item.FileItem.Type == VRMediaFile.VRMediaFileType.VRX || 
						_item.FileItem.MediaType == MediaType.Vrs) {
						if (_item.FileItem.HasThumb ()) {
							if (_flatImagePreview != null) {
								// Each thumbnail gets its own material copy, so tiles never share
								// one texture slot.
								Material m = new Material (_flatImagePreviewMaterial);
								m.mainTexture = _item.FileItem.GetThumbSquare (false);
								_flatImagePreview.material = m;
							}
							_itemPreviewSet = true;
						}
					} else {
						if (_textFileExt != null) {
							_textFileExt.text = _item.FileItem.Fileextension;
							_textFileExt.gameObject.SetActive (true);
						}
						_itemPreviewSet = true;
					}
				}
			}
		}
	}
}
