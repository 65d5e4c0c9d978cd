using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Tar;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Reads and writes experiences as .vrx files. A .vrx is a tar archive holding metadata.xml,
/// hierarchy.xml, experience.xml (the room ids and the background audio, see Experience.WriteXml),
/// one "guid.xml" per enrichment and the media files under content/, named as
/// ExperienceSourceMemory names them. Loading unpacks the media into a folder of its own under
/// the temporary cache's Temp folder, which DeleteTempHelper removes on quit; saving makes that
/// folder too. A file loaded or saved joins the front of ExperienceManager's recent list.
/// </summary>
public static class ExperienceSerializer
{
    private const string _metadataEntry = "metadata.xml";
    private const string _hierarchyEntry = "hierarchy.xml";
    private const string _experienceEntry = "experience.xml";
    private const string _contentFolder = "content/";

    /// <summary>The temporary cache's Temp folder, which DeleteTempHelper removes on quit.</summary>
    private static string TempFolder
    {
        get { return Path.Combine(Application.temporaryCachePath, "Temp"); }
    }

    public static UnityEvent OnLoadedSuccess = new UnityEvent();
    public static UnityEvent OnLoadedError = new UnityEvent();
    public static UnityEvent OnSavedSuccess = new UnityEvent();
    public static UnityEvent OnSavedError = new UnityEvent();

    /// <summary>
    /// The metadata of a .vrx file; null when the file can't be read or holds none.
    /// </summary>
    public static IMetaData GetMetadata(string path)
    {
        try
        {
            ExperienceSourceTar source = new ExperienceSourceTar();
            source.Init(path);
            return source.GetMetadata();
        }
        catch (Exception e)
        {
            Debug.Log("GetMetadata " + path + ": " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Fills the Experience singleton from the file and raises OnLoadedSuccess. A file that can't
    /// be read, or whose rooms name an enrichment entry that is missing or broken, leaves an
    /// empty experience and raises OnLoadedError. A web path is downloaded first through the
    /// experience's www_downloader and its copy in the Temp folder is loaded; it joins the recent
    /// list as an address.
    /// </summary>
    public static IEnumerator LoadExperience(string path)
    {
        // One frame for the wait state to show
        yield return null;

        Experience experience = Singleton<Experience>.Instance;
        bool isWebPath = Experience.IsWebPath(path);
        if (isWebPath)
        {
            experience.www_downloader = new WWW(path);
            yield return experience.www_downloader;
        }

        bool loaded = false;
        try
        {
            string localPath = path;
            if (isWebPath)
            {
                if (!string.IsNullOrEmpty(experience.www_downloader.error))
                {
                    throw new IOException(experience.www_downloader.error);
                }
                localPath = Path.Combine(TempFolder, Guid.NewGuid().ToString("N") + ".vrx");
                Directory.CreateDirectory(TempFolder);
                File.WriteAllBytes(localPath, experience.www_downloader.bytes);
            }
            Load(experience, localPath);
            loaded = true;
        }
        catch (Exception e)
        {
            Debug.LogError("LoadExperience " + path + ": " + e.Message);
            experience.Clear();
        }

        if (loaded)
        {
            if (isWebPath)
            {
                Singleton<ExperienceManager>.Instance.AddURLVrx(path, experience);
            }
            else
            {
                Singleton<ExperienceManager>.Instance.AddSavedVRX(path);
            }
            OnLoadedSuccess.Invoke();
        }
        else
        {
            OnLoadedError.Invoke();
        }
    }

    /// <summary>
    /// Writes the experience to dir/fileName: the XML is made in this frame, the archive is
    /// written on a worker thread. On success the file becomes the experience's FilePath and
    /// OnSavedSuccess is raised; otherwise OnSavedError, and an earlier file is left as it was.
    /// </summary>
    public static IEnumerator SaveExperienceAsync(string dir, string fileName, Experience experience, eSaveType saveType)
    {
        // One frame for the wait state to show
        yield return null;

        string path = null;
        List<KeyValuePair<string, byte[]>> entries = null;
        Dictionary<string, string> mediaFiles = null;
        Exception error = null;
        if (saveType != eSaveType.vrx)
        {
            error = new NotSupportedException("only .vrx files are written");
        }
        else
        {
            try
            {
                path = Path.Combine(dir, fileName);
                CollectEntries(experience, out entries, out mediaFiles);
            }
            catch (Exception e)
            {
                error = e;
            }
        }

        if (error == null)
        {
            ThreadOperation writer = new ThreadOperation(delegate (IntPtr param)
            {
                try
                {
                    WriteVrx(path, entries, mediaFiles);
                }
                catch (Exception e)
                {
                    error = e;
                }
            }, IntPtr.Zero);
            writer.Start();
            yield return writer.WaitFor();
        }

        if (error == null)
        {
            experience.FilePath = path;
            Singleton<ExperienceManager>.Instance.AddSavedVRX(path);
            OnSavedSuccess.Invoke();
        }
        else
        {
            Debug.LogError("SaveExperience " + path + ": " + error.Message);
            OnSavedError.Invoke();
        }
    }

    /// <summary>
    /// Writes the experience to its FilePath at once, without raising the events; the caller
    /// looks for the file.
    /// </summary>
    public static void SaveExperience(Experience experience)
    {
        try
        {
            List<KeyValuePair<string, byte[]>> entries;
            Dictionary<string, string> mediaFiles;
            CollectEntries(experience, out entries, out mediaFiles);
            WriteVrx(experience.FilePath, entries, mediaFiles);
            Singleton<ExperienceManager>.Instance.AddSavedVRX(experience.FilePath);
        }
        catch (Exception e)
        {
            Debug.LogError("SaveExperience " + experience.FilePath + ": " + e.Message);
        }
    }

    private static void Load(Experience experience, string path)
    {
        ExperienceSourceTar source = new ExperienceSourceTar();
        source.Init(path);
        Dictionary<Guid, string> enrichments = source.GetEnrichmentRawData();
        ExperienceMetadata metadata = source.GetMetadata() as ExperienceMetadata;
        ExperienceHierarchyManager hierarchy = source.GetHierarchy();

        string contentRoot = Path.Combine(TempFolder, Guid.NewGuid().ToString("N"));
        string experienceXml = Unpack(path, contentRoot);
        if (experienceXml == null)
        {
            throw new InvalidDataException(_experienceEntry + " is missing");
        }

        experience.Clear();
        experience.FilePath = path;
        experience.MetaData = metadata != null ? metadata : new ExperienceMetadata();
        experience.HierarchyManager = hierarchy;

        List<Guid> roomIds = new List<Guid>();
        experience.SetListForLoadedRooms(ref roomIds);
        using (XmlReader reader = XmlReader.Create(new StringReader(experienceXml)))
        {
            experience.ReadXml(reader);
        }

        foreach (Guid roomId in roomIds)
        {
            IRoomProps room = ReadEnrichment(enrichments, roomId, contentRoot) as IRoomProps;
            if (room == null || experience.AddExistingRoom(room, roomId) != roomId)
            {
                throw new InvalidDataException("room " + roomId + " can't be added");
            }
            AddContainedEnrichments(room, enrichments, contentRoot);
        }

        Guid backgroundAudioId = experience.GetBackgroundAudioID();
        if (backgroundAudioId != Guid.Empty)
        {
            experience.AddExistingBackgroundAudio(ReadEnrichment(enrichments, backgroundAudioId, contentRoot), backgroundAudioId);
        }
    }

    /// <summary>
    /// Adds the enrichments a room or container lists, and theirs in turn, under their own ids.
    /// </summary>
    private static void AddContainedEnrichments(IContainerProps container, Dictionary<Guid, string> enrichments, string contentRoot)
    {
        List<Guid> containedIds = container.ContainedEnrichments;
        if (containedIds == null)
        {
            return;
        }

        foreach (Guid id in containedIds)
        {
            IEnrichmentProps enrichment = ReadEnrichment(enrichments, id, contentRoot);
            if (container.AddEnrichment(enrichment, id) != id)
            {
                throw new InvalidDataException("enrichment " + id + " can't be added");
            }

            IContainerProps innerContainer = enrichment as IContainerProps;
            if (innerContainer != null)
            {
                AddContainedEnrichments(innerContainer, enrichments, contentRoot);
            }
        }
    }

    /// <summary>
    /// Makes the enrichment of the class its media type names and reads it; its content/ paths
    /// then point into the unpacked folder.
    /// </summary>
    private static IEnrichmentProps ReadEnrichment(Dictionary<Guid, string> enrichments, Guid id, string contentRoot)
    {
        string xml;
        if (!enrichments.TryGetValue(id, out xml))
        {
            throw new InvalidDataException("enrichment " + id + " is missing or broken");
        }

        MediaTypeDeserializer mediaType = new MediaTypeDeserializer();
        using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
        {
            mediaType.ReadXml(reader);
        }

        IEnrichmentProps enrichment = CreateEnrichment(mediaType.Type);
        using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
        {
            ((IXmlSerializable)enrichment).ReadXml(reader);
        }

        MapMediaPaths(enrichment, delegate (string mediaPath, bool isCubeFace)
        {
            return mediaPath.StartsWith(_contentFolder) ? Path.Combine(contentRoot, mediaPath) : mediaPath;
        });
        return enrichment;
    }

    private static IEnrichmentProps CreateEnrichment(MediaType type)
    {
        switch (type)
        {
            case MediaType.Video:
                return new MPMPVideoPlayerEnrichment();
            case MediaType.Audio:
                return new AudioEnrichment();
            case MediaType.Picture:
                return new PictureEnrichment();
            case MediaType.Text:
                return new TextEnrichment();
            case MediaType.RoomConnector:
                return new RoomConnectorEnrichment();
            case MediaType.Room:
                return new RoomEnrichment();
            case MediaType.EnrichmentContainer:
                return new ContainerEnrichment();
            case MediaType.Vrs:
                return new VrsEnrichment();
            case MediaType.OrientationMarker:
                return new OrientationMarkerEnrichment();
            default:
                throw new InvalidDataException("unknown media type " + type);
        }
    }

    /// <summary>
    /// Unpacks the content/ entries below contentRoot and returns the text of experience.xml, or
    /// null when the archive has none. Entries that would land outside contentRoot are skipped.
    /// </summary>
    private static string Unpack(string path, string contentRoot)
    {
        string experienceXml = null;
        string baseDir = Path.GetFullPath(contentRoot) + Path.DirectorySeparatorChar;

        using (TarInputStream tarIn = new TarInputStream(File.OpenRead(path), Encoding.UTF8))
        {
            TarEntry entry;
            while ((entry = tarIn.GetNextEntry()) != null)
            {
                string entryName = entry.Name.TrimStart('/', '\\');
                if (entryName == _experienceEntry)
                {
                    using (MemoryStream data = new MemoryStream())
                    {
                        tarIn.CopyEntryContents(data);
                        experienceXml = Encoding.UTF8.GetString(data.ToArray());
                    }
                }
                else if (entryName.StartsWith(_contentFolder) && !entry.IsDirectory)
                {
                    string target = Path.GetFullPath(Path.Combine(baseDir, entryName));
                    if (target.StartsWith(baseDir, StringComparison.Ordinal))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (FileStream outStream = File.Create(target))
                        {
                            tarIn.CopyEntryContents(outStream);
                        }
                    }
                }
            }
        }

        return experienceXml;
    }

    /// <summary>
    /// Makes the archive's entries from what the experience holds: its metadata (given an
    /// identifier and creation time when it has none yet), hierarchy, room list and each
    /// enrichment's XML, serialized while its media paths name their content/ files. The media
    /// files come back as entry name to file path.
    /// </summary>
    private static void CollectEntries(Experience experience, out List<KeyValuePair<string, byte[]>> entries, out Dictionary<string, string> mediaFiles)
    {
        Directory.CreateDirectory(TempFolder);
        if (experience.MetaData == null)
        {
            experience.MetaData = new ExperienceMetadata();
        }
        if (experience.MetaData.Identifier == Guid.Empty)
        {
            experience.MetaData.Identifier = Guid.NewGuid();
        }
        if (experience.MetaData.CreationTime.Ticks == 0)
        {
            experience.MetaData.CreationTime = DateTime.Now;
        }

        entries = new List<KeyValuePair<string, byte[]>>();
        entries.Add(new KeyValuePair<string, byte[]>(_metadataEntry, Encoding.UTF8.GetBytes(experience.MetaData.SerializeToXml())));
        entries.Add(new KeyValuePair<string, byte[]>(_hierarchyEntry, Encoding.UTF8.GetBytes(experience.HierarchyManager.SerializeToXml())));
        entries.Add(new KeyValuePair<string, byte[]>(_experienceEntry, Encoding.UTF8.GetBytes(experience.SerializeToXml())));

        Dictionary<string, string> files = new Dictionary<string, string>();
        foreach (Guid id in experience.EnumerateAllEnrichments(MediaType.All))
        {
            IEnrichmentProps enrichment = experience.GetEnrichment(id);
            List<string> originalPaths = new List<string>();
            MapMediaPaths(enrichment, delegate (string mediaPath, bool isCubeFace)
            {
                originalPaths.Add(mediaPath);
                string entryName = GetContentPath(mediaPath, isCubeFace);
                files[entryName] = mediaPath;
                return entryName;
            });

            string xml = experience.SerializeToXml(id);

            int index = 0;
            MapMediaPaths(enrichment, delegate (string mediaPath, bool isCubeFace)
            {
                return originalPaths[index++];
            });

            entries.Add(new KeyValuePair<string, byte[]>(id.ToString("D") + ".xml", Encoding.UTF8.GetBytes(xml)));
        }
        mediaFiles = files;
    }

    /// <summary>
    /// The content/ name of a media file, as ExperienceSourceMemory gives it: a single file is
    /// named by the GUID its file name holds (a new one otherwise), a cube face keeps its name.
    /// </summary>
    private static string GetContentPath(string mediaPath, bool isCubeFace)
    {
        string filePath = mediaPath.Replace("\\", "/");
        string name = Path.GetFileNameWithoutExtension(filePath);
        if (!isCubeFace)
        {
            Guid mediaId;
            if (!Guid.TryParse(name, out mediaId))
            {
                mediaId = Guid.NewGuid();
            }
            name = mediaId.ToString("D");
        }
        return _contentFolder + name + Path.GetExtension(filePath);
    }

    /// <summary>
    /// Replaces the media paths of an enrichment through map: its MediaPath, or for a picture
    /// without one, each cube face set whose six faces are all given.
    /// </summary>
    private static void MapMediaPaths(IEnrichmentProps enrichment, Func<string, bool, string> map)
    {
        IMediaLoaderProps mediaProps = enrichment as IMediaLoaderProps;
        PictureEnrichment picture = enrichment as PictureEnrichment;
        if (mediaProps != null && !string.IsNullOrEmpty(mediaProps.MediaPath))
        {
            mediaProps.MediaPath = map(mediaProps.MediaPath, false);
        }
        else if (picture != null)
        {
            MapCubeFaces(picture.CubeFaces, map);
            MapCubeFaces(picture.LeftCubeFaces, map);
            MapCubeFaces(picture.RightCubeFaces, map);
        }
    }

    private static void MapCubeFaces(CubemapFaces faces, Func<string, bool, string> map)
    {
        if (string.IsNullOrEmpty(faces.Left) || string.IsNullOrEmpty(faces.Front) || string.IsNullOrEmpty(faces.Right) ||
            string.IsNullOrEmpty(faces.Top) || string.IsNullOrEmpty(faces.Back) || string.IsNullOrEmpty(faces.Bottom))
        {
            return;
        }

        faces.Left = map(faces.Left, true);
        faces.Front = map(faces.Front, true);
        faces.Right = map(faces.Right, true);
        faces.Top = map(faces.Top, true);
        faces.Back = map(faces.Back, true);
        faces.Bottom = map(faces.Bottom, true);
    }

    /// <summary>
    /// Writes the archive beside the target first, so a failed write leaves an earlier file whole.
    /// </summary>
    private static void WriteVrx(string path, List<KeyValuePair<string, byte[]>> entries, Dictionary<string, string> mediaFiles)
    {
        string tempPath = path + ".tmp";
        try
        {
            using (TarOutputStream tarOut = new TarOutputStream(File.Create(tempPath), Encoding.UTF8))
            {
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    WriteEntry(tarOut, entry.Key, new MemoryStream(entry.Value));
                }
                foreach (KeyValuePair<string, string> mediaFile in mediaFiles)
                {
                    using (FileStream data = File.OpenRead(mediaFile.Value))
                    {
                        WriteEntry(tarOut, mediaFile.Key, data);
                    }
                }
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(tempPath, path);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    private static void WriteEntry(TarOutputStream tarOut, string name, Stream data)
    {
        TarEntry entry = TarEntry.CreateTarEntry(name);
        entry.Size = data.Length;
        tarOut.PutNextEntry(entry);
        data.CopyTo(tarOut);
        tarOut.CloseEntry();
    }
}
