/*
 * Classifies one path as folder, file or unknown and wraps it in a VRMediaFolder or VRMediaFile. A
 * lone separator is the root folder, and web paths become files built from the string. Any
 * exception leaves the item UNKNOWN with both wrappers null. Hidden, system and dot-prefixed names
 * are flagged but still classified.
 */
using UnityEngine;
using System.IO;

public class VRMediaItem
{
	public enum MediaItemType
	{
		FOLDER,
		FILE,
		UNKNOWN
	}
	
	private bool _isHiddenOrSystem;
	private VRMediaItem.MediaItemType _type = MediaItemType.UNKNOWN;
	private VRMediaFile _fileItem = null;
	private VRMediaFolder _folderItem = null;
	
	public VRMediaItem (string Path)
	{
		InitFromPath(Path);
	}
	
	/// <summary>
	/// When the combined path fails to classify, a file wrapper is still built from the folder and
	/// name, though Type stays UNKNOWN.
	/// </summary>
	public VRMediaItem (string Folder, string NewFilename)
	{
		string path = Path.Combine(Folder, NewFilename);
		
		InitFromPath(path);
		
		if (_type == MediaItemType.UNKNOWN) {
			_fileItem = new VRMediaFile (Folder, NewFilename);
		}
	}
	
	public MediaItemType Type {
		get{ return _type; }
	}
	
	public VRMediaFile FileItem {
		get{ return _fileItem; }
	}
	
	public VRMediaFolder FolderItem {
		get{ return _folderItem; }
	}

	public bool IsHiddenOrSystem {
		get{ return _isHiddenOrSystem; }
	}

	private void InitFromPath(string Path)
	{
		try {

            bool isRoot = false;
            // Only a path made of exactly one separator character counts as root; "//" or "C:\" go
            // through FileInfo.
            if (Path.Length == 1 && Path[0] == System.IO.Path.DirectorySeparatorChar)
            {
                isRoot = true;
            }

            if (isRoot)
            {
                _type = MediaItemType.FOLDER;
                _folderItem = new VRMediaFolder(null);
            } else
            {
                FileInfo fi = new FileInfo(Path);
                // A path that doesn't exist yet has no attributes (.NET reads them as all set).
                FileAttributes attributes = (int)fi.Attributes == -1 ? 0 : fi.Attributes;
                if ((attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    _isHiddenOrSystem = true;
                }
                else if ((attributes & FileAttributes.System) == FileAttributes.System)
                {
                    _isHiddenOrSystem = true;
                }
                else if (fi.Name.IndexOf(".") == 0)
                {
                    _isHiddenOrSystem = true;
                }
                // A path that doesn't exist ends up as FILE, since its attributes read as 0 and
                // lack Directory.
                if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    _type = MediaItemType.FOLDER;
                    DirectoryInfo di = new DirectoryInfo(Path);
                    _folderItem = new VRMediaFolder(di);

                }
                else
                {
                    _type = MediaItemType.FILE;

                    // Web paths are checked first so the file wrapper is built from the string
                    // rather than from the local FileInfo.
                    if (Experience.IsWebPath(Path))
                    {
                        _fileItem = new VRMediaFile(Path);
                    }
                    else
                    {
                        _fileItem = new VRMediaFile(fi);
                    }
                }
            }
		} catch {
			_type = MediaItemType.UNKNOWN;
			_folderItem = null;
			_fileItem = null;
		}
	}

	/// <summary>
	/// Delegates to whichever wrapper exists. Items with neither report false, so their buttons
	/// never show icons.
	/// </summary>
	public bool IsInitialized()
	{
		if (_fileItem != null) {
			return _fileItem.IsInitialized();

		} else if (_folderItem != null) {
			return _folderItem.IsInitialized();
		}
		return false;
	}
}
