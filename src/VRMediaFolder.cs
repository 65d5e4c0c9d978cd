/*
 * Wraps one directory for a media browser, and a null DirectoryInfo stands for the root. FillFiles
 * builds the visible item list from FileManager's cached items, keeping folders and files that
 * pass IsInFilter. GetItemCountString starts a background count on its first call. It returns an
 * empty string until that thread writes _itemCount, which is why the count fields are volatile.
 * The thread count uses extension patterns picked from FileManager's current filter, independently
 * of FillFiles.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;

public class VRMediaFolder
{
	private List<VRMediaItem> _items;
	private string _name =  string.Empty;
	private string _fullPath = string.Empty;
	private DirectoryInfo _di;
	/// <summary>
	/// -1 means not yet counted, and GetItemCountString takes it as the signal to start CountFiles.
	/// The counting thread writes it, hence volatile.
	/// </summary>
	private volatile int _itemCount = -1;
	private FileManager.FileBrowserFilter _filter;
	public enum VRMediaFolderFilter
	{
		VIDEOONLY,
		PICTUREONLY,
		VRXONLY,
		AUDIOONLY,
		VIDEOANDPICTURE,
		ALL
	}
	ThreadOperation LoadPreviewOperation;
	
	/// <summary>
	/// A DirectoryInfo that doesn't exist leaves Name and FullPath empty. Null builds the root
	/// entry, with FullPath set to the separator, e.g. "/" on Unix, and no _di, so CountFiles never
	/// counts it.
	/// </summary>
	public VRMediaFolder(DirectoryInfo di)
	{
		if (di != null) {
			_di = di;
			if (_di.Exists) {
				_name = _di.Name;
				_fullPath = _di.FullName;
			}
		} else {
			_di = null;
			_name = string.Empty;
			string root = Path.DirectorySeparatorChar.ToString();
			_fullPath = root;
		}
	}

	public string Name {
		get{ return _name; }
	}

	public string FullPath {
		get{ return _fullPath; }
	}

	public List<VRMediaItem> Items {
		get{ return _items; }
	}

	/// <summary>
	/// Only FILE items with a FileItem can match; folders, unknown items and any filter not handled
	/// below return false. For picture and video, a canvasFilter of None or an uninitialized file
	/// passes whatever the canvas mode. Example: a sphere video matches VIDEOONLY with canvasFilter
	/// Sphere, and with another canvasFilter it matches only while not initialized.
	/// </summary>
	public static bool IsInFilter(VRMediaItem item, FileManager.FileBrowserFilter filter, MediaCanvasMode canvasFilter=MediaCanvasMode.None)
	{
		if (item.Type == VRMediaItem.MediaItemType.FILE && item.FileItem != null) {
			if (filter == FileManager.FileBrowserFilter.ALLAUDIOMEDIAS) {
				return item.FileItem.MediaType == MediaType.Audio;
			} else if (filter == FileManager.FileBrowserFilter.PICTUREONLY) {
				return item.FileItem.MediaType == MediaType.Picture && (canvasFilter == MediaCanvasMode.None || !item.FileItem.IsInitialized() || item.FileItem.MediaCanvasMode == canvasFilter);
			} else if (filter == FileManager.FileBrowserFilter.VIDEOONLY) {
				return item.FileItem.MediaType == MediaType.Video && (canvasFilter == MediaCanvasMode.None || !item.FileItem.IsInitialized () || item.FileItem.MediaCanvasMode == canvasFilter);
			} else if (filter == FileManager.FileBrowserFilter.VIDEOANDPICTURES) {
				return IsInFilter (item, FileManager.FileBrowserFilter.VIDEOONLY, canvasFilter) || IsInFilter (item, FileManager.FileBrowserFilter.PICTUREONLY, canvasFilter);
			} else if (filter == FileManager.FileBrowserFilter.ALLVISUALMEDIAS) {
				// ALLVISUALMEDIAS covers video, picture and VRX only; audio never matches it.
				return IsInFilter (item, FileManager.FileBrowserFilter.VIDEOANDPICTURES, canvasFilter) || IsInFilter (item, FileManager.FileBrowserFilter.VRXONLY, canvasFilter);
			} else if (filter == FileManager.FileBrowserFilter.VRXONLY) {
				// VRX matching looks at the file type alone and ignores canvasFilter.
				return item.FileItem.Type == VRMediaFile.VRMediaFileType.VRX;
			}
		}
		return false;
	}

	/// <summary>
	/// Reuses the same list instance, so anyone holding Items sees it cleared and refilled. Folders
	/// are always kept and files only when IsInFilter passes. Setting _itemCount here also stops
	/// GetItemCountString from starting a thread count and makes it report this filtered count.
	/// </summary>
	public void FillFiles(FileManager.FileBrowserFilter filter, MediaCanvasMode canvasFilter = MediaCanvasMode.None)
	{
		if (_items == null) {
			_items = new List<VRMediaItem> ();
		} else {
			_items.Clear ();
		}

		_itemCount = 0;

		List<VRMediaItem> mediaitems = Singleton<FileManager>.Instance.GetVRMediaItemsCached(_di);

		foreach (VRMediaItem item in mediaitems) {
			if (item.Type == VRMediaItem.MediaItemType.FILE) {
				if (IsInFilter(item,filter,canvasFilter)) {
					_itemCount++;
					_items.Add (item);
				}
			}
			else if (item.Type == VRMediaItem.MediaItemType.FOLDER) {
				_itemCount++;
				_items.Add (item);
			}
		}
	}

	volatile bool _hasDirs = false;
	/// <summary>
	/// Returns "" while counting (the first call starts the thread, later calls just wait), "-" for
	/// zero, and otherwise a count of at least two digits with "+" when subfolders were found.
	/// Example: 7 items with subfolders give "07+", 123 gives "123".
	/// </summary>
	public string GetItemCountString()
	{
		if (_itemCount == -1) {
			// calculate filecount on thread
			if(LoadPreviewOperation==null) {
				LoadPreviewOperation=new ThreadOperation(this.CountFiles,IntPtr.Zero);
				LoadPreviewOperation.Start();
			}
			return string.Empty;
		}
		if (_itemCount == 0) {
			return "-";
		} else {
			if (_hasDirs) {
				return string.Format ("{0:D02}+", _itemCount);
			} else {
				return string.Format ("{0:D02}", _itemCount);
			}
		}
	}

	/// <summary>
	/// Runs on the ThreadOperation thread. Counts top-level files by the extension patterns for
	/// FileManager's current filter, plus all subdirectories; filters not listed count directories
	/// only. Example: VIDEOANDPICTURES with 2 mp4, 3 jpg and 1 subfolder gives 6 and sets _hasDirs.
	/// </summary>
	private void CountFiles(IntPtr param)
	{
		if (_di == null) {
			return;
		}

		try {
			FileManager.FileBrowserFilter currentFilter = Singleton<FileManager>.Instance.CurrentFilter;
			int cnt=0;
			if (currentFilter == FileManager.FileBrowserFilter.VIDEOANDPICTURES) {
				cnt+= _di.GetFiles ("*.mp4", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.jpg", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.jpeg", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.png", SearchOption.TopDirectoryOnly).Length;
			} else if (currentFilter == FileManager.FileBrowserFilter.VRXONLY) {
				cnt+= _di.GetFiles ("*.vrx", SearchOption.TopDirectoryOnly).Length;
			} else if (currentFilter == FileManager.FileBrowserFilter.ALLAUDIOMEDIAS) {
				cnt+= _di.GetFiles ("*.mp3", SearchOption.TopDirectoryOnly).Length;
			} else if (currentFilter == FileManager.FileBrowserFilter.PICTUREONLY) {
				cnt+= _di.GetFiles ("*.jpg", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.jpeg", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.png", SearchOption.TopDirectoryOnly).Length;
			} else if (currentFilter == FileManager.FileBrowserFilter.ALLVISUALMEDIAS) {
				cnt+= _di.GetFiles ("*.vrx", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.mp4", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.jpg", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.jpeg", SearchOption.TopDirectoryOnly).Length;
				cnt+= _di.GetFiles ("*.png", SearchOption.TopDirectoryOnly).Length;
			} else if (currentFilter == FileManager.FileBrowserFilter.VIDEOONLY) {
				cnt+= _di.GetFiles ("*.mp4", SearchOption.TopDirectoryOnly).Length;
			}
			int dirCount = _di.GetDirectories ().Length;
			// _hasDirs is written before _itemCount, so once a reader sees a count the "+" flag is
			// already settled.
			_hasDirs = dirCount > 0;
			_itemCount = cnt + dirCount;
		} catch (Exception e) {
			Debug.LogError (e.ToString ());
		}
	}

	/// <summary>
	/// A folder needs no loading, so a button can show its icons right away.
	/// </summary>
	public bool IsInitialized()
	{
		return true;
	}
}
