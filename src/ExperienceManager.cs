/*
 * Keeps two persisted lists, one of user experiences (VRX files or URLs) and one of media files,
 * each read from an XML file on first access and written again whenever OnUpdated fires, because
 * Awake subscribes both save methods to that event. Adding or touching an entry moves it to the
 * front of the experience list or the end of the media list, so list order follows recent use. A
 * PresentationListener's start and stop events mark which experience is being presented live and
 * switch its VRXControl. Whole experiences are loaded and saved through ExperienceSerializer
 * coroutines, with a wait state shown until a success or error callback raises OnLoaded or
 * OnSaved. Content packs whose names contain "Video.vrx" are unpacked on worker threads into
 * numbered mp4 files placed next to them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Tar;
using System.Net;
using System;

public class ExperienceManager : Singleton<ExperienceManager>
{
	/// <summary>
	/// Arguments are the success flag and the path the load was started with.
	/// </summary>
	public class OnExperienceLoadedEvent : UnityEngine.Events.UnityEvent<bool, string> { }
	/// <summary>
	/// Arguments are the success flag and the path captured by StartSaveExperience.
	/// </summary>
	public class OnExperienceSavedEvent : UnityEngine.Events.UnityEvent<bool, string> { }

	/// <summary>
	/// Both paths are set in Awake and resolve one folder above persistentDataPath.
	/// </summary>
	private string _saveFilePath;
	private string _mediaFilePath;

	/// <summary>
	/// Set before the file is read, so Load runs at most once even when parsing throws; the catch
	/// then leaves an empty list, which Save writes out on the next OnUpdated.
	/// </summary>
	private bool _loaded = false;
	private bool _mediaFilesLoaded = false;

	/// <summary>
	/// Written as the root's version attribute; on load, a root with any other version is skipped,
	/// so its entries are dropped and overwritten by the next save.
	/// </summary>
	private const string _version = "2";

	private bool _initialized = false;

	/// <summary>
	/// Awake replaces all listeners with Save and SaveMediaFiles, so every Invoke rewrites both
	/// files, and listeners added before Awake are lost.
	/// </summary>
	public UnityEngine.Events.UnityEvent OnUpdated = new UnityEngine.Events.UnityEvent();
	public OnExperienceSavedEvent OnSaved = new OnExperienceSavedEvent();
	public OnExperienceLoadedEvent OnLoaded = new OnExperienceLoadedEvent();


	/// <summary>
	/// A value type: list entries are changed by copying one out, editing the copy and putting it
	/// back, as the live presentation handlers do with RemoveAt and Insert.
	/// </summary>
	public struct UserExperience
	{
		private bool _isUrl;

		private string _Path;
		private string _Name;
		private string _Preview;

		private IPAddress _ipAddressOfLivePresentation;
		private short _portOfLivePresentation;

		public UserExperience(string path)
		{
			this._Path = path;
			// For example, a path of "C:/x/Tour.vrx" gives the Name "Tour".
			this._Name = System.IO.Path.GetFileNameWithoutExtension(this._Path);
			this._Preview = string.Empty;
			this._ipAddressOfLivePresentation = null;
			this._portOfLivePresentation = 0;
			this._isUrl = false;
		}

		public UserExperience(string path, string name, string preview, bool isUrl = false)
		{
			this._Path = path;
			this._Name = name;
			this._ipAddressOfLivePresentation = null;
			this._portOfLivePresentation = 0;
			this._isUrl = isUrl;
			this._Preview = preview;
		}

		public string Path
		{
			get { return this._Path; }
		}

		public string Name
		{
			get { return this._Name; }
		}

		public IPAddress IPAddressOfLivePresentation
		{
			get { return this._ipAddressOfLivePresentation; }
			set { this._ipAddressOfLivePresentation = value; }
		}

		public short PortOfLivePresentation
		{
			get { return this._portOfLivePresentation; }
			set { this._portOfLivePresentation = value; }
		}

		public bool IsUrl
		{
			get { return this._isUrl; }
		}

		public string Preview
		{
			get { return this._Preview; }
			set { this._Preview = value; }
		}
	}


	private List<UserExperience> _userExperiences = new List<UserExperience>();
	private List<UserExperience> _mediaExperiences = new List<UserExperience>();
	/// <summary>
	/// A default value with a null address and port 0 means no live presentation;
	/// LivePresentationStartedEvent checks exactly these two fields.
	/// </summary>
	private UserExperience _livePresentationUserExperience = new UserExperience();



	public UserExperience LivePresentationUserExperience
	{
		get
		{
			return _livePresentationUserExperience;
		}
		private set
		{
			_livePresentationUserExperience = value;
		}
	}

	/// <summary>
	/// Returns Guid.Empty when no metadata is read for the path, so such an entry matches only a
	/// presenter ExperienceID that is itself empty.
	/// </summary>
	public System.Guid GetVrxIdentifier(UserExperience uExp)
	{
		IMetaData md = ExperienceSerializer.GetMetadata(uExp.Path);
		if (md != null)
		{
			return md.Identifier;
		}
		else
		{
			return System.Guid.Empty;
		}
	}

	/// <summary>
	/// Removing all listeners first stops repeated calls from subscribing the handlers twice.
	/// Nothing happens when the scene has no PresentationListener.
	/// </summary>
	public void ActivateLivePresentationListening()
	{
		PresentationListener pl = FindObjectOfType<PresentationListener>();
		if (pl != null)
		{
			pl.StartPresentationEvent.RemoveAllListeners();
			pl.StopPresentationEvent.RemoveAllListeners();
			pl.StartPresentationEvent.AddListener(LivePresentationStartedEvent);
			pl.StopPresentationEvent.AddListener(LivePresentationStoppedEvent);
		}
	}

	public void LivePresentationStoppedEvent()
	{
		// Stays 0 when no entry matches, so in that case the control of the first entry is the one
		// switched back below.
		int oldIndex = 0;

		PresentationListener pl = FindObjectOfType<PresentationListener>();
		if ((pl != null) && (pl.PresenterMessage != null))
		{
			for (int i = 0; i < _userExperiences.Count; i++)
			{
				if ((pl != null) && (pl.PresenterMessage != null) && (GetVrxIdentifier(_userExperiences[i]) == pl.PresenterMessage.PresInfo.ExperienceID))
				{
					oldIndex = i;

					UserExperience uExp = _userExperiences[i];
					_userExperiences.RemoveAt(i);
					uExp.IPAddressOfLivePresentation = null;
					// Reinserted at the same index, so the list order is unchanged and OnUpdated
					// saves the entry with its address cleared.
					_userExperiences.Insert(i, uExp);

					this.OnUpdated.Invoke();
					break;
				}
			}
		}

		// Guards the index so that an empty list is skipped.
		if (_userExperiences.Count > oldIndex)
		{
			string filePath = _userExperiences[oldIndex].Path;
			var controlItem = ControllerManager.Instance.GetItem(filePath);

			if ((controlItem != null) && (controlItem is VRXControl))
			{
				VRXControl vrxCntl = controlItem as VRXControl;
				vrxCntl.IsLivePresented = false;

				vrxCntl.SwitchStartAndJoinLivePresentation();
			}
		}

		// Resetting to the default lets the next start event pass the early return in
		// LivePresentationStartedEvent.
		_livePresentationUserExperience = new UserExperience();
	}



	private void LivePresentationStartedEvent()
	{
		// While an address and a positive port are recorded, further start events are ignored
		// until the stop event resets the record.
		if (_livePresentationUserExperience.IPAddressOfLivePresentation != null && (_livePresentationUserExperience.PortOfLivePresentation > 0))
		{
			return;
		}

		bool found = false;
		PresentationListener pl = FindObjectOfType<PresentationListener>();
		if (pl != null)
		{
			for (int i = 0; i < _userExperiences.Count; i++)
			{
				if (GetVrxIdentifier(_userExperiences[i]) == pl.PresenterMessage.PresInfo.ExperienceID)
				{
					found = true;
					UserExperience uExp = _userExperiences[i];
					_userExperiences.RemoveAt(i);
					uExp.IPAddressOfLivePresentation = pl.PresenterIP;
					uExp.PortOfLivePresentation = pl.PresenterMessage.PresInfo.PresenterPort;

					// Moved to index 0 rather than back to i, because the block below and
					// _livePresentationUserExperience both read index 0.
					_userExperiences.Insert(0, uExp);

					this.OnUpdated.Invoke();
					break;
				}
			}
		}

		// The matched entry was moved to index 0. When none matched, no entry becomes the live one.
		if (found && _userExperiences.Count > 0)
		{
			string filePath = _userExperiences[0].Path;
			var controlItem = ControllerManager.Instance.GetItem(filePath);

			if ((controlItem != null) && (controlItem is VRXControl))
			{
				VRXControl vrxCntl = controlItem as VRXControl;
				// Switches only when the control is not already live, so a control already in the
				// live state is not toggled back.
				if (vrxCntl.IsLivePresented == false)
				{
					vrxCntl.IsLivePresented = true;
					vrxCntl.SwitchStartAndJoinLivePresentation();
				}
			}

			_livePresentationUserExperience = _userExperiences[0];
		}
	}


	void Awake()
	{
		// For example, a persistentDataPath of ".../App" gives ".../App/../experiences.vr", a file
		// in the parent folder.
		this._saveFilePath = Path.Combine(Application.persistentDataPath + "/../", "experiences.vr");
		this._mediaFilePath = Path.Combine(Application.persistentDataPath + "/../", "mediafiles.vr");
		OnUpdated.RemoveAllListeners();
		this.OnUpdated.AddListener(this.Save);
		OnUpdated.AddListener(this.SaveMediaFiles);

		// CheckContentFile is static and runs on worker threads; it reads the temp folder from
		// this field, so Awake has to run before any content pack is checked.
		_tempPath = UnityEngine.Application.temporaryCachePath;
	}

	private void Load()
	{
		// Files that no longer exist are dropped unless they are URLs, file paths are turned into
		// full paths, and duplicates left after that are skipped.
		if (!_loaded)
		{
			_loaded = true;

			try
			{
				if (File.Exists(this._saveFilePath))
				{
					XmlDocument xml = new XmlDocument();
					xml.XmlResolver = null;
					xml.LoadXml(File.ReadAllText(this._saveFilePath));

					foreach (XmlElement root in xml.GetElementsByTagName("Experiences"))
					{
						if (root.HasAttribute("version") && root.GetAttribute("version") == _version)
						{
							foreach (XmlNode node in root.ChildNodes)
							{
								// The cast expects every child to be an element; any other child
								// node throws, and the catch turns that into an empty list.
								XmlElement e = (XmlElement)node;

								bool isUrl = false;
								if (e.HasAttribute("url") && e.GetAttribute("url") == "1")
								{
									isUrl = true;
								}

								if (node["Path"] != null && node["Name"] != null)
								{
									string path = node["Path"].InnerText;
									// Make sure file exists so as not to save invalid experience paths
									if (File.Exists(path) || isUrl)
									{
										string preview = String.Empty;
										if (node["Preview"] != null)
										{
											preview = node["Preview"].InnerText;
										}

										if (!isUrl)
										{
											FileInfo fi = new FileInfo(path);
											// Uses the full path so comparisons with AddSavedVRX,
											// which also stores FileInfo.FullName, find the same
											// entry.
											path = fi.FullName;
										}

										bool exists = false;
										for (int i = 0; i < _userExperiences.Count; i++)
										{
											if (_userExperiences[i].Path.Equals(path))
											{
												exists = true;

												break;
											}
										}

										if (exists == false)
										{
											UserExperience ue = new UserExperience(path, node["Name"].InnerText, preview, isUrl);
											this._userExperiences.Add(ue);
										}
									}
								}
							}
						}
					}
				}

				// Runs inside the try even when no save file exists, so an error while scanning
				// content packs also clears the list loaded above.
				LoadContentFiles();
			}
			catch
			{
				_userExperiences.Clear();
			}
		}
	}


	private static void CheckContentFile(string path)
	{
		// For example, "TourVideo.vrx" in "D:/packs" gives the filename "Tour" and the first
		// target "D:/packs/Tour 1.mp4"; Replace removes every "Video" in the name. The whole
		// archive is skipped once that first mp4 exists.
		if (path.Contains("Video.vrx"))
		{
			FileInfo fi = new FileInfo(path);

			// Each archive gets a folder of its own, since archives are unpacked on threads of their
			// own at the same time.
			var tempDir = Experience.CombinePath_hybrid(_tempPath, "tempvrproject/" + Guid.NewGuid().ToString("D") + "/");
			var filename = fi.Name;
			filename = filename.Replace("Video", string.Empty);
			filename = filename.Replace(".vrx", string.Empty);
			var destFullName = fi.DirectoryName + "/" + filename + " 1.mp4";

			if (!File.Exists(destFullName))
			{
				Directory.CreateDirectory(tempDir);
				// The trailing separator makes the StartsWith check below reject a sibling folder
				// that shares the prefix, for example ".../abcd" against ".../abc".
				string baseDir = Path.GetFullPath(tempDir);
				if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					baseDir += Path.DirectorySeparatorChar;
				}

				using (Stream inStream = File.OpenRead(path))
				{
					using (TarInputStream tarIn = new TarInputStream(inStream))
					{
						Debug.Log("extract " + path);
						TarEntry entry;
						while ((entry = tarIn.GetNextEntry()) != null)
						{
							// Leading slashes are trimmed so that Path.Combine does not treat the
							// entry as rooted and drop baseDir.
							string entryName = entry.Name.TrimStart('/', '\\');
							if (string.IsNullOrEmpty(entryName))
							{
								continue;
							}

							string target = Path.GetFullPath(Path.Combine(baseDir, entryName));
							// Entries that resolve outside the temp folder, for example through
							// "../", are skipped.
							if (!target.StartsWith(baseDir, StringComparison.Ordinal))
							{
								continue;
							}

							if (entry.IsDirectory)
							{
								Directory.CreateDirectory(target);
								continue;
							}

							string targetDir = Path.GetDirectoryName(target);
							if (!string.IsNullOrEmpty(targetDir))
							{
								Directory.CreateDirectory(targetDir);
							}

							using (FileStream outStream = File.Create(target))
							{
								tarIn.CopyEntryContents(outStream);
							}
						}
					}
				}

				// Copy mp4 files from temp directory next to the archive and rename them
				DirectoryInfo di = new DirectoryInfo(tempDir);
				int count = 1;
				// The first mp4 found becomes "Tour 1.mp4", the next "Tour 2.mp4", and so on, in
				// the order GetFiles returns them; CopyTo does not overwrite, so an existing
				// target throws.
				foreach (FileInfo newFi in di.GetFiles("*.mp4", SearchOption.AllDirectories))
				{
					newFi.CopyTo(destFullName);
					count++;
					destFullName = fi.DirectoryName + "/" + filename + " " + count.ToString() + ".mp4";
				}

				// Delete the temp directory
				if (Directory.Exists(tempDir))
				{
					Directory.Delete(tempDir, true);
				}
			}
		}
	}

	/// <summary>
	/// Each archive is added with NoTriggering set, so an entry already in the list is not moved to
	/// the front; the call into Load returns at once because _loaded is already set. Each delegate
	/// captures its own fi, since foreach declares a new variable on each iteration.
	/// </summary>
	private void LoadContentFiles()
	{
		string contentFolder = FileManager.GetContentPackFolder();
		if (Directory.Exists(contentFolder))
		{
			DirectoryInfo di = new DirectoryInfo(contentFolder);
			FileInfo[] fis = di.GetFiles("*.vrx", SearchOption.AllDirectories);
			foreach (var fi in fis)
			{
				this.AddSavedVRX(fi.FullName, true);

				ThreadOperation OP = new ThreadOperation(
					delegate (System.IntPtr arg)
					{
						CheckContentFile(fi.FullName);
					},
				System.IntPtr.Zero);

				OP.Start();
			}
		}
	}

	/// <summary>
	/// Writes nothing before the list was loaded, so the file on disk keeps its previous contents.
	/// An empty loaded list is written, so a removed last experience stays removed.
	/// </summary>
	private void Save()
	{
		if (_loaded)
		{
			XmlDocument xml = new XmlDocument();
			XmlDeclaration xmlDeclaration = xml.CreateXmlDeclaration("1.0", "UTF-8", null);
			// The new document has no root yet, so this is null and InsertBefore appends the
			// declaration as the document's first child.
			XmlElement root = xml.DocumentElement;
			xml.InsertBefore(xmlDeclaration, root);

			XmlElement e0 = xml.CreateElement(string.Empty, "Experiences", string.Empty);
			e0.SetAttribute("version", _version);
			xml.AppendChild(e0);

			foreach (UserExperience ue in this._userExperiences)
			{
				XmlElement e = xml.CreateElement(string.Empty, "Experience", string.Empty);

				if (ue.IsUrl)
				{
					e.SetAttribute("url", "1");
				}
				else
				{
					e.SetAttribute("url", "0");
				}

				XmlElement name = xml.CreateElement(string.Empty, "Name", string.Empty);
				name.InnerText = ue.Name;
				e.AppendChild(name);

				XmlElement path = xml.CreateElement(string.Empty, "Path", string.Empty);
				path.InnerText = ue.Path;
				e.AppendChild(path);

				XmlElement preview = xml.CreateElement(string.Empty, "Preview", string.Empty);
				preview.InnerText = ue.Preview;
				e.AppendChild(preview);

				e0.AppendChild(e);
			}

			File.WriteAllText(this._saveFilePath, xml.OuterXml);
		}
	}

	/// <summary>
	/// Compares the raw path strings, without turning them into full paths. Files that do not exist
	/// are ignored.
	/// </summary>
	private void AddMediaFileByPathIfNew(string path, string name, bool atTheBeginnning = false)
	{
		if (System.IO.File.Exists(path))
		{
			bool exists = false;
			for (int i = 0; i < _mediaExperiences.Count; i++)
			{
				if (_mediaExperiences[i].Path.Equals(path))
				{
					exists = true;
					break;
				}
			}

			if (exists == false)
			{
				UserExperience ue = new UserExperience(path, name, string.Empty);
				if (atTheBeginnning)
				{
					_mediaExperiences.Insert(0, ue);
				}
				else
				{
					_mediaExperiences.Add(ue);
				}
			}
		}
	}

	/// <summary>
	/// Blocks the calling thread, polling until the request finishes or reports an error; on an
	/// error or zero bytes nothing is written, and the destination file stays absent.
	/// </summary>
	private void DownloadFromUrl(string url, string destinationPath)
	{
		WWW www = new WWW(url);
		while (!www.isDone && string.IsNullOrEmpty(www.error))
		{
		}

		if (string.IsNullOrEmpty(www.error) && www.bytesDownloaded > 0)
		{
			System.IO.File.WriteAllBytes(destinationPath, www.bytes);
		}
	}

	/// <summary>
	/// Saved entries whose files are gone are dropped by AddMediaFileByPathIfNew. After that, the
	/// demo video and image from streaming assets are copied into persistentDataPath on first run
	/// and put at the front.
	/// </summary>
	void LoadMediaFiles()
	{
		if (!_mediaFilesLoaded)
		{
			_mediaFilesLoaded = true;

			try
			{
				if (File.Exists(this._mediaFilePath))
				{
					XmlDocument xml = new XmlDocument();
					xml.XmlResolver = null;
					xml.LoadXml(File.ReadAllText(this._mediaFilePath));

					foreach (XmlElement root in xml.GetElementsByTagName("MediaFiles"))
					{
						if (root.HasAttribute("version") && root.GetAttribute("version") == _version)
						{
							foreach (XmlNode node in root.ChildNodes)
							{
								if (node["Path"] != null && node["Name"] != null)
								{
									string path = node["Path"].InnerText;
									AddMediaFileByPathIfNew(path, node["Name"].InnerText);
								}
							}
						}
					}
				}
			}
			catch
			{
				_mediaExperiences.Clear();
			}

			string exampleVideo = Application.streamingAssetsPath + "/demo/360examplevideo.mp4";
			string exampleImage = Application.streamingAssetsPath + "/demo/360example.jpg";
			string exampleVideoDest = Application.persistentDataPath + "/360examplevideo.mp4";
			string exampleImageDest = Application.persistentDataPath + "/360example.jpg";

			if (!System.IO.File.Exists(exampleVideoDest))
			{
				DownloadFromUrl(exampleVideo, exampleVideoDest);
				// Only a fresh copy switches the variable; when the copy exists from an earlier
				// run, the streaming-assets path is kept and added only if File.Exists finds a
				// file there.
				exampleVideo = exampleVideoDest;
			}

			if (!System.IO.File.Exists(exampleImageDest))
			{
				DownloadFromUrl(exampleImage, exampleImageDest);
				exampleImage = exampleImageDest;
			}

			// Both are inserted at index 0, so "Picture" ends up first and "Video" second.
			AddMediaFileByPathIfNew(exampleVideo, "Video", true);
			AddMediaFileByPathIfNew(exampleImage, "Picture", true);
		}
	}

	private void SaveMediaFiles()
	{
		// An empty list writes nothing, so the file keeps its previous contents.
		if (this._mediaExperiences.Count > 0)
		{
			XmlDocument xml = new XmlDocument();
			XmlDeclaration xmlDeclaration = xml.CreateXmlDeclaration("1.0", "UTF-8", null);
			XmlElement root = xml.DocumentElement;
			xml.InsertBefore(xmlDeclaration, root);

			XmlElement e0 = xml.CreateElement(string.Empty, "MediaFiles", string.Empty);
			e0.SetAttribute("version", _version);
			xml.AppendChild(e0);

			// Writes only the last five entries: with 8 entries, i runs from 3 to 7. New and
			// touched media go to the end, so the most recent five are kept.
			for (int i = Math.Max(0, _mediaExperiences.Count - 5); i < _mediaExperiences.Count; i++)
			{
				UserExperience ue = _mediaExperiences[i];
				XmlElement e = xml.CreateElement(string.Empty, "MediaFile", string.Empty);

				XmlElement name = xml.CreateElement(string.Empty, "Name", string.Empty);
				name.InnerText = ue.Name;
				e.AppendChild(name);

				XmlElement path = xml.CreateElement(string.Empty, "Path", string.Empty);
				path.InnerText = ue.Path;
				e.AppendChild(path);

				e0.AppendChild(e);
			}

			File.WriteAllText(this._mediaFilePath, xml.OuterXml);
		}
	}

	void OnDestroy()
	{

	}

	/// <summary>
	/// Moves a matching entry to the front and raises OnUpdated only when it actually moved (i &gt;
	/// 0). A file path that does not exist becomes empty, so nothing is done.
	/// </summary>
	private void TriggerSavedVRX(string experiencePath, bool isURL = false)
	{
		if (!isURL)
		{
			FileInfo fi = new FileInfo(experiencePath);
			if (fi.Exists)
			{
				experiencePath = fi.FullName;
			}
			else
			{
				experiencePath = string.Empty;
			}
		}

		if (!string.IsNullOrEmpty(experiencePath))
		{
			for (int i = 0; i < _userExperiences.Count; i++)
			{
				if (_userExperiences[i].Path.Equals(experiencePath))
				{
					if (i > 0)
					{
						UserExperience ue = _userExperiences[i];
						_userExperiences.RemoveAt(i);
						_userExperiences.Insert(0, ue);
						this.OnUpdated.Invoke();
					}

					break;
				}
			}
		}
	}


	/// <summary>
	/// Adds a VRX URL to the user experiences, taking its preview from the given Experience.
	/// </summary>
	/// <param name="VRXUrl">VRX URL.</param>
	/// <param name="ExperienceToSave">Experience to save.</param>
	public void AddURLVrx(string VRXUrl, Experience ExperienceToSave)
	{
		Load(); // Make sure experiences are loaded first!

		UserExperience uExp = new UserExperience(VRXUrl, VRXUrl, string.Empty, true);
		if (ExperienceToSave != null)
		{
			var firstRoom = ExperienceToSave.GetEnrichment(ExperienceToSave.GetFirstRoomID()) as IRoomProps;
			if (firstRoom != null)
			{
				uExp.Preview = firstRoom.PreviewTextureString;
			}
		}

		bool exists = false;
		foreach (UserExperience ue in _userExperiences)
		{
			if (ue.Path.Equals(uExp.Path))
			{
				// IndexOf compares structs by value, and the matched item is itself in the list,
				// so it is found; the break right after the assignment keeps the foreach from
				// going on over a changed list.
				int index = _userExperiences.IndexOf(ue);
				if (index >= 0 && index < _userExperiences.Count)
				{
					_userExperiences[index] = uExp;
					exists = true;
				}

				break;
			}
		}

		if (!exists)
		{
			_userExperiences.Insert(0, uExp);
			this.OnUpdated.Invoke();
		}
		else
		{
			TriggerSavedVRX(VRXUrl, true);
		}
	}

	/// <summary>
	/// A path that does not exist is ignored. An existing entry is replaced by a fresh one, with
	/// the name from the file name, an empty preview and no live address, and its file cache is
	/// deleted; it moves to the front unless NoTriggering is set.
	/// </summary>
	public void AddSavedVRX(string experiencePath, bool NoTriggering = false)
	{
		Load(); // Make sure experiences are loaded first!

		FileInfo fi = new FileInfo(experiencePath);
		if (fi.Exists)
		{
			experiencePath = fi.FullName;
			UserExperience ue = new UserExperience(experiencePath);

			bool exists = false;
			foreach (UserExperience existing in _userExperiences)
			{
				if (existing.Path.Equals(ue.Path))
				{
					int index = _userExperiences.IndexOf(existing);
					if (index >= 0 && index < _userExperiences.Count)
					{
						_userExperiences[index] = ue;
						FileManager.Instance.DeleteFileCache(ue.Path);
						exists = true;
					}

					break;
				}
			}

			if (!exists)
			{
				_userExperiences.Insert(0, ue);

				this.OnUpdated.Invoke();
			}
			else if (NoTriggering == false)
			{
				TriggerSavedVRX(experiencePath, false);
			}
		}
	}

	/// <summary>
	/// Returns the list field itself, so changes made by the caller are written at the next
	/// OnUpdated.
	/// </summary>
	public List<UserExperience> GetUserExperiences()
	{
		Load(); // Make sure experiences are loaded first!

		return this._userExperiences;
	}

	/// <summary>
	/// Compares against the full path and moves the match to the end, where SaveMediaFiles keeps it
	/// among the last five.
	/// </summary>
	private void TriggerSavedMediaFile(string mediaPath)
	{
		FileInfo fi = new FileInfo(mediaPath);
		if (fi.Exists)
		{
			mediaPath = fi.FullName;
			for (int i = 0; i < _mediaExperiences.Count; i++)
			{
				if (_mediaExperiences[i].Path.Equals(mediaPath))
				{
					UserExperience ue = _mediaExperiences[i];
					_mediaExperiences.RemoveAt(i);
					_mediaExperiences.Add(ue);
					this.OnUpdated.Invoke();
				}
			}
		}
	}

	public void AddMediaFile(string mediaPath)
	{
		LoadMediaFiles(); // Make sure experiences are loaded first!

		FileInfo fi = new FileInfo(mediaPath);
		if (fi.Exists)
		{
			bool exists = false;
			foreach (UserExperience existing in _mediaExperiences)
			{
				if (existing.Path.Equals(mediaPath))
				{
					exists = true;
					break;
				}
			}

			if (!exists)
			{
				// The display name keeps the extension, for example "clip.mp4".
				UserExperience ue = new UserExperience(mediaPath, System.IO.Path.GetFileName(mediaPath), string.Empty);
				_mediaExperiences.Add(ue);

				this.OnUpdated.Invoke();
			}
			else
			{
				TriggerSavedMediaFile(mediaPath);
			}
		}
	}

	public List<UserExperience> GetMediaFiles()
	{
		LoadMediaFiles(); // Make sure experiences are loaded first!

		return this._mediaExperiences;
	}

	/// <summary>
	/// The serializer's events are cleared before subscribing, so only this call's path is
	/// reported; a load started before the previous one finishes takes over its callbacks.
	/// </summary>
	public void StartLoadExperience(string Path)
	{
		Debug.Log("StartLoadExperience::Path=" + Path);

		ExperienceSerializer.OnLoadedSuccess.RemoveAllListeners();
		ExperienceSerializer.OnLoadedError.RemoveAllListeners();
		ExperienceSerializer.OnLoadedSuccess.AddListener(() => internalOnLoadSuccess(Path));
		ExperienceSerializer.OnLoadedError.AddListener(() => internalOnLoadError(Path));

		InputManager.Instance.ActivateWaitState(true, LocalizationManager.Instance.GetString("CUR_STAT_LOAD", string.Empty), false);
		StartCoroutine(ExperienceSerializer.LoadExperience(Path));
	}

	/// <summary>
	/// The lambdas capture the Path parameter itself, so the reassignment below is what they
	/// report: with the default empty argument, OnSaved gets ExperienceToSave.FilePath.
	/// </summary>
	public void StartSaveExperience(Experience ExperienceToSave, string Path = "")
	{
		ExperienceSerializer.OnSavedSuccess.RemoveAllListeners();
		ExperienceSerializer.OnSavedError.RemoveAllListeners();
		ExperienceSerializer.OnSavedSuccess.AddListener(() => internalOnSaveSuccess(Path));
		ExperienceSerializer.OnSavedError.AddListener(() => internalOnSaveError(Path));

		InputManager.Instance.ActivateWaitState(true, LocalizationManager.Instance.GetString("CUR_STAT_SAVE", string.Empty), false);

		if (string.IsNullOrEmpty(Path))
			Path = ExperienceToSave.FilePath;

		// Splits the path, for example "C:/x/Tour.vrx" into "C:/x" and "Tour.vrx".
		StartCoroutine(ExperienceSerializer.SaveExperienceAsync(System.IO.Path.GetDirectoryName(Path), System.IO.Path.GetFileName(Path), ExperienceToSave, eSaveType.vrx));
	}

	/// <summary>
	/// Remove matches on value equality of every field, preview and live address included. Save is
	/// called directly rather than through OnUpdated, so the media file is not rewritten, and
	/// nothing is written before the list was loaded.
	/// </summary>
	public void RemoveExperience(UserExperience uExp)
	{
		this._userExperiences.Remove(uExp);
		this.Save();
	}

	/// <summary>
	/// This handler and the three below close the wait state opened by the Start methods and report
	/// the outcome with the captured path.
	/// </summary>
	private void internalOnLoadSuccess(string path)
	{
		InputManager.Instance.ActivateWaitState(false, string.Empty, false);
		OnLoaded.Invoke(true, path);
	}

	private void internalOnLoadError(string path)
	{
		InputManager.Instance.ActivateWaitState(false, string.Empty, false);
		OnLoaded.Invoke(false, path);
	}

	private void internalOnSaveSuccess(string path)
	{
		InputManager.Instance.ActivateWaitState(false, string.Empty, false);
		OnSaved.Invoke(true, path);
	}

	private void internalOnSaveError(string path)
	{
		InputManager.Instance.ActivateWaitState(false, string.Empty, false);
		OnSaved.Invoke(false, path);
	}

	void Update()
	{
		if (_initialized == false)
		{
			_initialized = true;
		}
	}

	/// <summary>
	/// Set in Awake and read by CheckContentFile on worker threads.
	/// </summary>
	static string _tempPath = string.Empty;

} // class
