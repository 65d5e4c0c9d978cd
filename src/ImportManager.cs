/*
 * Singleton that keeps one settable media file reference for other scenes to read.
 */
using UnityEngine;

public class ImportManager : Singleton<ImportManager>
{
	private VRMediaFile _vrMediaFile = null;

	protected ImportManager(){

	}

	public VRMediaFile VRMediaFile {
		get {
			return _vrMediaFile;
		}

		set {
			_vrMediaFile = value;
		}
	}
}
